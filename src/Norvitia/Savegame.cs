/*
 * Keeps the player's settings, progress counters, resume state and per-puzzle completion bit sets
 * in memory, and moves them to and from NorvitiaSave under keys prefixed "s.". _Save writes every
 * field and then lets Globals.goalBehavior save under its own prefix. _Load reads each key back
 * with a default. Some keys are requested with SaveType.Local, and others come from the caller's
 * saveType with a Highest, Lowest or merge rule for conflicting values. After loading,
 * FixBitStores rebuilds completion bits from the per-puzzle times that SavePuzzleTime stores and
 * LoadPuzzleTime reads, on at most five successful loads.
 */
using UnityEngine;

namespace Norvitia
{
	/// <summary>
	/// Field initializers only hold until _Load runs, and several _Load defaults differ from them.
	/// colorSchemeGameplay starts at 0 but loads as 3 when its key is absent. highlightCompleteSet
	/// and markNumberButton start false but load as true. So after a _Load with missing keys, the
	/// _Load defaults are what the game sees.
	/// </summary>
	public class Savegame
	{
	
	
		/// <summary>
		/// Set true at the very end of _Save. _Load replaces it with the stored "s.hasSavegame"
		/// flag, which _Save always writes as true, or with false when that key is missing.
		/// </summary>
		public bool hasSavegame = false;
		
		/// <summary>
		/// Starts at CurrentSaveVersion, but _Load reads 0 when the key is absent, so a save
		/// without this key loads as version 0. The read passes OverwriteWith.Highest.
		/// </summary>
		public int saveVersion = CurrentSaveVersion;
	
	
		/// <summary>
		/// Read with OverwriteWith.Highest, as are rateAskCount, numPuzzlesCompleted,
		/// numPuzzlesPlayed, daysPlayed and old_dailyStreak.
		/// </summary>
		public int score = 0;
		
		/// <summary>
		/// Loaded after all bit stores with OverwriteWith.Highest, then forced true on the
		/// AmazonUnderground platform whatever was stored. The next _Save persists that forced
		/// value.
		/// </summary>
		public bool rast = false;
	
		public bool highlightCompleteSet = false;
		public bool highlightInvalidNumbers = false;
		public bool highlightDoubleNumbers = true;
		public bool showTime = true;
		public bool showRemainingSum = false;
		public bool fillNotesStart = false;
		public bool firstLaunch = true;
		/// <summary>
		/// Like langId, read with SaveType.Local whatever saveType is passed to _Load; it is still
		/// written by _Save like every other field.
		/// </summary>
		public bool firstCloudSync = true;
		public bool inputMethod = false;
		public bool updateNotes = false;
		public bool markNumberButton = false;
	
		public int rateAskCount = 0;
		public bool rateShow = true;
		public int resumeGameMode = -1;
		
		/// <summary>
		/// Only -1 before the first _Load; a missing key then loads as Globals.VERSIONCODE,
		/// requested with SaveType.Local.
		/// </summary>
		public int lastUpdateCheck = -1;
		
		public int numPuzzlesCompleted = 0;
		public int numPuzzlesPlayed = 0;
		public int daysPlayed = 0;
		
		public string shownUpdateMessage;
		
		public bool hasShownHelp9x9 = false;
		public bool hasShownHelp6x6 = false;
		public bool hasShownHelpWordoku = false;
		public bool hasShownHelpKiller = false;
		public bool hasShownLevelSelectHelp = false;
		
		public int colorSchemeGameplay = 0;
	
		/// <summary>
		/// The current mode, difficulty and every per-difficulty level position are requested with
		/// SaveType.Local, regardless of the saveType passed to _Load.
		/// </summary>
		public int currentPlayedMode = 0;
		public int currentPlayedDifficulty = 1;
		public int currentPlayedLevelClassicEasiest = 0;
		public int currentPlayedLevelClassicEasier = 0;
		public int currentPlayedLevelClassicMedium = 0;
		public int currentPlayedLevelClassicHarder = 0;
		public int currentPlayedLevelClassicHardest = 0;
		
		public int currentPlayedLevelMiniEasiest = 0;
		public int currentPlayedLevelMiniMedium = 0;
		public int currentPlayedLevelMiniHardest = 0;
		
		public int currentPlayedLevelWordokuEasiest = 0;
		public int currentPlayedLevelWordokuMedium = 0;
		public int currentPlayedLevelWordokuHardest = 0;
		
		public int currentPlayedLevelKillerEasiest = 0;
		public int currentPlayedLevelKillerMedium = 0;
		public int currentPlayedLevelKillerHardest = 0;
			
		/// <summary>
		/// Resume strings default to "0" both here and in _Load, and are also requested with
		/// SaveType.Local.
		/// </summary>
		public string currentClassicGame = "0";
		public string current6x6Game = "0";
		public string currentWordokuGame = "0";
		public string currentKillerGame = "0";
		public string currentDailyGame = "0";
		public int dayOfCurrentDailyGame = -1;
		public int installDate = -1;
		public int lastPlayedDate = -1;
		/// <summary>
		/// Persisted under "s.dailyStreak", not under a key named after the field. Changing the key
		/// in only one of _Save or _Load would stop the stored streak from loading.
		/// </summary>
		public int old_dailyStreak = 0;
			
		/// <summary>
		/// Counts successful FixBitStores runs. _Load runs the fix only while this is below 5 and
		/// increments it after each run that does not throw. It is requested with SaveType.Local
		/// and written back only by _Save, so a run whose count is never saved runs again on the
		/// next load.
		/// </summary>
		public int hasRunBitstoreFix = 0;
		/// <summary>
		/// The default LoadPuzzleTime passes for a missing time key. FixBitStoreStep2 treats any
		/// other returned value as a completed puzzle.
		/// </summary>
		public const int TIME_NOT_COMPLETED = 999999;
		/// <summary>
		/// Used in this class only as the initializer of saveVersion; _Load then overwrites
		/// saveVersion from storage.
		/// </summary>
		public const int CurrentSaveVersion = 1;
		
		/// <summary>
		/// Stored with SetFloat and GetFloat. A missing key loads as Globals.GetDateTimeNowAsSecs()
		/// at load time rather than 0.
		/// </summary>
		public float lastShownFullscreenAd = 0;
		public bool useGameSocial = false;
		
		public int testGroup = 0;
		
		public bool hasVisitedShareScreen = false;
		public bool hasClickedShareFacebook = false;
		public bool hasClickedShareWebsite = false;
		public bool hasClickedShareNewsletter = false;
		public bool hasClickedShareMoreGames = false;
		
		/// <summary>
		/// All four notification ids stay -1 until loaded, are requested with SaveType.Local, and
		/// fall back to -1 when their key is missing.
		/// </summary>
		public int androidWeeklyNotificationId = -1;
		public int androidWeeklyNotificationId10 = -1;
		public int androidWeeklyNotificationId14 = -1;
		public int androidDailyNotificationId = -1;
		
