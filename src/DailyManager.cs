using System;

/// <summary>
/// Daily challenge state: the date of the last daily win (yyyymmdd, as Globals.GetTodaysDateAsInt)
/// and the run of consecutive days with a win that ends on it. Both are kept under the keys
/// Savegame already defines for them (prefix + ".lastPlayedDate", prefix + ".dailyStreak");
/// NorvitiaSaveManager saves this after Savegame, so these values are the ones stored.
/// </summary>
public class DailyManager
{
    private int lastWinDate = -1;
    private int streak = 0;

    public void Save(string prefix)
    {
        NorvitiaSave.SetInt(prefix + ".lastPlayedDate", lastWinDate);
        NorvitiaSave.SetInt(prefix + ".dailyStreak", streak);
    }

    /// <summary>
    /// The copy with the later win date supplies the date and its streak together, so an older
    /// copy's streak is never joined to a newer date.
    /// </summary>
    public void Load(string prefix, NorvitiaSave.SaveType saveType)
    {
        int localDate = NorvitiaSave.GetInt(prefix + ".lastPlayedDate", -1);
        lastWinDate = NorvitiaSave.GetInt(prefix + ".lastPlayedDate", -1, saveType, NorvitiaSave.OverwriteWith.Highest);
        streak = NorvitiaSave.GetInt(prefix + ".dailyStreak", 0, lastWinDate > localDate ? saveType : NorvitiaSave.SaveType.Local);
    }

    /// <summary>
    /// A new daily puzzle starts: a streak whose last win is before yesterday has ended.
    /// </summary>
    public void StartNewPuzzle()
    {
        streak = GetStreak(true);
    }

    /// <summary>
    /// Returns 0 when today's daily was already won, otherwise records today's win and returns the
    /// streak including it.
    /// </summary>
    public int ReportCompletion()
    {
        if (HaveCompletedTodaysPuzzle())
        {
            return 0;
        }
        streak = GetStreak(true) + 1;
        lastWinDate = Globals.GetTodaysDateAsInt();
        return streak;
    }

    public bool HaveCompletedTodaysPuzzle()
    {
        return lastWinDate == Globals.GetTodaysDateAsInt();
    }

    /// <summary>
    /// True until today's daily is won; the win screen asks this before ReportCompletion records
    /// the win, so it tells whether the win being shown is the first of the day.
    /// </summary>
    public bool IsThisANewDay()
    {
        return !HaveCompletedTodaysPuzzle();
    }

    // Consecutive days with a daily win; checkBroken gives 0 once the last win is before yesterday.
    public int GetStreak(bool checkBroken)
    {
        DateTime yesterday = DateTime.Now.AddDays(-1);
        if (checkBroken && lastWinDate < yesterday.Year * 10000 + yesterday.Month * 100 + yesterday.Day)
        {
            return 0;
        }
        return streak;
    }
}
