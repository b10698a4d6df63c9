/*
 * Lists the player's goals in a scrollable area, each showing a description, a star reward, an
 * obtained marker and optional progress, and shows the current star score. On the first transition
 * to this menu, one pooled item is spawned per goal and linked to it through goal.goalItem. Later
 * transitions only rewrite the text and sprites of those same items. Before the list is refreshed,
 * progress on the daily-streak goals is reset when the streak is zero. The scroll helper is set up
 * when the transition ends, and back always returns to gameplay.
 */
using UnityEngine;
using System;

public class MenuGoals : MenuBaseBehavior {
	public tk2dUIScrollableArea		scrollArea;
	public Transform				prefabGoalItem;
	public ScrollHelperBehavior		scrollHelper;
	public tk2dTextMesh				textYourStars;

	public GameObject				goButtonGamecenter;
	public GuiAnchor				anchorStarOnTop;


	/// <summary>
	/// Once true, items are never spawned again, so the goals list must keep the same count and
	/// order as on the first fill or a goal would lack its goalItem.
	/// </summary>
	bool							filledScrollArea; // Ensure items only filled once

	PathologicalGames.SpawnPool		poolGoalItems;

	int								spriteIdObtained;
	int								spriteIdNotObtained;


	/// <summary>
	/// Sprite names are resolved to IDs once here, so each refresh can pass an int to SetSprite.
	/// </summary>
	void Awake() {
		// Cache sprite IDs
		spriteIdObtained = Globals.adminBehavior.spriteCollectionMain.GetSpriteIdByName("Star List On");
		spriteIdNotObtained = Globals.adminBehavior.spriteCollectionMain.GetSpriteIdByName("Star List Off");
	}



	// User clicked back button
	public override void OnBackButtonPressed() {
		if (Globals.messageBoxBehavior.isActive) return;
		

		// The target is fixed to gameplay, whatever menu opened this one.
		Globals.menuAdminBehavior.StartTransition(
			MenuAdminBehavior.MenuType.Goals,
			MenuAdminBehavior.MenuType.Gameplay
		);
	}

	
	// User clicked menu button
	public override void OnMenuButtonPressed() {
		if (Globals.messageBoxBehavior.isActive) return;
	}
	
	

	// Gamecenter
	void ButtonGamecenter() {

	}

	
	// Standard buttons
	void ButtonBack() {
		OnBackButtonPressed();
	}
	
	
	// Transition to this menu has started
	public override void OnTransitionToStart(MenuAdminBehavior.MenuType from, MenuAdminBehavior.MenuType to) {
		// Cache PoolManager component
		if (poolGoalItems == null) { poolGoalItems = PathologicalGames.PoolManager.Pools["Goal Items"]; }

		// Check daily streak and adjust goals
		CheckDailyStreak();

		
		Transform transContents = scrollArea.contentContainer.transform;
		for (int i = 0; i < Globals.goalBehavior.goals.Count; i++) {
			Goal goal = Globals.goalBehavior.goals[i];

			if (!filledScrollArea) {
				Transform transGoalItem = poolGoalItems.Spawn(prefabGoalItem);
				transGoalItem.parent = transContents;
				// Items are stacked 100 units apart downward, so the goal at index 3 sits at y
				// -300; the small negative z sets its depth relative to the container.
				transGoalItem.localPosition = new Vector3(0f, -(i*100), -0.01f);
				transGoalItem.localScale = Vector3.one;

				goal.goalItem = transGoalItem.GetComponent<GoalItem>();
			}

			// "#" in the description becomes the goal value; for example, "Solve # puzzles" with
			// goalValue 10 gives "Solve 10 puzzles".
			goal.goalItem.textGoalDescription.text = goal.description.Replace("#", goal.goalValue.ToString());
			goal.goalItem.textGoalDescription.Commit();

			goal.goalItem.textGoalReward.text = Globals.textManager.GetText("GOAL REWARD").Replace("#", goal.starReward.ToString());
			goal.goalItem.textGoalReward.Commit();

			if (goal.obtained) {
				goal.goalItem.spriteObtained.SetSprite(spriteIdObtained);
			} else {
				goal.goalItem.spriteObtained.SetSprite(spriteIdNotObtained);
			}

			if (goal.showProgress) {
				// Shows progress against the target, for example progress 2 and goalValue 5 give
				// "2 / 5"; goals without showProgress get empty text.
				goal.goalItem.textGoalProgress.text = goal.progress + " / " + goal.goalValue;
			} else {
				goal.goalItem.textGoalProgress.text = string.Empty;
			}
			goal.goalItem.textGoalProgress.Commit();
		}

		textYourStars.text = Globals.textManager.GetText("YOUR STARS").Replace("#", Globals.savegame.score.ToString());
		textYourStars.Commit();

		filledScrollArea = true;

		// The Gamecenter button is hidden on every transition start, and its handler is empty.
		goButtonGamecenter.SetActive(false);
		anchorStarOnTop.Setup();
	}



	// Check daily streak and adjust goals
	void CheckDailyStreak() {
		// Reset daily puzzle goal progress when broken streak
		if (Globals.dailyManager.GetStreak(true) == 0) {
			// Goals are looked up by name, and a null result is skipped, so only goals that exist
			// are reset.
			Goal goal = Globals.goalBehavior.GetGoal("COMPLETE 3 DAILY PUZZLES ROW");
			if (goal != null)
				goal.progress = 0;
			
			goal = Globals.goalBehavior.GetGoal("COMPLETE 7 DAILY PUZZLES ROW");
			if (goal != null)
				goal.progress = 0;
		}
	}



	// Transition to this menu has completed
	public override void OnTransitionToEnd(MenuAdminBehavior.MenuType from, MenuAdminBehavior.MenuType to) {
		// Runs on every transition end, after OnTransitionToStart has placed and filled the items.
		scrollHelper.SetupMasksAndScrollbar();
		scrollHelper.SetupContentLength(150);
		scrollHelper.FadeInScrollbar(1.5f);
	}
		
	/// <summary>
	/// Any scrollbar movement shows the scrollbar again with the same 1.5 argument used on entry.
	/// </summary>
	void OnScrollBarScrolling() {
		scrollHelper.FadeInScrollbar(1.5f);
	}

}
