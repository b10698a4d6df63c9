/// <summary>
/// One achievement: its definition (set by GoalBehavior.AddGoal), progress towards goalValue and
/// whether its star reward has been paid. Saved under prefix + _internalID + "." + field.
/// </summary>
public class Goal
{
    public int _internalID;
    public string textID;
    public string gameservicesID;
    public string description;
    public int goalValue;
    public int starReward;
    public bool showProgress;
    public int hiddenGoalAppearValue;
    public bool obtained;
    public int progress;
    public int reported;
    public GoalItem goalItem;

    /// <summary>
    /// True once, when progress reaches goalValue and the goal is not obtained yet.
    /// </summary>
    public bool CheckJustCompleted()
    {
        return !obtained && progress >= goalValue;
    }

    public void SetObtained()
    {
        obtained = true;
    }

    public void Save(string prefix)
    {
        NorvitiaSave.SetInt(prefix + _internalID + ".progress", progress);
        NorvitiaSave.SetBool(prefix + _internalID + ".obtained", obtained);
        NorvitiaSave.SetInt(prefix + _internalID + ".reported", reported);
    }

    /// <summary>
    /// Progress and obtained keep the higher value of the two copies, so a goal reached on any
    /// device stays reached; reported counts this device's reports and stays local. A missing key
    /// reads as a new player's.
    /// </summary>
    public void Load(string prefix, NorvitiaSave.SaveType saveType)
    {
        progress = NorvitiaSave.GetInt(prefix + _internalID + ".progress", 0, saveType, NorvitiaSave.OverwriteWith.Highest);
        obtained = NorvitiaSave.GetBool(prefix + _internalID + ".obtained", false, saveType, NorvitiaSave.OverwriteWith.Highest);
        reported = NorvitiaSave.GetInt(prefix + _internalID + ".reported", 0);
    }
}
