using UnityEngine;
using System;
using Norvitia;
using PathologicalGames;

/// <summary>
/// Builds a scrollable list of the 100 levels in the current pack, with best time and two stars for
/// each.
/// </summary>
public class MenuSelectLevel : MenuBaseBehavior 
{
#region Variables
	
	public tk2dUIScrollableArea	scrollAreaLevels;			// Active scroll area that holds levels
	public Transform 			prefabLevelItem;			// Original levelitem
	public tk2dSpriteCollectionData scMain;
	public ScrollHelperBehavior scrollHelper;
	[NonSerialized]
	public SpawnPool			poolLevelItems;
	
#endregion

#region Callbacks from Base
		
	public override void OnBackButtonPressed()
	{
		// Don't do anything if the popup messagebox is active
		if (Globals.messageBoxBehavior.isActive == true)
		{
			return;
		}

		Globals.menuAdminBehavior.StartTransition(MenuAdminBehavior.MenuType.SelectLevel, MenuAdminBehavior.MenuType.SelectPack, 0, false);
	}
	
	public override void OnMenuButtonPressed()
	{
		// Don't do anything if the popup messagebox is active
		if (Globals.messageBoxBehavior.isActive == true)
		{
			return;
		}
		
	}
	
#endregion

#region Called from Menu Admin

	public override void OnTransitionFromStart(MenuAdminBehavior.MenuType from, MenuAdminBehavior.MenuType to)
	{
		// Rewind the scroll area to the top
		scrollAreaLevels.Value 			= 0.0f;
	}
	
	public override void OnTransitionToStart(MenuAdminBehavior.MenuType from, MenuAdminBehavior.MenuType to)
	{
		SelectLevelItem 	newLevelPanel;
		int					i;
		
		// Get pool to ease the load of creating and destroying objects
		if (poolLevelItems == null)
		{
			// The pool is looked up once and cached; a pool named "Level Items" must exist by the
			// time this menu opens.
			poolLevelItems														=	 PathologicalGames.PoolManager.Pools["Level Items"];
		}
		
		// Get the container and the star sprites
		Transform			transContents										=	scrollAreaLevels.contentContainer.transform;
		int 				starSmall											=	scMain.GetSpriteIdByName("Star Small");
		int					starSmallOff 										= 	scMain.GetSpriteIdByName("Star Small Off");

		// Must get the correct bit stores
		BitStore store1, store2;
		store1 																=	Globals.gameBehavior.GetCurrentBitStore((int)GameBehavior.saves.won);
		store2 																=	Globals.gameBehavior.GetCurrentBitStore((int)GameBehavior.saves.completed);

		// Despawn all
		poolLevelItems.DespawnAll();
		
		// Populate the levels
		for (i = 0; i < 100; i++)
		{
			// Create new item
			newLevelPanel													=	poolLevelItems.Spawn(prefabLevelItem).GetComponent<SelectLevelItem>();
			newLevelPanel.trans.parent										=	transContents;
			newLevelPanel.name												=	i.ToString();		
			newLevelPanel.trans.localScale									=	Vector3.one;

			// Set the level
			newLevelPanel.textLevelNo.text									=	((Globals.gameBehavior.puzzleSetup.packNo - 1) * 100 + (i + 1)).ToString();
			newLevelPanel.textLevelNo.Commit();

			// Set the level time
			int theTime														=	Globals.gameBehavior.LoadLevelTime(Globals.gameBehavior.puzzleSetup.packNo, i, NorvitiaSave.SaveType.Local);
			// Times of TIME_NOT_COMPLETED or more are shown as zero.
			if (theTime >= Savegame.TIME_NOT_COMPLETED)
			{
				theTime														=	0;
			}
			string convertedTime											=	kTools.ConvertSecondsToClock(theTime);
			if (kTools.IsValidString(convertedTime, 2) == false)
			{
				convertedTime												=	"--:--";
			}
			newLevelPanel.textTime.text										=	convertedTime;
			newLevelPanel.textTime.Commit();

			// Set the star images
			if (store1.GetBit((Globals.gameBehavior.puzzleSetup.packNo - 1) * 100 + i) == true)
			{
				newLevelPanel.spriteStar1.SetSprite(starSmall);
			}
			else
			{
				newLevelPanel.spriteStar1.SetSprite(starSmallOff);
			}
			if (store2.GetBit((Globals.gameBehavior.puzzleSetup.packNo - 1) * 100 + i) == true)
			{
				newLevelPanel.spriteStar2.SetSprite(starSmall);
			}
			else
			{
				newLevelPanel.spriteStar2.SetSprite(starSmallOff);
			}

			// Items stack downward in 64-unit rows, starting one row below the container origin.
			newLevelPanel.trans.localPosition								=	Vector3.zero - new Vector3(0, 64 * (i+1), 0);
		}
		
		scrollHelper.SetupMasksAndScrollbar();
		// Show the scrollbar briefly
		scrollHelper.FadeInScrollbar(1.5f);

	}

	public override void OnTransitionToEnd(MenuAdminBehavior.MenuType from, MenuAdminBehavior.MenuType to)
	{
		// Show help if this is their first time
		if (Globals.savegame.hasShownLevelSelectHelp == false)
		{
			Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("LEVEL SELECT HELP"), 
			                                Globals.textManager.GetText("OK"));
			// The flag is set as soon as the help is shown, so it appears only once even if the
			// box is dismissed right away.
			Globals.savegame.hasShownLevelSelectHelp = true;
		}
	}

	#endregion

#region Scroll Area Callbacks
	
	void OnScrollBarScrolling()
	{
		// Show the scrollbar briefly
		scrollHelper.FadeInScrollbar(2.0f);
	}
	
#endregion

#region Button Callbacks
		
	void ButtonBack()
	{
		OnBackButtonPressed();
	}
		
#endregion
}
