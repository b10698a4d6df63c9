/*
 * Pack-selection screen reached from the mode screen. On opening, it fills PACKS INTRO DESC,
 * replacing #1 with puzzleSetup's type text and #2 with its difficulty text. It shows the basic
 * packs, and the premium packs as well in the premium version. Back returns to the mode screen
 * unless the message box is showing.
 */
using UnityEngine;

public class MenuSelectPack : MenuBaseBehavior 
{

	#region Variables

	public GameObject		goBasicPacks;
	public GameObject 		goPremiumPacks;
	public tk2dTextMesh textDescription;

#endregion

#region Callbacks from Base
	
	public override void OnBackButtonPressed()
	{
		// Don't do anything if the popup messagebox is active
		if (Globals.messageBoxBehavior.isActive == true)
		{
			return;
		}

		Globals.menuAdminBehavior.StartTransition(MenuAdminBehavior.MenuType.SelectPack, MenuAdminBehavior.MenuType.SelectMode, 0, false);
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
	
	public override void OnTransitionToStart(MenuAdminBehavior.MenuType from, MenuAdminBehavior.MenuType to)
	{
		textDescription.text = Globals.textManager.GetText("PACKS INTRO DESC").Replace("#1", Globals.gameBehavior.puzzleSetup.GetTypeText()).Replace("#2", Globals.gameBehavior.puzzleSetup.GetDifficultyText());
		// maxChars is set to the finished text's length before Commit, so the mesh is sized for
		// the whole string.
		textDescription.maxChars = textDescription.text.Length;
		textDescription.Commit();

		goBasicPacks.SetActive(true);

		if (Globals.norvitiaPlatform.IsPremiumVersion() == true)
		{
			goPremiumPacks.SetActive(true);
		}
	}



	#endregion
}
