/*
 * Help menu that routes its buttons to other screens. Back returns to the main menu unless the
 * message box is showing. Credits and Connect open those screens through the menu admin's
 * transition. How to play runs the gameplay-help screen's special transition as a coroutine.
 */
using UnityEngine;
using DG.Tweening;

public class MenuHelpSelectMode : MenuBaseBehavior 
{

#region Variables

#endregion

#region Callbacks from Base
	
	public override void OnBackButtonPressed()
	{
		// Don't do anything if the popup messagebox is active
		if (Globals.messageBoxBehavior.isActive == true)
		{
			return;
		}
		
		Globals.menuAdminBehavior.StartTransition(MenuAdminBehavior.MenuType.HelpSelectMode, MenuAdminBehavior.MenuType.Main, 0, false);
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

#region Button Callbacks
	
	void ButtonBack()
	{
		OnBackButtonPressed();
	}

	void ButtonHowToPlay()
	{
		// A tap is ignored while any menu transition runs or while the help screen's
		// preventDoubleLoad flag is set. The flag is set before the coroutine starts, so a second
		// tap returns here.
		if (Globals.menuAdminBehavior.isDoingTransition == true || Globals.menuHelpGameplay.preventDoubleLoad == true)
		{
			return;
		}
		Globals.menuHelpGameplay.preventDoubleLoad = true;
		
		StartCoroutine(Globals.menuHelpGameplay.StartTransitionToSpecial(MenuAdminBehavior.MenuType.HelpSelectMode, 0));
	}

	void ButtonCredits()
	{
		Globals.menuAdminBehavior.StartTransition(MenuAdminBehavior.MenuType.HelpSelectMode, MenuAdminBehavior.MenuType.Credits, 0, false);
	}

	void ButtonConnect()
	{
		Globals.menuAdminBehavior.StartTransition(MenuAdminBehavior.MenuType.HelpSelectMode, MenuAdminBehavior.MenuType.Connect, 0, false);
	}

#endregion
}