		/// <summary>
		/// Each store holds 1000 bits. FixBitStoreStep2 addresses a level as pack index times 100
		/// plus level, so pack index 2, level 7 is bit 207, and only pack indexes 0 through 9 fit.
		/// Each "1" store is paired with the "2" store of the same mode and difficulty, and the fix
		/// sets a bit in both at once.
		/// </summary>
		public BitStore bit9x9VeryEasy1 = new BitStore(1000);
		public BitStore bit9x9Easy1 = new BitStore(1000);
		public BitStore bit9x9Medium1 = new BitStore(1000);
		public BitStore bit9x9Hard1 = new BitStore(1000);
		public BitStore bit9x9VeryHard1 = new BitStore(1000);
	
		public BitStore bit6x6Easy1 = new BitStore(1000);
		public BitStore bit6x6Medium1 = new BitStore(1000);
		public BitStore bit6x6Hard1 = new BitStore(1000);
	
		public BitStore bitWordEasy1 = new BitStore(1000);
		public BitStore bitWordMedium1 = new BitStore(1000);
		public BitStore bitWordHard1 = new BitStore(1000);
	
		public BitStore bitKillerEasy1 = new BitStore(1000);
		public BitStore bitKillerMedium1 = new BitStore(1000);
		public BitStore bitKillerHard1 = new BitStore(1000);
		
		/// <summary>
		/// Saved under keys ending in "2" and loaded through the same
		/// SpecialMergeLocalAndCloudStars merge as the "1" stores.
		/// </summary>
		public BitStore bit9x9VeryEasy2 = new BitStore(1000);
		public BitStore bit9x9Easy2 = new BitStore(1000);
		public BitStore bit9x9Medium2 = new BitStore(1000);
		public BitStore bit9x9Hard2 = new BitStore(1000);
		public BitStore bit9x9VeryHard2 = new BitStore(1000);
		
		public BitStore bit6x6Easy2 = new BitStore(1000);
		public BitStore bit6x6Medium2 = new BitStore(1000);
		public BitStore bit6x6Hard2 = new BitStore(1000);

		public BitStore bitWordEasy2 = new BitStore(1000);
		public BitStore bitWordMedium2 = new BitStore(1000);
		public BitStore bitWordHard2 = new BitStore(1000);
		
		public BitStore bitKillerEasy2 = new BitStore(1000);
		public BitStore bitKillerMedium2 = new BitStore(1000);
		public BitStore bitKillerHard2 = new BitStore(1000); 
		
		
		
		
		
		/// <summary>
		/// FixBitStores rebuilds the _P stores with packSet 1, so bits are set only for pack
		/// indexes from highestFreePack up to, but not including, highestPremiumPack. The bit index
		/// still uses the absolute pack index, so with highestFreePack 3 the first bit set is 300.
		/// </summary>
		public BitStore bit9x9VeryEasy1_P = new BitStore(1000);
		public BitStore bit9x9Easy1_P = new BitStore(1000);
		public BitStore bit9x9Medium1_P = new BitStore(1000);
		public BitStore bit9x9Hard1_P = new BitStore(1000);
		public BitStore bit9x9VeryHard1_P = new BitStore(1000);
	
		public BitStore bit6x6Easy1_P = new BitStore(1000);
		public BitStore bit6x6Medium1_P = new BitStore(1000);
		public BitStore bit6x6Hard1_P = new BitStore(1000);
	
		public BitStore bitWordEasy1_P = new BitStore(1000);
		public BitStore bitWordMedium1_P = new BitStore(1000);
		public BitStore bitWordHard1_P = new BitStore(1000);
	
		public BitStore bitKillerEasy1_P = new BitStore(1000);
		public BitStore bitKillerMedium1_P = new BitStore(1000);
		public BitStore bitKillerHard1_P = new BitStore(1000);
		
		public BitStore bit9x9VeryEasy2_P = new BitStore(1000);
		public BitStore bit9x9Easy2_P = new BitStore(1000);
		public BitStore bit9x9Medium2_P = new BitStore(1000);
		public BitStore bit9x9Hard2_P = new BitStore(1000);
		public BitStore bit9x9VeryHard2_P = new BitStore(1000);
		
		public BitStore bit6x6Easy2_P = new BitStore(1000);
		public BitStore bit6x6Medium2_P = new BitStore(1000);
		public BitStore bit6x6Hard2_P = new BitStore(1000);

		public BitStore bitWordEasy2_P = new BitStore(1000);
		public BitStore bitWordMedium2_P = new BitStore(1000);
		public BitStore bitWordHard2_P = new BitStore(1000);
		
		public BitStore bitKillerEasy2_P = new BitStore(1000);
		public BitStore bitKillerMedium2_P = new BitStore(1000);
		public BitStore bitKillerHard2_P = new BitStore(1000);
		
		
		
		
		/// <summary>
		/// A missing key loads as -1, requested with SaveType.Local.
		/// </summary>
		public int langId = -1;
		
		
		/// <summary>
		/// Passed to Globals.goalBehavior.Save at the end of _Save, so goal keys sit in the same
		/// "s." key space as everything else here.
		/// </summary>
		public const string GoalSaveStringPrefix = "s.goals.";
	
