using UnityEngine;

/// <summary>
/// One row of the goals list (the pooled "Goal Items" prefab); MenuGoals fills it from its Goal.
/// </summary>
public class GoalItem : MonoBehaviour
{
    public tk2dTextMesh textGoalDescription;
    public tk2dTextMesh textGoalReward;
    public tk2dTextMesh textGoalProgress;
    public tk2dSprite spriteObtained;
}
