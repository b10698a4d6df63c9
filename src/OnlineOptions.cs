/// <summary>
/// Holds remotely delivered settings as static fields with built-in defaults. ProcessText parses a
/// semicolon-separated list of key=value pairs into the fields, then Save writes every field to
/// local storage under an "s.oo." key. _Load reads them back and keeps a field's current value when
/// nothing is stored.
/// </summary>
public class OnlineOptions
{
	/// <summary>
	/// These defaults apply until _Load or ProcessText replaces them.
	/// </summary>
	public static int showad1 = 1;
	public static int showad2 = 1;
	public static int showad3 = 1;
	public static int showad4 = 1;
	public static int showad4_Min = 10;
	public static int showrating = 0;
	public static int forceUpdateVersion = 0;
	public static int interstitialsetup = 0;
	public static string interstitialsetup2 = "ironsource,admob";
	public static string urlOnlineHelp = "http://www.puzzlemaker.example/sudokuepic/help.php";
	/// <summary>
	/// code and codeMessage start empty and are set only from the text or from storage.
	/// </summary>
	public static string code = string.Empty;
	public static string codeMessage = string.Empty;
	public static int updatecheck = 0;
	public static int showadnewgame = 1;
	public static int numsecsadnewgame = 360;
	public static int numgamesadnewgame = 4;
	public static string krxAccAddress = "https://accounts.puzzlemaker.example/api/Accounts";
	public static int krxAccEnabled = 1;

	public static void ProcessText (string text)
	{
		// Save runs even when the text is null or empty, so the current values are written back
		// unchanged.
		ParseText (text);
		Save ();
	}
	
	static void ParseText(string text)
	{
		if (string.IsNullOrEmpty (text)) {
			return;
		}
		// Line breaks are stripped before splitting, so pairs may span lines, but line breaks also
		// vanish from any value. Example: "showad1 = 0;" then a line break and "showrating=1" sets
		// showad1 to 0 and showrating to 1.
		string[] separated = text.Replace ("\n", string.Empty).Replace ("\r", string.Empty).Split(new char[] {';'});
		foreach (string row in separated) {
			string[] separatedRow = row.Split (new char[] {'='});
			// A row needs at least one '='; rows without one, such as the empty row after a
			// trailing ';', are skipped. Anything after a second '=' is dropped, so "code=a=b"
			// stores "a".
			if (separatedRow.GetUpperBound (0) >= 1) {
				// Key and value are trimmed, so spaces around '=' are allowed.
				RetrieveValue (separatedRow[0].Trim (), separatedRow[1].Trim ());
			}
		}
	}

	/// <summary>
	/// Any unparsable value, including an empty one, becomes 0 rather than keeping the old setting:
	/// "showad1=yes" sets showad1 to 0.
	/// </summary>
	static
	int TryParseInt (string s)
	{
		int i = 0;
		if (int.TryParse (s, out i)) {
			return i;
		} else {
			return 0;
		}
	}
	
	static
	void RetrieveValue (
	string key,
	string value)
	{
		// Keys match case-sensitively and unknown keys are ignored; a repeated key keeps its last
		// value. String settings store the trimmed text as is, with no parsing.
		switch (key) {
		case "showad1":
			showad1 = TryParseInt (value);
			break;
		case "showad2":
			showad2 = TryParseInt (value);
			break;
		case "showad3":
			showad3 = TryParseInt (value);
			break;
		case "showad4":
			showad4 = TryParseInt (value);
			break;
		case "showrating":
			showrating = TryParseInt (value);
			break;
		case "forceUpdateVersion":
			forceUpdateVersion = TryParseInt (value);
			break;
		case "showad4_Min":
			showad4_Min = TryParseInt (value);
			break;
		case "interstitialsetup":
			interstitialsetup = TryParseInt (value);
			break;
		case "interstitialsetup2":
			interstitialsetup2 = value;
			break;
		case "urlOnlineHelp":
			urlOnlineHelp = value;
			break;
		case "code":
			code = value;
			break;
		case "codeMessage":
			codeMessage = value;
			break;
		case "updatecheck":
			updatecheck = TryParseInt (value);
			break;
		case "showadnewgame":
			showadnewgame = TryParseInt (value);
			break;
		case "numsecsadnewgame":
			numsecsadnewgame = TryParseInt (value);
			break;
		case "numgamesadnewgame":
			numgamesadnewgame = TryParseInt (value);
			break;
		case "krxAccAddress":
			krxAccAddress = value;
			break;
		case "krxAccEnabled":
			krxAccEnabled = TryParseInt (value);
			break;
		}
	}
	