		/// <summary>
		/// Writes every field through the NorvitiaSave setters, whether or not it changed. Each key
		/// string must match the one _Load reads, since a mismatch leaves the loaded field at its
		/// default. BitStore fields are written as their GetSaveString() form.
		/// </summary>
		public void _Save()
		{
			// Written before everything else, while the hasSavegame field itself is only set once
			// all writes, including the goal save, have been issued.
			NorvitiaSave.SetBool("s.hasSavegame", true);
			NorvitiaSave.SetBool("s.firstCloudSync", firstCloudSync);
			NorvitiaSave.SetInt("s.langId", langId);
			NorvitiaSave.SetInt("s.saveVersion", saveVersion);
			NorvitiaSave.SetInt("s.score", score);
			NorvitiaSave.SetInt("s.rateAskCount", rateAskCount);
			NorvitiaSave.SetInt("s.currentPlayedMode", currentPlayedMode);			
			NorvitiaSave.SetInt("s.resumeGameMode", resumeGameMode);
			NorvitiaSave.SetInt("s.currentPlayedDifficulty", currentPlayedDifficulty);
			NorvitiaSave.SetInt("s.numPuzzlesCompleted", numPuzzlesCompleted);
			NorvitiaSave.SetInt("s.numPuzzlesPlayed", numPuzzlesPlayed);
			NorvitiaSave.SetInt("s.daysPlayed", daysPlayed);
			NorvitiaSave.SetInt("s.colorSchemeGameplay", colorSchemeGameplay);
			NorvitiaSave.SetInt("s.installDate", installDate);
			NorvitiaSave.SetInt("s.lastPlayedDate", lastPlayedDate);
			NorvitiaSave.SetInt("s.dayOfCurrentDailyGame", dayOfCurrentDailyGame);
			NorvitiaSave.SetInt("s.dailyStreak", old_dailyStreak);
			NorvitiaSave.SetFloat("s.lastShownFullscreenAd", lastShownFullscreenAd);
			NorvitiaSave.SetBool("s.useGameSocial", useGameSocial);
			NorvitiaSave.SetInt("s.lastUpdateCheck", lastUpdateCheck);
			NorvitiaSave.SetInt("s.testGroup", testGroup);
	
			NorvitiaSave.SetInt("s.currentPlayedLevelClassicEasiest", currentPlayedLevelClassicEasiest);
			NorvitiaSave.SetInt("s.currentPlayedLevelClassicEasier", currentPlayedLevelClassicEasier);
			NorvitiaSave.SetInt("s.currentPlayedLevelClassicMedium", currentPlayedLevelClassicMedium);
			NorvitiaSave.SetInt("s.currentPlayedLevelClassicHarder", currentPlayedLevelClassicHarder);
			NorvitiaSave.SetInt("s.currentPlayedLevelClassicHardest", currentPlayedLevelClassicHardest);
			
			NorvitiaSave.SetInt("s.currentPlayedLevelMiniEasiest", currentPlayedLevelMiniEasiest);
			NorvitiaSave.SetInt("s.currentPlayedLevelMiniMedium", currentPlayedLevelMiniMedium);
			NorvitiaSave.SetInt("s.currentPlayedLevelMiniHardest", currentPlayedLevelMiniHardest);
			
			NorvitiaSave.SetInt("s.currentPlayedLevelWordokuEasiest", currentPlayedLevelWordokuEasiest);
			NorvitiaSave.SetInt("s.currentPlayedLevelWordokuMedium", currentPlayedLevelWordokuMedium);
			NorvitiaSave.SetInt("s.currentPlayedLevelWordokuHardest", currentPlayedLevelWordokuHardest);
			
			NorvitiaSave.SetInt("s.currentPlayedLevelKillerEasiest", currentPlayedLevelKillerEasiest);
			NorvitiaSave.SetInt("s.currentPlayedLevelKillerMedium", currentPlayedLevelKillerMedium);
			NorvitiaSave.SetInt("s.currentPlayedLevelKillerHardest", currentPlayedLevelKillerHardest);

			NorvitiaSave.SetInt("s.androidWeeklyNotificationId", androidWeeklyNotificationId);
			NorvitiaSave.SetInt("s.androidWeeklyNotificationId10", androidWeeklyNotificationId10);
			NorvitiaSave.SetInt("s.androidWeeklyNotificationId14", androidWeeklyNotificationId14);
			NorvitiaSave.SetInt("s.androidDailyNotificationId", androidDailyNotificationId);
			
			
			NorvitiaSave.SetInt("s.hasRunBitstoreFix", hasRunBitstoreFix);
			
			NorvitiaSave.SetBool("s.highlightCompleteSet", highlightCompleteSet);
			NorvitiaSave.SetBool("s.highlightInvalidNumbers", highlightInvalidNumbers);
			NorvitiaSave.SetBool("s.highlightDoubleNumbers", highlightDoubleNumbers);
			NorvitiaSave.SetBool("s.showTime", showTime);
			NorvitiaSave.SetBool("s.firstLaunch", firstLaunch);
			NorvitiaSave.SetBool("s.showRemainingSum", showRemainingSum);
			NorvitiaSave.SetBool("s.fillNotesStart", fillNotesStart);
			NorvitiaSave.SetBool("s.rateShow", rateShow);
			NorvitiaSave.SetBool("s.rast", rast);
			
			NorvitiaSave.SetBool("s.hasShownHelp9x9", hasShownHelp9x9);
			NorvitiaSave.SetBool("s.hasShownHelp6x6", hasShownHelp6x6);
			NorvitiaSave.SetBool("s.hasShownHelpWordoku", hasShownHelpWordoku);
			NorvitiaSave.SetBool("s.hasShownHelpKiller", hasShownHelpKiller);
			NorvitiaSave.SetBool("s.hasShownLevelSelectHelp", hasShownLevelSelectHelp);
			
			
			NorvitiaSave.SetBool("s.inputMethod", inputMethod);
			NorvitiaSave.SetBool("s.updateNotes", updateNotes);
			NorvitiaSave.SetBool("s.markNumberButton", markNumberButton);
			
			NorvitiaSave.SetBool("s.hasVisitedShareScreen", hasVisitedShareScreen);
			NorvitiaSave.SetBool("s.hasClickedShareFacebook", hasClickedShareFacebook);
			NorvitiaSave.SetBool("s.hasClickedShareWebsite", hasClickedShareWebsite);
			NorvitiaSave.SetBool("s.hasClickedShareNewsletter", hasClickedShareNewsletter);
			NorvitiaSave.SetBool("s.hasClickedShareMoreGames", hasClickedShareMoreGames);
			
			
			// shownUpdateMessage has no initializer, so before any _Load it is null when written
			// here.
			NorvitiaSave.SetString("s.shownUpdateMessage", shownUpdateMessage);
			NorvitiaSave.SetString("s.currentClassicGame", currentClassicGame);
			NorvitiaSave.SetString("s.current6x6Game", current6x6Game);
			NorvitiaSave.SetString("s.currentWordokuGame", currentWordokuGame);
			NorvitiaSave.SetString("s.currentKillerGame", currentKillerGame);
			NorvitiaSave.SetString("s.currentDailyGame", currentDailyGame);
			
			
			
			// Each short "s.bits." key mirrors its field name, and _Load reads the identical keys.
			// Renaming a key on only one side makes that store load empty.
			NorvitiaSave.SetString("s.bits.9VE1", bit9x9VeryEasy1.GetSaveString());
			NorvitiaSave.SetString("s.bits.9E1", bit9x9Easy1.GetSaveString());
			NorvitiaSave.SetString("s.bits.9M1", bit9x9Medium1.GetSaveString());
			NorvitiaSave.SetString("s.bits.9H1", bit9x9Hard1.GetSaveString());
			NorvitiaSave.SetString("s.bits.9VH1", bit9x9VeryHard1.GetSaveString());
		
			NorvitiaSave.SetString("s.bits.6E1", bit6x6Easy1.GetSaveString());
			NorvitiaSave.SetString("s.bits.6M1", bit6x6Medium1.GetSaveString());
			NorvitiaSave.SetString("s.bits.6H1", bit6x6Hard1.GetSaveString());
		
			NorvitiaSave.SetString("s.bits.WE1", bitWordEasy1.GetSaveString());
			NorvitiaSave.SetString("s.bits.WM1", bitWordMedium1.GetSaveString());
			NorvitiaSave.SetString("s.bits.WH1", bitWordHard1.GetSaveString());
		
			NorvitiaSave.SetString("s.bits.KE1", bitKillerEasy1.GetSaveString());
			NorvitiaSave.SetString("s.bits.KM1", bitKillerMedium1.GetSaveString());
			NorvitiaSave.SetString("s.bits.KH1", bitKillerHard1.GetSaveString());
			
			
			
			NorvitiaSave.SetString("s.bits.9VE2", bit9x9VeryEasy2.GetSaveString());
			NorvitiaSave.SetString("s.bits.9E2", bit9x9Easy2.GetSaveString());
			NorvitiaSave.SetString("s.bits.9M2", bit9x9Medium2.GetSaveString());
			NorvitiaSave.SetString("s.bits.9H2", bit9x9Hard2.GetSaveString());
			NorvitiaSave.SetString("s.bits.9VH2", bit9x9VeryHard2.GetSaveString());
		
			NorvitiaSave.SetString("s.bits.6E2", bit6x6Easy2.GetSaveString());
			NorvitiaSave.SetString("s.bits.6M2", bit6x6Medium2.GetSaveString());
			NorvitiaSave.SetString("s.bits.6H2", bit6x6Hard2.GetSaveString());
		
			NorvitiaSave.SetString("s.bits.WE2", bitWordEasy2.GetSaveString());
			NorvitiaSave.SetString("s.bits.WM2", bitWordMedium2.GetSaveString());
			NorvitiaSave.SetString("s.bits.WH2", bitWordHard2.GetSaveString());
		
			NorvitiaSave.SetString("s.bits.KE2", bitKillerEasy2.GetSaveString());
			NorvitiaSave.SetString("s.bits.KM2", bitKillerMedium2.GetSaveString());
			NorvitiaSave.SetString("s.bits.KH2", bitKillerHard2.GetSaveString());
			
			
			
			NorvitiaSave.SetString("s.bits.9VE1_P", bit9x9VeryEasy1_P.GetSaveString());
			NorvitiaSave.SetString("s.bits.9E1_P", bit9x9Easy1_P.GetSaveString());
			NorvitiaSave.SetString("s.bits.9M1_P", bit9x9Medium1_P.GetSaveString());
			NorvitiaSave.SetString("s.bits.9H1_P", bit9x9Hard1_P.GetSaveString());
			NorvitiaSave.SetString("s.bits.9VH1_P", bit9x9VeryHard1_P.GetSaveString());
		
			NorvitiaSave.SetString("s.bits.6E1_P", bit6x6Easy1_P.GetSaveString());
			NorvitiaSave.SetString("s.bits.6M1_P", bit6x6Medium1_P.GetSaveString());
			NorvitiaSave.SetString("s.bits.6H1_P", bit6x6Hard1_P.GetSaveString());
		
			NorvitiaSave.SetString("s.bits.WE1_P", bitWordEasy1_P.GetSaveString());
			NorvitiaSave.SetString("s.bits.WM1_P", bitWordMedium1_P.GetSaveString());
			NorvitiaSave.SetString("s.bits.WH1_P", bitWordHard1_P.GetSaveString());
		
			NorvitiaSave.SetString("s.bits.KE1_P", bitKillerEasy1_P.GetSaveString());
			NorvitiaSave.SetString("s.bits.KM1_P", bitKillerMedium1_P.GetSaveString());
			NorvitiaSave.SetString("s.bits.KH1_P", bitKillerHard1_P.GetSaveString());
			
			
			
			NorvitiaSave.SetString("s.bits.9VE2_P", bit9x9VeryEasy2_P.GetSaveString());
			NorvitiaSave.SetString("s.bits.9E2_P", bit9x9Easy2_P.GetSaveString());
			NorvitiaSave.SetString("s.bits.9M2_P", bit9x9Medium2_P.GetSaveString());
			NorvitiaSave.SetString("s.bits.9H2_P", bit9x9Hard2_P.GetSaveString());
			NorvitiaSave.SetString("s.bits.9VH2_P", bit9x9VeryHard2_P.GetSaveString());
		
			NorvitiaSave.SetString("s.bits.6E2_P", bit6x6Easy2_P.GetSaveString());
			NorvitiaSave.SetString("s.bits.6M2_P", bit6x6Medium2_P.GetSaveString());
			NorvitiaSave.SetString("s.bits.6H2_P", bit6x6Hard2_P.GetSaveString());
		
			NorvitiaSave.SetString("s.bits.WE2_P", bitWordEasy2_P.GetSaveString());
			NorvitiaSave.SetString("s.bits.WM2_P", bitWordMedium2_P.GetSaveString());
			NorvitiaSave.SetString("s.bits.WH2_P", bitWordHard2_P.GetSaveString());
		
			NorvitiaSave.SetString("s.bits.KE2_P", bitKillerEasy2_P.GetSaveString());
			NorvitiaSave.SetString("s.bits.KM2_P", bitKillerMedium2_P.GetSaveString());
			NorvitiaSave.SetString("s.bits.KH2_P", bitKillerHard2_P.GetSaveString());
			
			
			// Goal state is written only when Globals.goalBehavior exists; otherwise this call
			// writes no goal keys at all.
			if(Globals.goalBehavior != null)
			{
				Globals.goalBehavior.Save(GoalSaveStringPrefix);
			}
		
			// Set last, so the in-memory flag turns true only after every write above has been
			// issued.
			hasSavegame = true;
		}
	
	
		/// <summary>
		/// saveType chooses the source for most keys, while keys passed SaveType.Local are
		/// requested that way on every load. These include language, current mode and levels,
		/// resume strings, notification ids and the bit-fix counter. Where an OverwriteWith rule or
		/// a merge function is passed, NorvitiaSave gets that rule for the key. After all reads,
		/// the AmazonUnderground rast override runs first and the bit-store repair second.
		/// </summary>
		public void _Load(NorvitiaSave.SaveType saveType)
		{
			hasSavegame = NorvitiaSave.GetBool("s.hasSavegame", false, saveType);
			firstCloudSync = NorvitiaSave.GetBool("s.firstCloudSync", true, NorvitiaSave.SaveType.Local);
			langId = NorvitiaSave.GetInt("s.langId", -1, NorvitiaSave.SaveType.Local);
			saveVersion = NorvitiaSave.GetInt("s.saveVersion", 0, saveType, NorvitiaSave.OverwriteWith.Highest);
			score = NorvitiaSave.GetInt("s.score", 0, saveType, NorvitiaSave.OverwriteWith.Highest);
			rateAskCount = NorvitiaSave.GetInt("s.rateAskCount", 0, saveType, NorvitiaSave.OverwriteWith.Highest);
			currentPlayedMode = NorvitiaSave.GetInt("s.currentPlayedMode", 0, NorvitiaSave.SaveType.Local);
			resumeGameMode = NorvitiaSave.GetInt("s.resumeGameMode", -1, NorvitiaSave.SaveType.Local);
			currentPlayedDifficulty = NorvitiaSave.GetInt("s.currentPlayedDifficulty", 1, NorvitiaSave.SaveType.Local);
			numPuzzlesCompleted = NorvitiaSave.GetInt("s.numPuzzlesCompleted", 0, saveType, NorvitiaSave.OverwriteWith.Highest);
			// Read after numPuzzlesCompleted because that value is its default. With no played key
			// and 37 completed puzzles stored, numPuzzlesPlayed loads as 37.
			numPuzzlesPlayed = NorvitiaSave.GetInt("s.numPuzzlesPlayed", numPuzzlesCompleted, saveType, NorvitiaSave.OverwriteWith.Highest);
			daysPlayed = NorvitiaSave.GetInt("s.daysPlayed", 0, saveType, NorvitiaSave.OverwriteWith.Highest);
			colorSchemeGameplay = NorvitiaSave.GetInt("s.colorSchemeGameplay", 3, saveType);
			// A missing key loads as today's date from Globals.GetTodaysDateAsInt(). This read
			// passes OverwriteWith.Lowest, unlike the counters, which pass Highest.
			installDate = NorvitiaSave.GetInt("s.installDate", Globals.GetTodaysDateAsInt(), saveType, NorvitiaSave.OverwriteWith.Lowest);
			lastPlayedDate = NorvitiaSave.GetInt("s.lastPlayedDate", -1, saveType);
			dayOfCurrentDailyGame = NorvitiaSave.GetInt("s.dayOfCurrentDailyGame", -1, NorvitiaSave.SaveType.Local);
			old_dailyStreak = NorvitiaSave.GetInt("s.dailyStreak", 0, saveType, NorvitiaSave.OverwriteWith.Highest);
			hasRunBitstoreFix = NorvitiaSave.GetInt("s.hasRunBitstoreFix", 0, NorvitiaSave.SaveType.Local);
			lastShownFullscreenAd = NorvitiaSave.GetFloat("s.lastShownFullscreenAd", Globals.GetDateTimeNowAsSecs(), NorvitiaSave.SaveType.Local);
			useGameSocial = NorvitiaSave.GetBool("s.useGameSocial", false, NorvitiaSave.SaveType.Local);
			lastUpdateCheck = NorvitiaSave.GetInt("s.lastUpdateCheck", Globals.VERSIONCODE, NorvitiaSave.SaveType.Local);
			testGroup = NorvitiaSave.GetInt("s.testGroup", 0, saveType);
			
			currentPlayedLevelClassicEasiest = NorvitiaSave.GetInt("s.currentPlayedLevelClassicEasiest", 0, NorvitiaSave.SaveType.Local);
			currentPlayedLevelClassicEasier = NorvitiaSave.GetInt("s.currentPlayedLevelClassicEasier", 0, NorvitiaSave.SaveType.Local);
			currentPlayedLevelClassicMedium = NorvitiaSave.GetInt("s.currentPlayedLevelClassicMedium", 0, NorvitiaSave.SaveType.Local);
			currentPlayedLevelClassicHarder = NorvitiaSave.GetInt("s.currentPlayedLevelClassicHarder", 0, NorvitiaSave.SaveType.Local);
			currentPlayedLevelClassicHardest = NorvitiaSave.GetInt("s.currentPlayedLevelClassicHardest", 0, NorvitiaSave.SaveType.Local);	
			
			currentPlayedLevelMiniEasiest = NorvitiaSave.GetInt("s.currentPlayedLevelMiniEasiest", 0, NorvitiaSave.SaveType.Local);
			currentPlayedLevelMiniMedium = NorvitiaSave.GetInt("s.currentPlayedLevelMiniMedium", 0, NorvitiaSave.SaveType.Local);
			currentPlayedLevelMiniHardest = NorvitiaSave.GetInt("s.currentPlayedLevelMiniHardest", 0, NorvitiaSave.SaveType.Local);	
			
			currentPlayedLevelWordokuEasiest = NorvitiaSave.GetInt("s.currentPlayedLevelWordokuEasiest", 0, NorvitiaSave.SaveType.Local);
			currentPlayedLevelWordokuMedium = NorvitiaSave.GetInt("s.currentPlayedLevelWordokuMedium", 0, NorvitiaSave.SaveType.Local);
			currentPlayedLevelWordokuHardest = NorvitiaSave.GetInt("s.currentPlayedLevelWordokuHardest", 0, NorvitiaSave.SaveType.Local);	
			
			currentPlayedLevelKillerEasiest = NorvitiaSave.GetInt("s.currentPlayedLevelKillerEasiest", 0, NorvitiaSave.SaveType.Local);
			currentPlayedLevelKillerMedium = NorvitiaSave.GetInt("s.currentPlayedLevelKillerMedium", 0, NorvitiaSave.SaveType.Local);
			currentPlayedLevelKillerHardest = NorvitiaSave.GetInt("s.currentPlayedLevelKillerHardest", 0, NorvitiaSave.SaveType.Local);	
			
			androidWeeklyNotificationId = NorvitiaSave.GetInt("s.androidWeeklyNotificationId", -1, NorvitiaSave.SaveType.Local);	
			androidWeeklyNotificationId10 = NorvitiaSave.GetInt("s.androidWeeklyNotificationId10", -1, NorvitiaSave.SaveType.Local);	
			androidWeeklyNotificationId14 = NorvitiaSave.GetInt("s.androidWeeklyNotificationId14", -1, NorvitiaSave.SaveType.Local);	
			
			androidDailyNotificationId = NorvitiaSave.GetInt("s.androidDailyNotificationId", -1, NorvitiaSave.SaveType.Local);	
			
			// A missing key loads as the literal "d" rather than null.
			shownUpdateMessage = NorvitiaSave.GetString("s.shownUpdateMessage", "d", NorvitiaSave.SaveType.Local);
			currentClassicGame = NorvitiaSave.GetString("s.currentClassicGame", "0", NorvitiaSave.SaveType.Local);
			current6x6Game = NorvitiaSave.GetString("s.current6x6Game", "0", NorvitiaSave.SaveType.Local);
			currentWordokuGame = NorvitiaSave.GetString("s.currentWordokuGame", "0", NorvitiaSave.SaveType.Local);
			currentKillerGame = NorvitiaSave.GetString("s.currentKillerGame", "0", NorvitiaSave.SaveType.Local);
			currentDailyGame = NorvitiaSave.GetString("s.currentDailyGame", "0", NorvitiaSave.SaveType.Local);
			
			// Display and hint options come from saveType with no conflict rule, except rateShow,
			// which passes OverwriteWith.Lowest.
			highlightCompleteSet = NorvitiaSave.GetBool("s.highlightCompleteSet", true, saveType);
			highlightInvalidNumbers = NorvitiaSave.GetBool("s.highlightInvalidNumbers", false, saveType);
			highlightDoubleNumbers = NorvitiaSave.GetBool("s.highlightDoubleNumbers", true, saveType);
			showTime = NorvitiaSave.GetBool("s.showTime", true, saveType);
			showRemainingSum = NorvitiaSave.GetBool("s.showRemainingSum", false, saveType);
			fillNotesStart = NorvitiaSave.GetBool("s.fillNotesStart", false, saveType);
			firstLaunch = NorvitiaSave.GetBool("s.firstLaunch", true, saveType);
			rateShow = NorvitiaSave.GetBool("s.rateShow", true, saveType, NorvitiaSave.OverwriteWith.Lowest);
			
			// Help-shown and share flags pass OverwriteWith.Highest.
			hasShownHelp9x9 = NorvitiaSave.GetBool("s.hasShownHelp9x9", false, saveType, NorvitiaSave.OverwriteWith.Highest);
			hasShownHelp6x6 = NorvitiaSave.GetBool("s.hasShownHelp6x6", false, saveType, NorvitiaSave.OverwriteWith.Highest);
			hasShownHelpWordoku = NorvitiaSave.GetBool("s.hasShownHelpWordoku", false, saveType, NorvitiaSave.OverwriteWith.Highest);
			hasShownHelpKiller = NorvitiaSave.GetBool("s.hasShownHelpKiller", false, saveType, NorvitiaSave.OverwriteWith.Highest);
			hasShownLevelSelectHelp = NorvitiaSave.GetBool("s.hasShownLevelSelectHelp", false, saveType, NorvitiaSave.OverwriteWith.Highest);
			
			inputMethod = NorvitiaSave.GetBool("s.inputMethod", false, saveType);
			updateNotes = NorvitiaSave.GetBool("s.updateNotes", false, saveType);
			markNumberButton = NorvitiaSave.GetBool("s.markNumberButton", true, saveType);
			
			hasVisitedShareScreen = NorvitiaSave.GetBool("s.hasVisitedShareScreen", false, saveType, NorvitiaSave.OverwriteWith.Highest);
			hasClickedShareFacebook = NorvitiaSave.GetBool("s.hasClickedShareFacebook", false, saveType, NorvitiaSave.OverwriteWith.Highest);
			hasClickedShareMoreGames = NorvitiaSave.GetBool("s.hasClickedShareMoreGames", false, saveType, NorvitiaSave.OverwriteWith.Highest);
			hasClickedShareNewsletter = NorvitiaSave.GetBool("s.hasClickedShareNewsletter", false, saveType, NorvitiaSave.OverwriteWith.Highest);
			hasClickedShareWebsite = NorvitiaSave.GetBool("s.hasClickedShareWebsite", false, saveType, NorvitiaSave.OverwriteWith.Highest);
			
			// Each bit-store string is requested with SpecialMergeLocalAndCloudStars as the merge
			// function before LoadSaveString parses it, and a missing key yields string.Empty.
			bit9x9VeryEasy1.LoadSaveString(NorvitiaSave.GetString("s.bits.9VE1", string.Empty, saveType, SpecialMergeLocalAndCloudStars));
			bit9x9Easy1.LoadSaveString(NorvitiaSave.GetString("s.bits.9E1", string.Empty, saveType, SpecialMergeLocalAndCloudStars));
			bit9x9Medium1.LoadSaveString(NorvitiaSave.GetString("s.bits.9M1", string.Empty, saveType, SpecialMergeLocalAndCloudStars));
			bit9x9Hard1.LoadSaveString(NorvitiaSave.GetString("s.bits.9H1", string.Empty, saveType, SpecialMergeLocalAndCloudStars));
			bit9x9VeryHard1.LoadSaveString(NorvitiaSave.GetString("s.bits.9VH1", string.Empty, saveType, SpecialMergeLocalAndCloudStars));
		
			bit6x6Easy1.LoadSaveString(NorvitiaSave.GetString("s.bits.6E1", string.Empty, saveType, SpecialMergeLocalAndCloudStars));
			bit6x6Medium1.LoadSaveString(NorvitiaSave.GetString("s.bits.6M1", string.Empty, saveType, SpecialMergeLocalAndCloudStars));
			bit6x6Hard1.LoadSaveString(NorvitiaSave.GetString("s.bits.6H1", string.Empty, saveType, SpecialMergeLocalAndCloudStars));
		
			bitWordEasy1.LoadSaveString(NorvitiaSave.GetString("s.bits.WE1", string.Empty, saveType, SpecialMergeLocalAndCloudStars));
			bitWordMedium1.LoadSaveString(NorvitiaSave.GetString("s.bits.WM1", string.Empty, saveType, SpecialMergeLocalAndCloudStars));
			bitWordHard1.LoadSaveString(NorvitiaSave.GetString("s.bits.WH1", string.Empty, saveType, SpecialMergeLocalAndCloudStars));
		
			bitKillerEasy1.LoadSaveString(NorvitiaSave.GetString("s.bits.KE1", string.Empty, saveType, SpecialMergeLocalAndCloudStars));
			bitKillerMedium1.LoadSaveString(NorvitiaSave.GetString("s.bits.KM1", string.Empty, saveType, SpecialMergeLocalAndCloudStars));
			bitKillerHard1.LoadSaveString(NorvitiaSave.GetString("s.bits.KH1", string.Empty, saveType, SpecialMergeLocalAndCloudStars));
			
			bit9x9VeryEasy2.LoadSaveString(NorvitiaSave.GetString("s.bits.9VE2", string.Empty, saveType, SpecialMergeLocalAndCloudStars));
			bit9x9Easy2.LoadSaveString(NorvitiaSave.GetString("s.bits.9E2", string.Empty, saveType, SpecialMergeLocalAndCloudStars));
			bit9x9Medium2.LoadSaveString(NorvitiaSave.GetString("s.bits.9M2", string.Empty, saveType, SpecialMergeLocalAndCloudStars));
			bit9x9Hard2.LoadSaveString(NorvitiaSave.GetString("s.bits.9H2", string.Empty, saveType, SpecialMergeLocalAndCloudStars));
			bit9x9VeryHard2.LoadSaveString(NorvitiaSave.GetString("s.bits.9VH2", string.Empty, saveType, SpecialMergeLocalAndCloudStars));
		
			bit6x6Easy2.LoadSaveString(NorvitiaSave.GetString("s.bits.6E2", string.Empty, saveType, SpecialMergeLocalAndCloudStars));
			bit6x6Medium2.LoadSaveString(NorvitiaSave.GetString("s.bits.6M2", string.Empty, saveType, SpecialMergeLocalAndCloudStars));
			bit6x6Hard2.LoadSaveString(NorvitiaSave.GetString("s.bits.6H2", string.Empty, saveType, SpecialMergeLocalAndCloudStars));
		
			bitWordEasy2.LoadSaveString(NorvitiaSave.GetString("s.bits.WE2", string.Empty, saveType, SpecialMergeLocalAndCloudStars));
			bitWordMedium2.LoadSaveString(NorvitiaSave.GetString("s.bits.WM2", string.Empty, saveType, SpecialMergeLocalAndCloudStars));
			bitWordHard2.LoadSaveString(NorvitiaSave.GetString("s.bits.WH2", string.Empty, saveType, SpecialMergeLocalAndCloudStars));
		
			bitKillerEasy2.LoadSaveString(NorvitiaSave.GetString("s.bits.KE2", string.Empty, saveType, SpecialMergeLocalAndCloudStars));
			bitKillerMedium2.LoadSaveString(NorvitiaSave.GetString("s.bits.KM2", string.Empty, saveType, SpecialMergeLocalAndCloudStars));
			bitKillerHard2.LoadSaveString(NorvitiaSave.GetString("s.bits.KH2", string.Empty, saveType, SpecialMergeLocalAndCloudStars));
			
			
			
			
			
			
			bit9x9VeryEasy1_P.LoadSaveString(NorvitiaSave.GetString("s.bits.9VE1_P", string.Empty, saveType, SpecialMergeLocalAndCloudStars));
			bit9x9Easy1_P.LoadSaveString(NorvitiaSave.GetString("s.bits.9E1_P", string.Empty, saveType, SpecialMergeLocalAndCloudStars));
			bit9x9Medium1_P.LoadSaveString(NorvitiaSave.GetString("s.bits.9M1_P", string.Empty, saveType, SpecialMergeLocalAndCloudStars));
			bit9x9Hard1_P.LoadSaveString(NorvitiaSave.GetString("s.bits.9H1_P", string.Empty, saveType, SpecialMergeLocalAndCloudStars));
			bit9x9VeryHard1_P.LoadSaveString(NorvitiaSave.GetString("s.bits.9VH1_P", string.Empty, saveType, SpecialMergeLocalAndCloudStars));
		
			bit6x6Easy1_P.LoadSaveString(NorvitiaSave.GetString("s.bits.6E1_P", string.Empty, saveType, SpecialMergeLocalAndCloudStars));
			bit6x6Medium1_P.LoadSaveString(NorvitiaSave.GetString("s.bits.6M1_P", string.Empty, saveType, SpecialMergeLocalAndCloudStars));
			bit6x6Hard1_P.LoadSaveString(NorvitiaSave.GetString("s.bits.6H1_P", string.Empty, saveType, SpecialMergeLocalAndCloudStars));
		
			bitWordEasy1_P.LoadSaveString(NorvitiaSave.GetString("s.bits.WE1_P", string.Empty, saveType, SpecialMergeLocalAndCloudStars));
			bitWordMedium1_P.LoadSaveString(NorvitiaSave.GetString("s.bits.WM1_P", string.Empty, saveType, SpecialMergeLocalAndCloudStars));
			bitWordHard1_P.LoadSaveString(NorvitiaSave.GetString("s.bits.WH1_P", string.Empty, saveType, SpecialMergeLocalAndCloudStars));
		
			bitKillerEasy1_P.LoadSaveString(NorvitiaSave.GetString("s.bits.KE1_P", string.Empty, saveType, SpecialMergeLocalAndCloudStars));
			bitKillerMedium1_P.LoadSaveString(NorvitiaSave.GetString("s.bits.KM1_P", string.Empty, saveType, SpecialMergeLocalAndCloudStars));
			bitKillerHard1_P.LoadSaveString(NorvitiaSave.GetString("s.bits.KH1_P", string.Empty, saveType, SpecialMergeLocalAndCloudStars));
			
			bit9x9VeryEasy2_P.LoadSaveString(NorvitiaSave.GetString("s.bits.9VE2_P", string.Empty, saveType, SpecialMergeLocalAndCloudStars));
			bit9x9Easy2_P.LoadSaveString(NorvitiaSave.GetString("s.bits.9E2_P", string.Empty, saveType, SpecialMergeLocalAndCloudStars));
			bit9x9Medium2_P.LoadSaveString(NorvitiaSave.GetString("s.bits.9M2_P", string.Empty, saveType, SpecialMergeLocalAndCloudStars));
			bit9x9Hard2_P.LoadSaveString(NorvitiaSave.GetString("s.bits.9H2_P", string.Empty, saveType, SpecialMergeLocalAndCloudStars));
			bit9x9VeryHard2_P.LoadSaveString(NorvitiaSave.GetString("s.bits.9VH2_P", string.Empty, saveType, SpecialMergeLocalAndCloudStars));
		
			bit6x6Easy2_P.LoadSaveString(NorvitiaSave.GetString("s.bits.6E2_P", string.Empty, saveType, SpecialMergeLocalAndCloudStars));
			bit6x6Medium2_P.LoadSaveString(NorvitiaSave.GetString("s.bits.6M2_P", string.Empty, saveType, SpecialMergeLocalAndCloudStars));
			bit6x6Hard2_P.LoadSaveString(NorvitiaSave.GetString("s.bits.6H2_P", string.Empty, saveType, SpecialMergeLocalAndCloudStars));
		
			bitWordEasy2_P.LoadSaveString(NorvitiaSave.GetString("s.bits.WE2_P", string.Empty, saveType, SpecialMergeLocalAndCloudStars));
			bitWordMedium2_P.LoadSaveString(NorvitiaSave.GetString("s.bits.WM2_P", string.Empty, saveType, SpecialMergeLocalAndCloudStars));
			bitWordHard2_P.LoadSaveString(NorvitiaSave.GetString("s.bits.WH2_P", string.Empty, saveType, SpecialMergeLocalAndCloudStars));
		
			bitKillerEasy2_P.LoadSaveString(NorvitiaSave.GetString("s.bits.KE2_P", string.Empty, saveType, SpecialMergeLocalAndCloudStars));
			bitKillerMedium2_P.LoadSaveString(NorvitiaSave.GetString("s.bits.KM2_P", string.Empty, saveType, SpecialMergeLocalAndCloudStars));
			bitKillerHard2_P.LoadSaveString(NorvitiaSave.GetString("s.bits.KH2_P", string.Empty, saveType, SpecialMergeLocalAndCloudStars));
			
			
			rast = NorvitiaSave.GetBool("s.rast", false, saveType, NorvitiaSave.OverwriteWith.Highest);
			
			if(NorvitiaPlatform.platformType == NorvitiaPlatform.PlatformType.AmazonUnderground)
			{
				// hide rate box on kindle fire....
				rast = true;	
			}
			
			// The repair runs on up to five loads. The counter rises only when FixBitStores
			// finishes without throwing, so a load that throws is retried on later loads until
			// five runs have succeeded.
			if (hasRunBitstoreFix < 5)
			{
				try
				{
					FixBitStores(saveType);
					hasRunBitstoreFix++;
				}
				
				catch (System.Exception e)
				{
					// The exception goes to the crash log and Globals.Log and is swallowed, so
					// _Load still returns normally. Bits already set before the throw stay set.
					NorvitiaExceptionHandler.Instance.CrashLog("Savegame._Load() - Exception in FixBitStores()", e.ToString());
					Globals.Log("Savegame._Load() - Exception in FixBitStores(): " + e.ToString() );
				}
			}
		
		}
		
