using UnityEngine;

/// <summary>
/// Main menu screen; the back button quits the app on a second press within five seconds.
/// </summary>
public class MenuMain : MenuBaseBehavior {
	
	public GuiAnchor anchorBottom;

	public GameObject goButtonUpgrade;
	
	int numBackExitTapped;
	
	#region Lifecycle
	
	void Start() {
		SetUpgradeButton();
	}
	
	#endregion
	
	#region MenuBaseBehavior

	public override void OnBackButtonPressed() {

		// Invoked when our dialog is active, dont handle now
		if(Globals.messageBoxBehavior.isActive == true)
			return;
        
		// Will reset number of taps after 5 sec
		Invoke("InvokeResetExitTaps", 5.0f);
		
		numBackExitTapped ++;
		
		// Tapped once before, close app now
		if(numBackExitTapped >= 2) {
			Application.Quit();
		}
	}
	
	void InvokeResetExitTaps() {
		numBackExitTapped = 0;
	}
	
	/// <summary>
	/// Nothing is done here beyond ignoring presses while the message box is open.
	/// </summary>
	public override void OnMenuButtonPressed() {
		
		// Invoked when our dialog is active, dont handle now
		if(Globals.messageBoxBehavior.isActive == true)
			return;
	}
	
	/// <summary>
	/// Hides the upgrade button only when a save exists with rast set and the platform is not
	/// AmazonUnderground; with no save it is shown.
	/// </summary>
	public void SetUpgradeButton() {

		bool show = true;

		if(Globals.savegame != null && Globals.savegame.rast == true && NorvitiaPlatform.platformType != NorvitiaPlatform.PlatformType.AmazonUnderground)
			show = false;

		if(goButtonUpgrade != null)
			goButtonUpgrade.SetActive(show);
	}
	
	/// <summary>
	/// Preloading runs every time Main finishes appearing, not just the first time.
	/// </summary>
	public override void OnTransitionToEnd(MenuAdminBehavior.MenuType from, MenuAdminBehavior.MenuType to) {

		// Preload the rest of the menus for a smoother transition on the menus
		Globals.menuAdminBehavior.PreLoadMenus();
	}

	public override void OnTransitionFromEnd(MenuAdminBehavior.MenuType from, MenuAdminBehavior.MenuType to) {
	}

	#endregion
	
	#region Buttons
	
	void ButtonPlay() {
		Globals.menuAdminBehavior.StartTransition(MenuAdminBehavior.MenuType.Main, MenuAdminBehavior.MenuType.SelectMode);
	}

	void ButtonHelp() {
		Globals.menuAdminBehavior.StartTransition(MenuAdminBehavior.MenuType.Main, MenuAdminBehavior.MenuType.HelpSelectMode);
	}
	
	void ButtonSettings() {
		Globals.menuAdminBehavior.StartTransition(MenuAdminBehavior.MenuType.Main, MenuAdminBehavior.MenuType.Settings);
	}
	
	void ButtonUpgrade() {
		Globals.menuAdminBehavior.StartTransition(MenuAdminBehavior.MenuType.Main, MenuAdminBehavior.MenuType.Upgrade);
	}
    
	void ButtonMoreGames() {
		Globals.menuAdminBehavior.StartTransition(MenuAdminBehavior.MenuType.Main, MenuAdminBehavior.MenuType.Connect);
	}
	
	#endregion
}