	static void Save()
	{
		// Writes all fields, not only those just parsed. Each key must match its counterpart in
		// _Load, or the stored value is no longer found.
		NorvitiaSave.SetInt ("s.oo.showad1", showad1);
		NorvitiaSave.SetInt ("s.oo.showad2", showad2);
		NorvitiaSave.SetInt ("s.oo.showad3", showad3);
		NorvitiaSave.SetInt ("s.oo.showad4", showad4);
		NorvitiaSave.SetInt ("s.oo.showad4_Min", showad4_Min);
		NorvitiaSave.SetInt ("s.oo.showrating", showrating);
		NorvitiaSave.SetInt ("s.oo.forceUpdateVersion", forceUpdateVersion);
		NorvitiaSave.SetInt ("s.oo.interstitialsetup", interstitialsetup);
		NorvitiaSave.SetString ("s.oo.interstitialsetup2", interstitialsetup2);
		NorvitiaSave.SetString ("s.oo.urlOnlineHelp", urlOnlineHelp);
		NorvitiaSave.SetString ("s.oo.code", code);
		NorvitiaSave.SetString ("s.oo.codeMessage", codeMessage);
		NorvitiaSave.SetInt ("s.oo.updatecheck", updatecheck);
		NorvitiaSave.SetInt ("s.oo.showadnewgame", showadnewgame);
		NorvitiaSave.SetInt ("s.oo.numsecsadnewgame", numsecsadnewgame);
		NorvitiaSave.SetInt ("s.oo.numgamesadnewgame", numgamesadnewgame);
		NorvitiaSave.SetString ("s.oo.krxAccAddress", krxAccAddress);
		NorvitiaSave.SetInt ("s.oo.krxAccEnabled", krxAccEnabled);
	}
	public static void _Load()
	{
		// A missing key leaves the field's current value, so defaults survive until something is
		// saved.
		showad1 = NorvitiaSave.GetInt ("s.oo.showad1", showad1, NorvitiaSave.SaveType.Local, NorvitiaSave.OverwriteWith.CurrentSavetype);
		showad2 = NorvitiaSave.GetInt ("s.oo.showad2", showad2, NorvitiaSave.SaveType.Local, NorvitiaSave.OverwriteWith.CurrentSavetype);
		showad3 = NorvitiaSave.GetInt ("s.oo.showad3", showad3, NorvitiaSave.SaveType.Local, NorvitiaSave.OverwriteWith.CurrentSavetype);
		showad4 = NorvitiaSave.GetInt ("s.oo.showad4", showad4, NorvitiaSave.SaveType.Local, NorvitiaSave.OverwriteWith.CurrentSavetype);
		showad4_Min = NorvitiaSave.GetInt ("s.oo.showad4_Min", showad4_Min, NorvitiaSave.SaveType.Local, NorvitiaSave.OverwriteWith.CurrentSavetype);
		showrating = NorvitiaSave.GetInt ("s.oo.showrating", showrating, NorvitiaSave.SaveType.Local, NorvitiaSave.OverwriteWith.CurrentSavetype);
		forceUpdateVersion = NorvitiaSave.GetInt ("s.oo.forceUpdateVersion", forceUpdateVersion, NorvitiaSave.SaveType.Local, NorvitiaSave.OverwriteWith.CurrentSavetype);
		interstitialsetup = NorvitiaSave.GetInt ("s.oo.interstitialsetup", interstitialsetup, NorvitiaSave.SaveType.Local, NorvitiaSave.OverwriteWith.CurrentSavetype);
		// String reads pass only the save type, without the overwrite argument that the integer
		// reads use.
		interstitialsetup2 = NorvitiaSave.GetString ("s.oo.interstitialsetup2", interstitialsetup2, NorvitiaSave.SaveType.Local);
		urlOnlineHelp = NorvitiaSave.GetString ("s.oo.urlOnlineHelp", urlOnlineHelp, NorvitiaSave.SaveType.Local);
		code = NorvitiaSave.GetString ("s.oo.code", code, NorvitiaSave.SaveType.Local);
		codeMessage = NorvitiaSave.GetString ("s.oo.codeMessage", codeMessage, NorvitiaSave.SaveType.Local);
		updatecheck = NorvitiaSave.GetInt ("s.oo.updatecheck", updatecheck, NorvitiaSave.SaveType.Local, NorvitiaSave.OverwriteWith.CurrentSavetype);
		showadnewgame = NorvitiaSave.GetInt ("s.oo.showadnewgame", showadnewgame, NorvitiaSave.SaveType.Local, NorvitiaSave.OverwriteWith.CurrentSavetype);
		numsecsadnewgame = NorvitiaSave.GetInt ("s.oo.numsecsadnewgame", numsecsadnewgame, NorvitiaSave.SaveType.Local, NorvitiaSave.OverwriteWith.CurrentSavetype);
		numgamesadnewgame = NorvitiaSave.GetInt ("s.oo.numgamesadnewgame", numgamesadnewgame, NorvitiaSave.SaveType.Local, NorvitiaSave.OverwriteWith.CurrentSavetype);
		krxAccAddress = NorvitiaSave.GetString ("s.oo.krxAccAddress", krxAccAddress, NorvitiaSave.SaveType.Local);
		krxAccEnabled = NorvitiaSave.GetInt ("s.oo.krxAccEnabled", krxAccEnabled, NorvitiaSave.SaveType.Local, NorvitiaSave.OverwriteWith.CurrentSavetype);
	}
}