		/// <summary>
		/// Calls FixBitStoreStep2 once per mode and difficulty for the plain stores with packSet 0,
		/// then again for the _P stores with packSet 1. The 9x9 stores are paired with game type 0,
		/// 6x6 with 1, Word with 2 and Killer with 3. 9x9 uses difficulties 1 to 5, while the
		/// others use 1, 3 and 5. These numbers must match the ones SavePuzzleTime was called with,
		/// or no times are found and no bits change.
		/// </summary>
		private void FixBitStores(NorvitiaSave.SaveType saveType)
		{
			FixBitStoreStep2(saveType, 0, 1, bit9x9VeryEasy1, bit9x9VeryEasy2);
			FixBitStoreStep2(saveType, 0, 2, bit9x9Easy1, bit9x9Easy2);
			FixBitStoreStep2(saveType, 0, 3, bit9x9Medium1, bit9x9Medium2);
			FixBitStoreStep2(saveType, 0, 4, bit9x9Hard1, bit9x9Hard2);
			FixBitStoreStep2(saveType, 0, 5, bit9x9VeryHard1, bit9x9VeryHard2);
		
			FixBitStoreStep2(saveType, 1, 1, bit6x6Easy1, bit6x6Easy2);
			FixBitStoreStep2(saveType, 1, 3, bit6x6Medium1, bit6x6Medium2);
			FixBitStoreStep2(saveType, 1, 5, bit6x6Hard1, bit6x6Hard2);
		
			FixBitStoreStep2(saveType, 2, 1, bitWordEasy1, bitWordEasy2);
			FixBitStoreStep2(saveType, 2, 3, bitWordMedium1, bitWordMedium2);
			FixBitStoreStep2(saveType, 2, 5, bitWordHard1, bitWordHard2);
		
			FixBitStoreStep2(saveType, 3, 1, bitKillerEasy1, bitKillerEasy2);
			FixBitStoreStep2(saveType, 3, 3, bitKillerMedium1, bitKillerMedium2);
			FixBitStoreStep2(saveType, 3, 5, bitKillerHard1, bitKillerHard2);
		
			
			
			
			
			
			// Same pairs as above, but packSet 1 moves the scanned pack range to highestFreePack
			// through highestPremiumPack.
			FixBitStoreStep2(saveType, 0, 1, bit9x9VeryEasy1_P, bit9x9VeryEasy2_P, 1);
			FixBitStoreStep2(saveType, 0, 2, bit9x9Easy1_P, bit9x9Easy2_P, 1);
			FixBitStoreStep2(saveType, 0, 3, bit9x9Medium1_P, bit9x9Medium2_P, 1);
			FixBitStoreStep2(saveType, 0, 4, bit9x9Hard1_P, bit9x9Hard2_P, 1);
			FixBitStoreStep2(saveType, 0, 5, bit9x9VeryHard1_P, bit9x9VeryHard2_P, 1);
		
			FixBitStoreStep2(saveType, 1, 1, bit6x6Easy1_P, bit6x6Easy2_P, 1);
			FixBitStoreStep2(saveType, 1, 3, bit6x6Medium1_P, bit6x6Medium2_P, 1);
			FixBitStoreStep2(saveType, 1, 5, bit6x6Hard1_P, bit6x6Hard2_P, 1);
		
			FixBitStoreStep2(saveType, 2, 1, bitWordEasy1_P, bitWordEasy2_P, 1);
			FixBitStoreStep2(saveType, 2, 3, bitWordMedium1_P, bitWordMedium2_P, 1);
			FixBitStoreStep2(saveType, 2, 5, bitWordHard1_P, bitWordHard2_P, 1);
		
			FixBitStoreStep2(saveType, 3, 1, bitKillerEasy1_P, bitKillerEasy2_P, 1);
			FixBitStoreStep2(saveType, 3, 3, bitKillerMedium1_P, bitKillerMedium2_P, 1);
			FixBitStoreStep2(saveType, 3, 5, bitKillerHard1_P, bitKillerHard2_P, 1);
		
			
			
		}
		
