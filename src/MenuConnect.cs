/*
 * Shows a menu of outbound links that open in an external handler through Application.OpenURL. The
 * savegame records the first click on each link, so each one's analytics event is sent only once
 * per savegame. OnTransitionToEnd stores which menu led here. OnBackButtonPressed uses it to
 * return to the help mode selection screen when the player came from there, and to the main menu
 * otherwise. Back and menu presses are ignored while a message box is open.
 */
using UnityEngine;

public class MenuConnect : MenuBaseBehavior {
	/// <summary>
	/// Set from the transition's source in OnTransitionToEnd and only ever compared against
	/// HelpSelectMode.
	/// </summary>
	MenuAdminBehavior.MenuType		lastMenu;


	// User clicked back button
	public override void OnBackButtonPressed() {
		// Returns early while a message box is open, so back does nothing until the dialog is
		// dismissed.
		if (Globals.messageBoxBehavior.isActive) return;


		if (lastMenu == MenuAdminBehavior.MenuType.HelpSelectMode) {
			Globals.menuAdminBehavior.StartTransition(
				MenuAdminBehavior.MenuType.Connect,
				MenuAdminBehavior.MenuType.HelpSelectMode
			);
		} else {
			Globals.menuAdminBehavior.StartTransition(
				MenuAdminBehavior.MenuType.Connect,
				MenuAdminBehavior.MenuType.Main
			);
		}
	}

	
	// User clicked menu button
	public override void OnMenuButtonPressed() {
		if (Globals.messageBoxBehavior.isActive) return;
	}
	


	// Transition to this menu has completed
	public override void OnTransitionToEnd(MenuAdminBehavior.MenuType from, MenuAdminBehavior.MenuType to) {
		lastMenu = from;

		// The flag lives in the savegame, so the visit event is logged on the first visit per
		// savegame rather than on every visit.
		if (!Globals.savegame.hasVisitedShareScreen) {
			Globals.adminBehavior.AnalyticsLogEvent("Visited Screen","Share");
			Globals.savegame.hasVisitedShareScreen = true;
		}
	}
	

	
	// Standard buttons
	void ButtonBack() {
		OnBackButtonPressed();
	}
	
	void ButtonMoreGames() {
		// Same once-per-savegame pattern as the visit event; the link below opens on every click.
		if (!Globals.savegame.hasClickedShareMoreGames) {
			Globals.adminBehavior.AnalyticsLogEvent("Clicked Share","More Games");
			Globals.savegame.hasClickedShareMoreGames = true;
		}
		
		
		// With no network, an OK message box appears instead of a store link; on a platform other
		// than the three checked, no link opens.
		if (Application.internetReachability == NetworkReachability.NotReachable) {
			Globals.messageBoxBehavior.Show(
				MessageBoxBehaviour.MSGBOX_TYPE.OK,
				Globals.textManager.GetText("INTERNET UNAVAILABLE"),
				Globals.textManager.GetText("OK"),
				string.Empty,
				null,
				null
			);
		} else if (NorvitiaPlatform.platformType == NorvitiaPlatform.PlatformType.GooglePlay) {
			Application.OpenURL("market://search?q=pub:\"Example Games\"");
		} else if (NorvitiaPlatform.platformType == NorvitiaPlatform.PlatformType.Amazon) {
			Application.OpenURL("amzn://apps/android?p=com.gamestudio.android.puzzleapp&showAll=1");
		} else if (NorvitiaPlatform.platformType == NorvitiaPlatform.PlatformType.AmazonUnderground) {
			Application.OpenURL("amzn://apps/android?p=com.gamestudio.android.puzzleapp&showAll=1");
		}
		// Runs on every click, whichever branch ran above, in addition to the first-click event.
		Globals.adminBehavior.AnalyticsLogEvent("Clicked Share","More Games");
	}
	
	void ButtonNewsletter() {
		if (!Globals.savegame.hasClickedShareNewsletter) {
			Globals.adminBehavior.AnalyticsLogEvent("Clicked Share","Newsletter");
			Globals.savegame.hasClickedShareNewsletter = true;
		}
		
		Application.OpenURL("http://www.gamestudio.example/newsletter/");
	}
	
	void ButtonFacebook() {
		if (!Globals.savegame.hasClickedShareFacebook) {
			Globals.adminBehavior.AnalyticsLogEvent("Clicked Share","Facebook");
			Globals.savegame.hasClickedShareFacebook = true;
		}
		
		Application.OpenURL("http://www.facebook.com/examplegames/");
	}
	
	void ButtonWebsite() {		
		if (!Globals.savegame.hasClickedShareWebsite) {
			Globals.adminBehavior.AnalyticsLogEvent("Clicked Share","Website");
			Globals.savegame.hasClickedShareWebsite = true;
		}
		Application.OpenURL("http://www.gamestudio.example/");
	}
}
