using UnityEngine;

public class KxGameSocial
{
    private static KxGameSocial s_Instance = null;
    public const string	LEADERBOARDS_ID		= "grp.se.stars";
    private bool signedIn;
    private int lastSubmittedScore;

    public static KxGameSocial Instance {
        get {
            if (s_Instance == null)
			{
				s_Instance = new KxGameSocial();
			}
			return s_Instance;
        }
    }

    public bool HasGameCenter()
    {
        // This always returns false, so Setup returns at once and sign-in never starts.
        return false;
    }

    public void Setup()
    {
        if (HasGameCenter() == false) 
            return;
        if (!Globals.savegame.useGameSocial)
            return;
        if (signedIn)
            return;
        if (HasBelowMountainLion())
            return;
        //Authenticate and register a ProcessAuthentication callback
        //This call needs to be made before we can proceed to other calls in the Social API
        Social.localUser.Authenticate(ProcessAuthentication);
    }
    
    //This function gets called when Authenticate completes
    //Note that if the operation is successful, Social.localUser will contain data from the server. 
    void ProcessAuthentication (bool success) {
        if (success) {
            signedIn = true;
            Debug.Log ("KxGameSocial: Authenticated");
        }
        else
            Debug.Log ("KxGameSocial: Failed to authenticate");
    }

    public void ReportAchievement(Goal theGoal)
    {
    }

    public void ReportScore()
    {
        int currentScore = Globals.savegame.score;
        // Unchanged scores are not resubmitted. lastSubmittedScore starts at 0, so a score of 0 is
        // never reported.
        if (currentScore == lastSubmittedScore)
            return;

        lastSubmittedScore = currentScore;

        Globals.goalBehavior.ReportGoalsToGameservice();
    }

    public void ShowLeaderboardUI()
    {
        if (!signedIn)
        {
            // When not signed in, this opts the player in and runs Setup. It shows nothing in
            // either case.
            Globals.savegame.useGameSocial = true;
            Setup();
            return;
        }
    }

    private bool HasBelowMountainLion()
    {
        // Get the OS string
        var os = SystemInfo.operatingSystem;
        
        // Matches OS X 10.4 to 10.7 by substring of SystemInfo.operatingSystem.
        return os.Contains("Mac OS X 10.4")
            || os.Contains("Mac OS X 10.5")
            || os.Contains("Mac OS X 10.6")
            || os.Contains("Mac OS X 10.7");
    }
}