		/// <summary>
		/// Scans 100 levels per pack over the pack range chosen by packSet, and sets the matching
		/// bit in bs1 and bs2 for each level with a stored time. A level whose bit is already set
		/// in bs1 is skipped, so bs2 only gains a bit together with a new bs1 bit. Bits are only
		/// ever set here, never cleared.
		/// </summary>
		private void FixBitStoreStep2(NorvitiaSave.SaveType saveType, int gametype, int diff, BitStore bs1, BitStore bs2, int packSet = 0) 
		{
			int fpstart = 0;
			int fpend = 0;
			// packSet 0 scans packs from 0 up to highestFreePack, and any other value scans from
			// highestFreePack up to highestPremiumPack, upper bound excluded. With highestFreePack
			// 4 and highestPremiumPack 7, the free scan covers packs 0 to 3 and the premium scan
			// covers 4 to 6.
			if(packSet == 0)
			{
				fpstart = 0;
				fpend = Globals.norvitiaPlatform.highestFreePack;
			}
			else
			{
				fpstart = Globals.norvitiaPlatform.highestFreePack;
				fpend = Globals.norvitiaPlatform.highestPremiumPack;
			}
			
			// If the upper bound is not above the start, the loop body never runs and neither
			// store changes.
			for (int fp = fpstart; fp < fpend; fp++)
			{
				for (int i = 0; i < 100; i++)
				{
					// The stored pack number is one-based (fp + 1), while the bit index uses the
					// zero-based fp. Pack index 2, level 7 reads the time saved for pack 3 and
					// sets bit 207. Times are read through Globals.savegame rather than through
					// this instance.
					int time = Globals.savegame.LoadPuzzleTime(gametype, diff, fp + 1, i, saveType);
					if(time != TIME_NOT_COMPLETED)
					{
						if(!bs1.GetBit(fp * 100 + i))
						{
							bs1.SetBit(fp * 100 + i, true);
							bs2.SetBit(fp * 100 + i, true);
						}
					}
				}
			}
		}
		
