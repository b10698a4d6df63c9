/*
 * Credits screen that also hides a code entry. Five taps on ButtonCode show a prompt, and its OK
 * callback opens the on-screen keyboard. Update then polls the keyboard until it is done and
 * passes the lower-cased, space-stripped text to SjekkTeksten. SjekkTeksten matches keywords that
 * trigger network checks, goal progress, ad tests, save upload, download or merge coroutines, or a
 * rating prompt. Anything else falls to SjekkTallet, which checks a letter code by checksum and
 * week window and raises the saved score. The download, load and merge coroutines write fetched
 * text into PlayerPrefs and quit the app.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Norvitia;

public class MenuCredits : MenuBaseBehavior
{
	/// <summary>
	/// Taps on ButtonCode since the screen was last shown; reset in OnTransitionToStart and again
	/// when it reaches five.
	/// </summary>
	private int codeCounter;
    public tk2dTextMesh textTitle;
    /// <summary>
    /// Keyboard opened by skrivInnTall; while non-null Update polls it every frame, and it is
    /// cleared once its input has been handled.
    /// </summary>
    private TouchScreenKeyboard keyboard;
    /// <summary>
    /// Last text seen while the keyboard was still open, so Update can try the text as it stood
    /// before completion as well as the final text.
    /// </summary>
    private string previousKey = string.Empty;

	/// <summary>
	/// Ignored while a message box is open, so the screen is not left with a dialog still showing.
	/// </summary>
	public override void OnBackButtonPressed()
	{
        if (Globals.messageBoxBehavior.isActive)
            return;

        Globals.menuAdminBehavior.StartTransition (MenuAdminBehavior.MenuType.Credits, MenuAdminBehavior.MenuType.HelpSelectMode, 0f, false);
	}

	public override void OnMenuButtonPressed()
	{
        if (Globals.messageBoxBehavior.isActive)
            return;
	}

	public void ButtonCode()
	{
		codeCounter++;
		// Example: taps one to four only count up; the fifth resets the counter to 0 and shows the
		// prompt, whose OK runs skrivInnTall.
		if(codeCounter >= 5)
		{
            codeCounter = 0;
            Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, "Press OK to enter code.", Globals.textManager.GetText("OK", string.Empty), string.Empty, skrivInnTall, null, false);
		}
	}
	
	private void ButtonBack()
	{
		OnBackButtonPressed();
	}
	
	public override void OnTransitionFromStart(MenuAdminBehavior.MenuType from, MenuAdminBehavior.MenuType to)
	{
        Globals.menuAdminBehavior.FadeOutDarkBackground();
	}
	
	public override void OnTransitionToStart(MenuAdminBehavior.MenuType from, MenuAdminBehavior.MenuType to)
	{
        // Darkens the background to 60% black and resets the tap count each time this screen is
        // entered.
        Globals.menuAdminBehavior.FadeInDarkBackground(new Color(0f, 0f, 0f, 0.6f), false);
		codeCounter = 0;
        textTitle.text = "Sudoku Epic (v2.3.6";
        // The "2x" platform string adds an " HD" suffix; Commit is needed for the tk2d text mesh
        // to show the new string.
        if (tk2dSystem.CurrentPlatform.Equals("2x"))
            textTitle.text += " HD)";
        else
            textTitle.text += ")";
        textTitle.Commit();
	}

    /// <summary>
    /// Handler for a message box with a text field: on confirm it tries the normalized input and
    /// shows "Invalid code." when nothing matches; any other result just hides the box.
    /// </summary>
    private void skrivInnTallDesktop(MessageBoxBehaviour.MSGBOX_RESULT result)
    {
        if(result == MessageBoxBehaviour.MSGBOX_RESULT.CONFIRM)
        {
            string tekst = Globals.messageBoxBehavior.TextInput.Text.ToLower().Replace(" ", String.Empty).Trim();
            if (SjekkTeksten(tekst))
                return;

            Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, "Invalid code.", Globals.textManager.GetText("OK", string.Empty), string.Empty, null, null, false);
        }
        else
        {
            Globals.messageBoxBehavior.Hide(true);
        }
    }

    /// <summary>
    /// The message box result is ignored; the keyboard opens with empty text and is picked up by
    /// Update from the next frame.
    /// </summary>
    private void skrivInnTall(MessageBoxBehaviour.MSGBOX_RESULT result)
    {
        keyboard = TouchScreenKeyboard.Open(string.Empty, TouchScreenKeyboardType.Default, false, false, false, false, string.Empty);
    }

	void Update()
	{
		if(keyboard != null)
		{
			// Tracks the text only while typing, so after completion previousKey holds the last
			// text seen before done was set.
			if(previousKey != keyboard.text && !keyboard.done)
			{
				previousKey = keyboard.text;
			}
			if(keyboard.done)
			{
				string tekst = keyboard.text.ToLower().Replace(" ", string.Empty).Trim();
				string forrigeTekst = previousKey.ToLower().Replace(" ", string.Empty).Trim();
                // SjekkTeksten runs the matched action as it checks, so the final text is tried
                // only when the earlier text failed; otherwise a code present in both would run
                // twice.
                if (SjekkTeksten(forrigeTekst))
                {
                    keyboard = null;
                    return;
                }

                if (!SjekkTeksten(tekst))
                    Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, "Invalid code.", Globals.textManager.GetText("OK", string.Empty), string.Empty, null, null, false);
                // Clearing ends polling; entering another code needs five more taps.
                keyboard = null;
            }
		}
	}

    /// <summary>
    /// Tries exact keywords first, then substring-and-length rules, then the numeric code; the
    /// first match runs its action and returns true even if that action later fails, and false
    /// comes only from SjekkTallet. Example: "save123" contains "save" and has length 7, so it
    /// uploads under "123".
    /// </summary>
    private bool SjekkTeksten(string text)
    {
        if (text.Equals("online"))
        {
			NorvitiaNetwork.Instance.CheckCode();
            return true;
        }

        if (text.Equals("dailyrow"))
        {
            if (Globals.goalBehavior != null)
            {
                // Both daily-row goals get progress 10, then ProcessCompletedGoals runs so
                // completion is applied at once.
                Goal goal = Globals.goalBehavior.GetGoal("COMPLETE 3 DAILY PUZZLES ROW");
                if (goal != null)
                    goal.progress = 10;

                goal = Globals.goalBehavior.GetGoal("COMPLETE 7 DAILY PUZZLES ROW");
                if (goal != null)
                    goal.progress = 10;

                Globals.goalBehavior.ProcessCompletedGoals();
            }
            return true;
        }

        if (text.Equals("adtest"))
        {
            IronSource.Agent.validateIntegration();
            return true;
        }

        if (text.Equals("adironsource"))
        {
            if (NorvitiaAdSystem.Instance != null)
                NorvitiaAdSystem.Instance.ShowInterstitialIronsource(true);
            return true;
        }

        if (text.Equals("adadmob"))
        {
            if (NorvitiaAdSystem.Instance != null)
                NorvitiaAdSystem.Instance.ShowInterstitialAdmob(true);
            return true;
        }

        if (text.Equals("adbanner"))
        {
            if (NorvitiaAdSystem.Instance != null)
                NorvitiaAdSystem.Instance.ShowBannerAd(true, true);
            return true;
        }

        if (text.Equals("sendsave"))
        {
            // Saves first so the sent string holds the current state; the "OK!" box appears
            // without waiting for the request.
            Globals.saveManager.Save(false);
            string tekst = "Save:\n\n'" + Globals.saveManager.GetSaveAsString() + "'\n\nDevice: " + SystemInfo.deviceModel + ", " + SystemInfo.operatingSystem + "\nVersion: 2.3.6" + " - " + Globals.VERSIONCODE + "\n\nEnd.";
            StartCoroutine(ThreadSendSave(tekst));
            Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, "OK!", Globals.textManager.GetText("OK", string.Empty), string.Empty, null, null, false);
            return true;
        }

        if (text.Equals("loadsave"))
        {
            // Both calls use the string form, which StopCoroutine needs in order to find the
            // earlier run, so at most one load runs at a time.
            StopCoroutine("ThreadLoadSave");
            StartCoroutine("ThreadLoadSave");
            return true;
        }

        if (text.Contains("save") && text.Length == 7)
        {
            // The save is written even when the Internet check below fails.
            Globals.saveManager.Save(false);
            if (!Globals.norvitiaPlatform.IsInternetAvailable())
            {
                Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, "No Internet access. Make sure you have Internet access first before doing the save/load codes.", Globals.textManager.GetText("OK", string.Empty), string.Empty, null, null, false);
                return true;
            }
            StartCoroutine(ThreadUploadSave(text));
			return true;
        }

        if (text.Contains("load") && text.Length == 7)
        {
            if (!Globals.norvitiaPlatform.IsInternetAvailable())
            {
                Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, "No Internet access. Make sure you have Internet access first before doing the save/load codes.", Globals.textManager.GetText("OK", string.Empty), string.Empty, null, null, false);
                return true;
            }
            StartCoroutine(ThreadDownloadSave(text));
			return true;
        }

        // Length 8 fits "merge" plus three characters; unlike save and load there is no Internet
        // check, so failures end in the "Error!" box.
        if (text.Contains("merge") && text.Length == 8)
        {
            StartCoroutine(ThreadMergeSave(text));
			return true;
        }

        // Any text containing "rate" opens the rating dialog, since only Contains is tested.
        if(text.Contains("rate"))
        {
            Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.RATE, String.Empty, String.Empty, String.Empty, null, null, false);
            return true;
        }
        
		if(SjekkTallet(text))
		{   
			Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, "Updated!", Globals.textManager.GetText("OK", string.Empty), string.Empty, null, null, false);
			return true;
		}
		return false;
    }

	/// <summary>
	/// Strips "load" and "save" from the code, so "load123" posts "123". A reply counts only if it
	/// is non-empty, has no error, is not "error" and has at least 100 characters; it is then
	/// stored under "save", Globals.savegame is cleared and the app quits.
	/// </summary>
	private IEnumerator ThreadDownloadSave(String code)
	{
		WWWForm form = new WWWForm();
		form.AddField("Key", "YOUR_SAVE_API_KEY");
		form.AddField("Code", code.ToLower().Replace("load", string.Empty).Replace("save", string.Empty));
		form.AddField("Game", "Sudoku Epic");
		WWW www = new WWW(Globals.GetHttpsUrl("https://www.norvitia.example/downloadsave.php"), form);
		yield return www;
		if(www != null && !String.IsNullOrEmpty(www.text) && String.IsNullOrEmpty(www.error))
		{
			if(www.text.ToLower() != "error" && www.text.Length >= 100)
			{
				PlayerPrefs.SetString("save", www.text.Trim());
				PlayerPrefs.Save();
				Globals.savegame = null;
				Application.Quit();
			}
			else
			{
				Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, "Error!", Globals.textManager.GetText("OK", string.Empty), string.Empty, null, null, false);
			}
		}
		else
		{
			Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, "Error!", Globals.textManager.GetText("OK", string.Empty), string.Empty, null, null, false);
		}
	}

	/// <summary>
	/// Posts the current save string with device and build info; any reply other than "success"
	/// (case-insensitive) is shown back in quotes.
	/// </summary>
	private IEnumerator ThreadUploadSave(String code)
	{
		WWWForm form = new WWWForm();
		form.AddField("Save", Globals.saveManager.GetSaveAsString());
		form.AddField("Key", "YOUR_SAVE_API_KEY");
		form.AddField("Code", code.ToLower().Replace("load", string.Empty).Replace("save", string.Empty));
		form.AddField("Game", "Sudoku Epic");
		form.AddField("Info", "Device: " + SystemInfo.deviceModel + ", " + SystemInfo.operatingSystem + ". Version: 2.3.6" + " - " + Globals.VERSIONCODE);
		WWW www = new WWW(Globals.GetHttpsUrl("https://www.norvitia.example/uploadsave.php"), form);
		yield return www;
		if(www != null)
		{
			Globals.Log(www.text);
			if(www.text.ToLower() == "success")
				Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, "Success!", Globals.textManager.GetText("OK", string.Empty), string.Empty, null, null, false);
			else
				Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, "'" + www.text + "'", Globals.textManager.GetText("OK", string.Empty), string.Empty, null, null, false);
		}
	}

    /// <summary>
    /// The reply is not read; the coroutine only waits for the request to finish.
    /// </summary>
    private IEnumerator ThreadSendSave(String save)
    {
        WWWForm form = new WWWForm();
        form.AddField("Save", save);
        form.AddField("Key", "YOUR_LOG_API_KEY");
        WWW www = new WWW(Globals.GetHttpsUrl("https://www.norvitia.example/logmail.php"), form);
        yield return www;
    }

    /// <summary>
    /// Plain GET of a fixed file; any non-empty reply without error replaces "save" and quits, with
    /// no length or "error" check.
    /// </summary>
    private IEnumerator ThreadLoadSave()
    {
        WWW www = new WWW(Globals.GetHttpsUrl("https://www.norvitia.example/save.txt"));
        yield return www;
        if (www != null && !String.IsNullOrEmpty(www.text) && String.IsNullOrEmpty(www.error))
        {
            PlayerPrefs.SetString("save", www.text);
            PlayerPrefs.Save();
            Globals.savegame = null;
            Application.Quit();
        }
    }

	/// <summary>
	/// Also strips "merge", so "merge123" posts "123". A valid reply goes under "c.save" and is
	/// loaded as the Cloud save type, then Save(true) runs before prefs are flushed and the app
	/// quits.
	/// </summary>
	private IEnumerator ThreadMergeSave(String code)
	{
		WWWForm form = new WWWForm();
		form.AddField("Key", "YOUR_SAVE_API_KEY");
		form.AddField("Code", code.ToLower().Replace("load", string.Empty).Replace("save", string.Empty).Replace("merge", string.Empty));
		form.AddField("Game", "Sudoku Epic");
		WWW www = new WWW(Globals.GetHttpsUrl("https://www.norvitia.example/downloadsave.php"), form);
		yield return www;
		if(www != null && !String.IsNullOrEmpty(www.text) && String.IsNullOrEmpty(www.error))
		{
			if(www.text.ToLower() != "error" && www.text.Length >= 100)
			{
                string cloudKey = "c.save";
				PlayerPrefs.SetString(cloudKey, www.text.Trim());
				Globals.saveManager.Load(NorvitiaSave.SaveType.Cloud);
                Globals.saveManager.Save(true);
			    PlayerPrefs.Save();
				Application.Quit();
			}
			else
			{
				Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, "Error!", Globals.textManager.GetText("OK", string.Empty), string.Empty, null, null, false);
			}
		}
		else
		{
			Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, "Error!", Globals.textManager.GetText("OK", string.Empty), string.Empty, null, null, false);
		}
	}
	
    /// <summary>
    /// Letters count from 'a' = 0. Example "abcd": the checksum is 0+1+2 = 3, which matches 'd'.
    /// Week end is 0*2+2 = 2, so the code is rejected after week 2. "bc" gives 1*26+2 = 28, so the
    /// score becomes 2800 if higher.
    /// </summary>
    private bool SjekkTallet(String tallet)
	{
        try
        {
            if (string.IsNullOrEmpty(tallet))
                return false;

            // Check checksum
            int checksum = 0;
            for (int i = 0; i < tallet.Length - 1; i++)
            {
                checksum = checksum + (tallet[i] - 97);
            }
            checksum = checksum % 26;
            if (checksum != tallet[tallet.Length - 1] - 97)
            {
                return false;
            }

            int weekStartA = (tallet[0] - 97) * 2;
            int weekEndB = weekStartA + 2;
            int week = GetIso8601WeekOfYear(DateTime.Now);
            // End weeks past 52 wrap, so first letter 'z' gives 50+2 = 52 and anything larger
            // starts again from 1.
            if (weekEndB > 52)
                weekEndB = weekEndB - 52;

            // ISO week 53 is treated as week 1.
            if (week > 52)
                week = week - 52;

            if (week > weekEndB)
            {
                return false;
            }

            string CC = tallet[1].ToString() + tallet[2].ToString();

            int score = fromBase26(CC) * 100;
            // Caps the score at 100000; a two-letter value reaches at most 675*100 anyway.
            score = Mathf.Clamp(score, 0, 100000);

            if (score > Globals.savegame.score)
                Globals.savegame.score = score;

            // A valid code also clears the rating-prompt state and unlocks the purchase.
            Globals.savegame.rateShow = false;
            Globals.savegame.rateAskCount = 0;
            Globals.adminBehavior.UnlockPurchase();
        }
        catch (Exception e)
        {
            return false;
        }
		return true;
	}

	/// <summary>
	/// Shifts each character by way, but out-of-range results snap to the other end instead of
	/// wrapping: "abz" with 1 gives "bca", while 'y' shifted by 3 also gives 'a'.
	/// </summary>
	public string RotateString(string text, int way)
	{
		string output = string.Empty;
		for(int i = 0; i < text.Length; i++)
		{
			char cChar = (char)text[i];
			cChar = (char)((int)cChar + way);
			if(cChar > 122)
			{
				cChar = 'a';
			}
			if(cChar < 97)
			{
				cChar = 'z';
			}
			output = output + cChar;
		}
		return output;
	}

	/// <summary>
	/// Writes the absolute value in base 26 with 'a' as zero, most significant first: 28 gives
	/// "bc", and 0 gives no digits.
	/// </summary>
	public string toBase26(int number){
		
		number = Mathf.Abs(number);
		string output = string.Empty;
		
		while (number > 0) {
			int value = number % 26;
			
			output = (char)(value + 97) + output;
			
			number = (number - value) / 26;
		}
		
		return output;
	}
	
	/// <summary>
	/// Inverse of toBase26: "bc" gives 1*26+2 = 28; null or empty gives 0. Characters outside a to
	/// z are not checked and yield digits outside 0 to 25.
	/// </summary>
	public int fromBase26(string number)
	{
		int output = 0;		
		if (number != null && number.Length > 0)
		{
			output = ((int)number[0]-97);
			for (int i = 1; i < number.Length; i++)
			{
				output *= 26;
				output += ((int)number[i]-97);
			}
		}		
		return output;
	}
	
	/// <summary>
	/// Moving Monday to Wednesday forward three days lands on the same week's Thursday, so the
	/// FirstFourDayWeek rule returns the ISO 8601 week number, 1 to 53.
	/// </summary>
	public int GetIso8601WeekOfYear(DateTime time)
	{
		DayOfWeek day = CultureInfo.InvariantCulture.Calendar.GetDayOfWeek(time);
		if(day >= DayOfWeek.Monday && day <= DayOfWeek.Wednesday)
		{
			time = time.AddDays(3);
		}
		
		return CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(time, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Thursday);
	}
}
