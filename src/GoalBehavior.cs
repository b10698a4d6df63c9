/*
 * Keeps the achievement goals, advances their progress when a puzzle is won, pays out star rewards
 * when a goal completes and shows a banner for each completion. Init builds every goal and then
 * loads saved state. ReportPuzzleWon matches each goal by rebuilding its textID from its
 * goalValue, then ProcessCompletedGoals pays the rewards, and RegisterNewStars feeds those stars
 * into the star-count goals, repeating while they keep completing. Each completion goes through
 * RegisterNewBanner, which starts ProcessBanners only when no banner chain is running, so banners
 * play one after another.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class GoalBehavior : NorvitiaMonoBehaviour {
	/// <summary>
	/// Resting position for the banner; ProcessBanners slides the banner between this y and 140
	/// units above it.
	/// </summary>
	public Transform transMoveBannerToPosition;
	public Transform transBannersToShow;
	public tk2dTextMesh textBannerDescription;

	// Properties.
	public List<Goal> goals { get; private set; }

	// Fields.
	private List<BannerToShow> bannersToShow = new List<BannerToShow>();
	/// <summary>
	/// Filled by AddGoal for textIDs of the form "GET &lt;goalValue&gt; STARS". Their progress
	/// tracks the total star score rather than puzzle wins.
	/// </summary>
	private List<Goal> starGoals = new List<Goal>(); // Goals which grant players stars as reward.
	/// <summary>
	/// True while a ProcessBanners chain is running, so RegisterNewBanner only queues a banner
	/// instead of starting a second chain.
	/// </summary>
	private bool isShowingBanners = false;

	void Awake() {
		// Other code reaches this component through Globals, so the goals list must exist before
		// Init or any report call.
		Globals.goalBehavior = this;
		goals = new List<Goal>();
	}

	/// <summary>
	/// Goals must be added before Load, because Load only restores state for goals already in the
	/// list. Goal descriptions need Globals.textManager to be ready at this point.
	/// </summary>
	public void Init() {
		AddGoal(0, "WIN A PUZZLE", "grp.se.winpuzzle", 1, 1, false, 0);

		AddGoal(1, "WIN 3 9X9", "grp.se.win3classic", 2, 3, true);
		AddGoal(2, "WIN 3 WORDOKU", "grp.se.win3wordoku", 2, 3, true);
		AddGoal(3, "WIN 3 KILLER", "grp.se.win3killer", 2, 3, true);

		AddGoal(4, "WIN 10 9X9", "grp.se.win10classic", 4, 10, true);
		AddGoal(5, "WIN 10 6X6", "grp.se.win10mini", 4, 10, true);
		AddGoal(6, "WIN 10 WORDOKU", "grp.se.win10wordoku", 4, 10, true);
		AddGoal(7, "WIN 10 KILLER", "grp.se.win10killer", 4, 10, true);

		AddGoal(8, "WIN 10 9X9 HARDEST", "grp.se.win10classichardest", 8, 10, true);
		AddGoal(9, "WIN 10 6X6 HARDEST", "grp.se.win10minihardest", 8, 10, true);
		AddGoal(10, "WIN 10 WORDOKU HARDEST", "grp.se.win10wordokuhardest", 8, 10, true);
		AddGoal(11, "WIN 10 KILLER HARDEST", "grp.se.win10killerhardest", 8, 10, true);

		AddGoal(12, "WIN 20 PUZZLES HARDEST", "grp.se.win20hardest", 6, 20, true);
		AddGoal(13, "WIN 30 PUZZLES HARDEST", "grp.se.win30hardest", 8, 30, true);

		AddGoal(14, "GET 2 STARS 5 LEVELS", "grp.se.2stars5", 5, 5, true);
		AddGoal(15, "GET 2 STARS 10 LEVELS", "grp.se.2stars10", 8, 10, true);
		AddGoal(16, "GET 2 STARS 25 LEVELS", "grp.se.2stars25", 10, 25, true);
		AddGoal(17, "GET 2 STARS 50 LEVELS", "grp.se.2stars50", 15, 50, true);
		AddGoal(18, "GET 2 STARS 75 LEVELS", "grp.se.2stars75", 20, 75, true);
		AddGoal(19, "GET 2 STARS 100 LEVELS", "grp.se.2stars100", 25, 100, true);
		AddGoal(20, "GET 2 STARS 150 LEVELS", "grp.se.2stars150", 30, 150, true);
		AddGoal(21, "GET 2 STARS 200 LEVELS", "grp.se.2stars200", 35, 200, true);
		AddGoal(22, "GET 2 STARS 500 LEVELS", "grp.se.2stars500", 40, 500, true);
		AddGoal(23, "GET 2 STARS 1000 LEVELS", "grp.se.2stars1000", 50, 1000, true);

		AddGoal(24, "GET 25 STARS", "grp.se.stars25", 2, 25, true);
		AddGoal(25, "GET 50 STARS", "grp.se.stars50", 5, 50, true);
		AddGoal(26, "GET 100 STARS", "grp.se.stars100", 10, 100, true);
		AddGoal(27, "GET 250 STARS", "grp.se.stars250", 15, 250, true);
		AddGoal(28, "GET 500 STARS", "grp.se.stars500", 30, 500, true);
		AddGoal(29, "GET 1000 STARS", "grp.se.stars1000", 30, 1000, true);

		AddGoal(30, "COMPLETE A DAILY PUZZLE", "grp.se.daily", 2, 1, false, 0);
		AddGoal(31, "COMPLETE 10 DAILY PUZZLES", "grp.se.daily10", 10, 10, true);
		AddGoal(32, "COMPLETE 20 DAILY PUZZLES", "grp.se.daily20", 20, 20, true);
		AddGoal(33, "COMPLETE 3 DAILY PUZZLES ROW", "grp.se.dailyrow3", 5, 3, true);
		AddGoal(34, "COMPLETE 7 DAILY PUZZLES ROW", "grp.se.dailyrow7", 20, 7, true);

		AddGoal(35, "COMPLETE 9X9 UNDER 4 MIN", "grp.se.classicspeed1", 5, 4, false, 0);
		AddGoal(36, "COMPLETE HARDEST 9X9 UNDER 25 MIN", "grp.se.classichardestspeed1", 8, 25, false, 0);
		AddGoal(37, "COMPLETE WORDOKU UNDER 5 MIN", "grp.se.wordokuspeed1", 5, 5, false, 0);
		AddGoal(38, "COMPLETE HARDEST WORDOKU UNDER 25 MIN", "grp.se.wordokuhardestspeed1", 8, 25, false, 0);
		AddGoal(39, "COMPLETE KILLER UNDER 30 MIN", "grp.se.killerspeed1", 5, 30, false, 0);

		Load("s.goals.", NorvitiaSave.SaveType.Local);
	}

	/// <summary>
	/// The reported counter throttles resubmission: the first call reports and leaves the counter
	/// at 1, and the next four calls only raise it to 5. The sixth call sees 5 &gt; 4, reports
	/// again and resets it, so an obtained goal is sent on calls 1, 6, 11 and so on.
	/// </summary>
	public void ReportGoalsToGameservice() {
		for(int i = 0; i < goals.Count; i++) {
			if(goals[i].obtained) {
				if(goals[i].reported == 0 || goals[i].reported > 4) {
					KxGameSocial.Instance.ReportAchievement(goals[i]);
					goals[i].reported = 0;
				}
				goals[i].reported++;
			}
		}
	}

	/// <summary>
	/// Matches on textID, the English key passed to AddGoal, not on gameservicesID. Returns null if
	/// no goal has that key.
	/// </summary>
	public Goal GetGoal(string goalID) {
		for(int i = 0; i < goals.Count; i++) {
			if(goals[i].textID.Equals(goalID)) {
				return goals[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Ignores both arguments and rebuilds every description with the same key scheme as AddGoal,
	/// using the current language.
	/// </summary>
	public void OnLanguageChanged(int changedFrom, int changedTo) {
		for(int i = 0; i < goals.Count; i++) {
			goals[i].description = Globals.textManager.GetText("GOAL " + goals[i].textID.Replace(goals[i].goalValue.ToString(), "#").ToUpper());
		}
	}

	/// <summary>
	/// Count a puzzle completed and check if any goals are reached.
	/// </summary>
	/// <param name="sudokuType"></param>
	/// <param name="diff"></param>
	/// <param name="minutes"></param>
	/// <param name="wonStar1"></param>
	/// <param name="wonStar2"></param>
	/// <param name="isDailyPuzzle">Indicates if the puzzle was a daily puzzle. Need an extra check since daily puzzles save as correct difficulty, even though they are set to hardest.</param>
	public void ReportPuzzleWon(PuzzleSetup.SudokuType sudokuType, PuzzleSetup.Difficulty diff, int minutes, bool wonStar1, bool wonStar2, bool isDailyPuzzle = false) {
		// A win that earned neither star counts toward no goal and does not trigger reward
		// processing.
		if(!wonStar1 && !wonStar2) {
			return;
		}
		string goalReqNumberText;
		// Each goal's kind is found by rebuilding its textID with its own goalValue. For example,
		// the goal with value 10 matches "WIN 10 KILLER" but not "WIN 3 KILLER". A goal that
		// matches none of these patterns, such as the star-count goals, is left untouched here.
		for(int i = 0; i < goals.Count; i++) {
			goalReqNumberText = goals[i].goalValue.ToString();
			// The one-off goals like this and "COMPLETE A DAILY PUZZLE" stop counting once
			// obtained. The counting goals below keep increasing after they are obtained.
			if(goals[i].textID.Equals("WIN A PUZZLE")) {
				if(!goals[i].obtained) {
					goals[i].progress += 1;
				}
			} else if(goals[i].textID.Equals("WIN " + goalReqNumberText + " 9X9")) {
				if(sudokuType == PuzzleSetup.SudokuType.Sudoku9x9) {
					goals[i].progress += 1;
				}
			} else if(goals[i].textID.Equals("WIN " + goalReqNumberText + " 6X6")) {
				if(sudokuType == PuzzleSetup.SudokuType.Sudoku6x6) {
					goals[i].progress += 1;
				}
			} else if(goals[i].textID.Equals("WIN " + goalReqNumberText + " WORDOKU")) {
				if(sudokuType == PuzzleSetup.SudokuType.Wordoku) {
					goals[i].progress += 1;
				}
			} else if(goals[i].textID.Equals("WIN " + goalReqNumberText + " KILLER")) {
				if(sudokuType == PuzzleSetup.SudokuType.Killer) {
					goals[i].progress += 1;
				}
			} else if(goals[i].textID.Equals("WIN " + goalReqNumberText + " 9X9 HARDEST")) {
				if(sudokuType == PuzzleSetup.SudokuType.Sudoku9x9 &&
				   diff == PuzzleSetup.Difficulty.Hardest) {
					goals[i].progress += 1;
				}
			} else if(goals[i].textID.Equals("WIN " + goalReqNumberText + " 6X6 HARDEST")) {
				if(sudokuType == PuzzleSetup.SudokuType.Sudoku6x6 &&
				   diff == PuzzleSetup.Difficulty.Hardest) {
					goals[i].progress += 1;
				}
			} else if(goals[i].textID.Equals("WIN " + goalReqNumberText + " WORDOKU HARDEST")) {
				if(sudokuType == PuzzleSetup.SudokuType.Wordoku &&
				   diff == PuzzleSetup.Difficulty.Hardest) {
					goals[i].progress += 1;
				}
			} else if(goals[i].textID.Equals("WIN " + goalReqNumberText + " KILLER HARDEST")) {
				if(sudokuType == PuzzleSetup.SudokuType.Killer &&
				   diff == PuzzleSetup.Difficulty.Hardest) {
					goals[i].progress += 1;
				}
			} else if(goals[i].textID.Equals("WIN " + goalReqNumberText + " PUZZLES HARDEST")) {
				// Counts any puzzle type, as long as the difficulty is Hardest.
				if(diff == PuzzleSetup.Difficulty.Hardest) {
					goals[i].progress += 1;
				}
			} else if(goals[i].textID.Equals("GET 2 STARS " + goalReqNumberText + " LEVELS")) {
				if(wonStar2) {
					goals[i].progress += 1;
				}
			} else if(goals[i].textID.Equals("COMPLETE 9X9 UNDER " + goalReqNumberText + " MIN")) {
				// The time goals need strictly fewer minutes than goalValue. For the 4-minute 9x9
				// goal, 3 minutes qualifies and 4 does not. They also need the second star to be
				// enabled, and a qualifying win adds the full goalValue at once.
				if(!goals[i].obtained && sudokuType == PuzzleSetup.SudokuType.Sudoku9x9 &&
				   minutes < goals[i].goalValue && !Globals.gameBehavior.secondStarDisabled) {
					goals[i].progress += goals[i].goalValue; // Complete it in one go.
				}
			} else if(goals[i].textID.Equals("COMPLETE HARDEST 9X9 UNDER " + goalReqNumberText + " MIN")) {
				if(!goals[i].obtained && sudokuType == PuzzleSetup.SudokuType.Sudoku9x9 &&
				   minutes < goals[i].goalValue && diff == PuzzleSetup.Difficulty.Hardest && !Globals.gameBehavior.secondStarDisabled) {
					goals[i].progress += goals[i].goalValue; // Complete it in one go.
				}
			} else if(goals[i].textID.Equals("COMPLETE WORDOKU UNDER " + goalReqNumberText + " MIN")) {
				if(!goals[i].obtained && sudokuType == PuzzleSetup.SudokuType.Wordoku &&
				   minutes < goals[i].goalValue && !Globals.gameBehavior.secondStarDisabled) {
					goals[i].progress += goals[i].goalValue; // Complete it in one go.
				}
			} else if(goals[i].textID.Equals("COMPLETE HARDEST WORDOKU UNDER " + goalReqNumberText + " MIN")) {
				if(!goals[i].obtained && sudokuType == PuzzleSetup.SudokuType.Wordoku &&
				   minutes < goals[i].goalValue && diff == PuzzleSetup.Difficulty.Hardest && !Globals.gameBehavior.secondStarDisabled) {
					goals[i].progress += goals[i].goalValue; // Complete it in one go.
				}
			} else if(goals[i].textID.Equals("COMPLETE KILLER UNDER " + goalReqNumberText + " MIN")) {
				if(!goals[i].obtained && sudokuType == PuzzleSetup.SudokuType.Killer &&
				   minutes < goals[i].goalValue && !Globals.gameBehavior.secondStarDisabled) {
					goals[i].progress += goals[i].goalValue; // Complete it in one go.
				}
			} else if(isDailyPuzzle && Globals.gameBehavior.completedNewDailyPuzzle) {
				if(goals[i].textID.Equals("COMPLETE A DAILY PUZZLE")) {
					if(!goals[i].obtained) {
						goals[i].progress += 1;
					}
				} else if(goals[i].textID.Equals("COMPLETE " + goalReqNumberText + " DAILY PUZZLES")) {
					goals[i].progress += 1;
				} else if(goals[i].textID.Equals("COMPLETE " + goalReqNumberText + " DAILY PUZZLES ROW")) {
					// Row goals are set to the current streak from the daily manager instead of
					// being incremented, so a broken streak lowers their progress.
					goals[i].progress = Globals.dailyManager.GetStreak(true);
				}
			}
		}

		ProcessCompletedGoals();
	}

	/// <summary>
	/// Skips goals that are already obtained. For each goal that CheckJustCompleted reports done,
	/// it adds the reward to the saved score, marks the goal obtained and queues a banner. The
	/// return value counts only the rewards paid in this pass; any further rewards that
	/// RegisterNewStars pays out from star goals are not included.
	/// </summary>
	public int ProcessCompletedGoals() {
		int newStars = 0;
		for(int i = 0; i < goals.Count; i++) {
			if(goals[i].obtained) {
				continue;
			}
			if(goals[i].CheckJustCompleted()) {
				Globals.savegame.score += goals[i].starReward;
				newStars += goals[i].starReward;
				goals[i].SetObtained();
				RegisterNewBanner(goals[i]);
			}
		}
		if(newStars > 0) {
			RegisterNewStars(newStars);
		}
		return newStars;
	}

	/// <summary>
	/// Star rewards can complete further star-count goals, so this loops in rounds. For example, if
	/// 5 new stars are awarded, round one adds 5 to every star goal's progress. If that completes
	/// "GET 25 STARS", its reward of 2 becomes the amount added to every star goal in round two.
	/// The loop ends after a round in which no star goal completes.
	/// </summary>
	public void RegisterNewStars(int newStars) {
		int newStarDelta = newStars;
		while(newStarDelta > 0) {
			int newStarTemp = newStarDelta;
			newStarDelta = 0;
			for(int i = 0; i < starGoals.Count; i++) {
				starGoals[i].progress += newStarTemp;
				if(starGoals[i].CheckJustCompleted()) {
					newStarDelta += starGoals[i].starReward;
					Globals.savegame.score += starGoals[i].starReward;
					starGoals[i].SetObtained();
					RegisterNewBanner(starGoals[i]);
				}
			}
			newStarTemp = 0;
		}
	}

	private void RegisterNewBanner(Goal theGoal) {
		BannerToShow newBanner = new BannerToShow();
		// Goal descriptions carry "#" where the number goes, so the value is put back here. For
		// example, the description for "WIN # 9X9" becomes "WIN 3 9X9".
		newBanner.text = theGoal.description.Replace("#", theGoal.goalValue.ToString());
		newBanner.reward = theGoal.starReward.ToString();
		bannersToShow.Add(newBanner);

		// Starts a chain only when none is running. Otherwise the banner just waits in the queue
		// until the running chain reaches it.
		if(!isShowingBanners) {
			isShowingBanners = true;
			bannersToShow[0].readyToShow = true;
			transBannersToShow.gameObject.SetActive(true);
			StartCoroutine(ProcessBanners());
		}

		// Every obtained goal is logged to analytics under its gameservicesID.
		Globals.adminBehavior.AnalyticsLogEvent("Got Achievement", theGoal.gameservicesID);
	}

	/// <summary>
	/// Work off list of banners to show Goal achievement banner (clipping at top of screen).
	/// </summary>
	/// <returns>The banners.</returns>
	private IEnumerator ProcessBanners() {
		// Shows the head of the queue and removes it from the list before animating, so banners
		// queued meanwhile are appended behind it.
		if(bannersToShow.Count > 0) {
			// Starts 140 units above the resting position, where the banner is hidden by the
			// clipping at the top of the screen.
			transBannersToShow.SetY(transMoveBannerToPosition.localPosition.y + 140f);
			textBannerDescription.text = bannersToShow[0].text;
			// A tk2d text mesh does not redraw its new text until Commit is called.
			textBannerDescription.Commit();
			bannersToShow.RemoveAt(0);
			
			transBannersToShow.DOLocalMove(new Vector3(transBannersToShow.localPosition.x, transMoveBannerToPosition.localPosition.y, transMoveBannerToPosition.localPosition.z), 0.5f).SetEase(Ease.OutSine).SetAutoKill();
			// Includes the 0.5 second slide-in, so the banner rests for about 5 seconds.
			yield return new WaitForSeconds(5.5f);
			transBannersToShow.DOLocalMove(new Vector3(transBannersToShow.localPosition.x, transMoveBannerToPosition.localPosition.y + 140f, transMoveBannerToPosition.localPosition.z), 0.5f).SetEase(Ease.InSine).SetAutoKill().OnComplete(() => {
				if(bannersToShow.Count > 0) {
					bannersToShow[0].readyToShow = true;
				}
			});
			
			// Covers the 0.5 second slide-out plus a short gap before the next banner enters.
			yield return new WaitForSeconds(0.7f);
			if(bannersToShow.Count > 0) {
				// Each banner runs in a fresh coroutine; only the last one clears the flag and
				// hides the banner object.
				StartCoroutine(ProcessBanners());
				yield return null;
			} else {
				isShowingBanners = false;
				transBannersToShow.gameObject.SetActive(false);
			}
		}
		
	}

	/// <summary>
	/// Adds a goal for the player to strive for.
	/// </summary>
	/// <param name="ID">Unique in-game ID (independent of the ones in gameservice).</param>
	/// <param name="textID">Key to use with textManager for localization.</param>
	/// <param name="gameservicesID">Game Services (e.g. GameCenter / Google Play) ID.</param>
	/// <param name="starReward">Number of extra stars awarded for this goal.</param>
	/// <param name="theGoalValue">Value the player needs to reach for this goal to be completed. (e.g. 10 for complete 10 levels)</param>
	/// <param name="showProgress">If true progress is displayed.</param>
	/// <param name="hiddenGoalApearValue">Indicate after what items progress can goal be shown. Eg when value is 7 and showProgress is false, goal will only be shown after 7 stars are collected.</param>
	private Goal AddGoal(int ID, string textID, string gameservicesID, int starReward, int theGoalValue = 0, bool showProgress = false, int hiddenGoalApearValue = 0) {
		// Builds the localization key from textID with goalValue's digits replaced by "#". For
		// example, "WIN 10 KILLER" with value 10 becomes the key "GOAL WIN # KILLER", while "WIN A
		// PUZZLE" contains no "1" and stays as it is.
		Goal newGoal = new Goal();
		newGoal._internalID = ID;
		newGoal.textID = textID;
		newGoal.gameservicesID = gameservicesID;
		newGoal.description = Globals.textManager.GetText("GOAL " + textID.Replace(theGoalValue.ToString(), "#").ToUpper());
		newGoal.goalValue = theGoalValue;
		newGoal.starReward = starReward;
		newGoal.showProgress = showProgress;
		newGoal.hiddenGoalAppearValue = hiddenGoalApearValue;
		newGoal.obtained = false;
		newGoal.progress = 0;

		goals.Add(newGoal);

		// A goal is treated as a star-count goal only if its textID exactly matches this pattern.
		if(newGoal.textID.Equals("GET " + theGoalValue.ToString() + " STARS")) {
			starGoals.Add(newGoal);
		}
		return newGoal;
	}

	/// <summary>
	/// Each goal saves its own state under the given prefix. The same prefix must be used when
	/// loading.
	/// </summary>
	public void Save(string prefix) {
		for(int i = 0; i < goals.Count; i++) {
			goals[i].Save(prefix);
		}
	}

	public void Load(string prefix, NorvitiaSave.SaveType saveType) {
		for(int i = 0; i < goals.Count; i++) {
			goals[i].Load(prefix, saveType);
		}
		// After loading, star-goal progress is replaced by the current score so the two agree.
		// When the score is 0, the loaded progress is kept.
		UpdateStarGoals();
	}

	/// <summary>
	/// Sets the progress of the star goals to the current score.
	/// </summary>
	public void UpdateStarGoals() {
		for(int i = 0; i < starGoals.Count; i++) {
			// With a score of zero, this overwrites nothing.
			if(Globals.savegame.score > 0) {
				starGoals[i].progress = Globals.savegame.score;
			}
		}
	}
}