		public void SetTestGroup()
		{
		}
		
		/// <summary>
		/// _Load passes this as the merge callback for every bit-store string, called with the
		/// local and cloud strings. If either string fails kTools.IsValidString(s, 2), nothing is
		/// merged. The local string wins when it passes; otherwise the cloud string is returned as
		/// is, even if it also fails the check.
		/// </summary>
		private string SpecialMergeLocalAndCloudStars(string localSave, string cloudSave)
		{
			if(!kTools.IsValidString(localSave, 2) || !kTools.IsValidString(cloudSave, 2))
			{
				if(kTools.IsValidString(localSave, 2))
				{
					return localSave;
				}
				else
				{
					return cloudSave;
				}
			}
			// compare the two save strings
			
			BitStore localBits = new BitStore(1000);
			// Both sides are parsed into 1000-bit stores and combined bit by bit with OR, so a
			// level marked in either copy stays marked. Local bits {5} and cloud bits {12} merge
			// to {5, 12}.
			localBits.LoadSaveString(localSave);
			
			BitStore cloudBits = new BitStore(1000);
			cloudBits.LoadSaveString(cloudSave);
			
			BitStore mergedBits = new BitStore(1000);
			for(int i = 0; i < 1000; i++)
			{
				if(localBits.GetBit(i) == true || cloudBits.GetBit(i) == true)
				{
					mergedBits.SetBit(i, true);	
				}
				else
				{
					mergedBits.SetBit(i, false);	
				}
			}
			
			string result = mergedBits.GetSaveString();
			
			// The merged string is checked with the same rule. If it fails, a warning is logged
			// and _Load receives string.Empty instead of either input.
			if(kTools.IsValidString(result, 2))
			{
				return result;
			}
			else
			{
				Globals.Log("Warning SpecialMergeLocalAndCloudStars() - invalid merged string");
				return string.Empty;
			}
		}
	
	

	
		/// <summary>
		/// Stores the time under "s.pt.gameType.difficulty.levelno.packNo", so game type 0,
		/// difficulty 3, level 12, pack 2 writes "s.pt.0.3.12.2". A negative game type, difficulty
		/// or level skips the write silently. A sum of those three reaching 100000 skips it with a
		/// log line. packNo is not checked.
		/// </summary>
		public void SavePuzzleTime(int gameType, int difficulty, int packNo, int levelno, int time)
		{
			if(gameType >= 0 && difficulty >= 0 && levelno >= 0)
			{
				if((gameType + difficulty + levelno) < 100000)
				{
					NorvitiaSave.SetInt("s.pt." + gameType + "." + difficulty + "." + levelno  + "." + packNo, time);
				}
				else
				{
					Globals.Log("SaveCurrentTime() failed extra check");
				}
			}
		}
		
		/// <summary>
		/// Reads the same key layout SavePuzzleTime writes, with level before pack, and passes
		/// OverwriteWith.Lowest. A missing key returns TIME_NOT_COMPLETED, while arguments failing
		/// the guard fall through and return -1, so callers see two distinct non-time results.
		/// </summary>
		public int LoadPuzzleTime(int gameType, int difficulty, int packNo, int levelno, NorvitiaSave.SaveType saveType)
		{
			if(gameType >= 0 && difficulty >= 0 && levelno >= 0)
			{
				if((gameType + difficulty + levelno) < 100000)
				{
					return NorvitiaSave.GetInt("s.pt." + gameType + "." + difficulty + "." + levelno + "." + packNo, TIME_NOT_COMPLETED, saveType, NorvitiaSave.OverwriteWith.Lowest);
				}
				else
				{
					Globals.Log("SaveCurrentTime() failed extra check");
				}
			}
			
			return -1;
		}
		
	}
}
