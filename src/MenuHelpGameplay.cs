/*
 * Shows gameplay help as one scrollable column: sections for three puzzle variants, stars and
 * online help. StartTransitionToSpecial is the entry point. It activates the menu off-screen at x
 * -5000 and waits a frame. It then stacks every block below the previous one, using measured
 * renderer heights plus fixed gaps. Finally it hides the menu again, starts the transition and can
 * schedule a swipe toward a section heading. OnTransitionToStart records the source menu for the
 * back button and dims the background, which OnTransitionFromStart undoes. This code only ever
 * sets preventDoubleLoad to false.
 */
using UnityEngine;
using System.Collections;

public class MenuHelpGameplay : MenuBaseBehavior {
	public tk2dUIScrollableArea		scrollContents;
	public tk2dSlicedSprite			spriteScrollBarBackground;
	public ScrollHelperBehavior		scrollHelper;

	public tk2dTextMesh				textClassicHeading;
	public tk2dTextMesh				textClassicPart1;
	public tk2dTextMesh				textClassicPart2;
	public Transform				transClassicImage;

	public tk2dTextMesh				textWordokuHeading;
	public tk2dTextMesh				textWordokuPart1;
	public tk2dTextMesh				textWordokuPart2;
	public Transform				transWordokuImage;

	public tk2dTextMesh				textKillerHeading;
	public tk2dTextMesh				textKillerPart1;
	public tk2dTextMesh				textKillerPart2;
	public tk2dTextMesh				textKillerPart3;
	public tk2dTextMesh				textKillerPart4;
	public Transform				transKillerImage;
	public Transform				transKillerImage2;
	public Transform				transKillerImage3;
	public Transform				transKillerButton;

	public tk2dTextMesh				textStarsHeading;
	public tk2dTextMesh				textStarsPart1;

	public tk2dTextMesh				textOnlineHeading;
	public tk2dTextMesh				textOnlineHelp;
	public Transform				transOnlineButton;

	public Transform				transTopMask;
	public Transform				transBottomMask;

	public bool						preventDoubleLoad;
	
	/// <summary>
	/// new MenuType() is the enum's zero value, which OnBackButtonPressed treats as "no previous
	/// menu recorded".
	/// </summary>
	MenuAdminBehavior.MenuType 		previousMenu = new MenuAdminBehavior.MenuType();


	// User clicked back button
	public override void OnBackButtonPressed() {
		if (Globals.messageBoxBehavior.isActive) return;


		// A zero-valued previous menu, whether never set or truly that member, sends back to
		// HelpSelectMode instead.
		if (previousMenu == default(MenuAdminBehavior.MenuType))
			previousMenu = MenuAdminBehavior.MenuType.HelpSelectMode;

		Globals.menuAdminBehavior.StartTransition(
			MenuAdminBehavior.MenuType.HelpGameplay,
			previousMenu
		);
	}

	
	// User clicked menu button
	public override void OnMenuButtonPressed() {
		if (Globals.messageBoxBehavior.isActive) return;
	}
	
	
	// Transition to this menu has started
	public override void OnTransitionToStart(MenuAdminBehavior.MenuType from, MenuAdminBehavior.MenuType to) {
		// Overwritten on every transition start, so back returns to whichever menu opened help
		// this time.
		previousMenu = from;
		// Black overlay at 0.6 alpha; OnTransitionFromStart fades it out when leaving.
		Globals.menuAdminBehavior.FadeInDarkBackground(new Color(0.000f, 0.000f, 0.000f, 0.600f));
	}
	
	
	// Lay out contents, then start transition to this menu
	public IEnumerator StartTransitionToSpecial(MenuAdminBehavior.MenuType from, int scrollToHeading = 0) {
		// Hide menu
		Globals.menuAdminBehavior.HelpGameplay.SetX(-5000f);
		// Full scale while measuring; after layout the scale is set to zero before the transition
		// starts.
		Globals.menuAdminBehavior.HelpGameplay.localScale = Vector3.one;
		gameObject.SetActive(true);
		yield return null;

		// Resets the scroll position before the blocks are repositioned.
		scrollContents.Value = 0f;

		float spaceAfterHeading = 30f;
		// currentPos is the next free y, walking downward from the first heading: each block is
		// placed at it, then it drops by the block's rendered height plus a gap.
		float currentPos = textClassicHeading.transK.localPosition.y;

		currentPos -= scrollHelper.GetRendererBoundsInChildren(textClassicHeading.transK, textClassicHeading.transK).size.y;
		currentPos -= spaceAfterHeading;
		textClassicPart1.transK.SetY(currentPos);
		currentPos -= scrollHelper.GetRendererBoundsInChildren(textClassicPart1.transK, textClassicPart1.transK).size.y;
		currentPos -= 50f;
		// Images are centred by subtracting 160 before and after placing; for example, text ending
		// at -400 puts the image at -610 and the next text at -820.
		currentPos -= 160f;
		transClassicImage.SetY(currentPos);
		currentPos -= 160;
		currentPos -= 50f;
		textClassicPart2.transK.SetY(currentPos);
		currentPos -= scrollHelper.GetRendererBoundsInChildren(textClassicPart2.transK, textClassicPart2.transK).size.y;
		currentPos -= 50f;
		
		textWordokuHeading.transK.SetY(currentPos);
		currentPos -= scrollHelper.GetRendererBoundsInChildren(textWordokuHeading.transK, textWordokuHeading.transK).size.y;
		currentPos -= spaceAfterHeading;
		textWordokuPart1.transK.SetY(currentPos);
		currentPos -= scrollHelper.GetRendererBoundsInChildren(textWordokuPart1.transK, textWordokuPart1.transK).size.y;
		currentPos -= 50f;
		currentPos -= 160f;
		transWordokuImage.SetY(currentPos);
		currentPos -= 160f;
		currentPos -= 30f;
		textWordokuPart2.transK.SetY(currentPos);
		currentPos -= scrollHelper.GetRendererBoundsInChildren(textWordokuPart2.transK, textWordokuPart2.transK).size.y;
		currentPos -= 50f;

		textKillerHeading.transK.SetY(currentPos);
		currentPos -= scrollHelper.GetRendererBoundsInChildren(textKillerHeading.transK, textKillerHeading.transK).size.y;
		currentPos -= spaceAfterHeading;
		textKillerPart1.transK.SetY(currentPos);
		currentPos -= scrollHelper.GetRendererBoundsInChildren(textKillerPart1.transK, textKillerPart1.transK).size.y;
		currentPos -= 50;
		// The killer images use 240 above and below; the third image uses 270 above and 260 below.
		currentPos -= 240;
		transKillerImage.SetY(currentPos);
		currentPos -= 240;
		currentPos -= 30;
		textKillerPart2.transK.SetY(currentPos);
		currentPos -= scrollHelper.GetRendererBoundsInChildren(textKillerPart2.transK, textKillerPart2.transK).size.y;
		currentPos -= 50;
		currentPos -= 240;
		transKillerImage2.SetY(currentPos);
		currentPos -= 240;
		currentPos -= 30;
		textKillerPart3.transK.SetY(currentPos);
		currentPos -= scrollHelper.GetRendererBoundsInChildren(textKillerPart3.transK, textKillerPart3.transK).size.y;
		currentPos -= 50;
		currentPos -= 270;
		transKillerImage3.SetY(currentPos);
		currentPos -= 260;
		currentPos -= 30;
		textKillerPart4.transK.SetY(currentPos);
		currentPos -= scrollHelper.GetRendererBoundsInChildren(textKillerPart4.transK, textKillerPart4.transK).size.y;
		currentPos -= 80;
		transKillerButton.SetY(currentPos);
		// The button's height comes from its renderer bounds rather than a fixed number.
		currentPos -= scrollHelper.GetRendererBoundsInChildren(transKillerButton, transKillerButton).size.y;
		currentPos -= 40f;

		textStarsHeading.transK.SetY(currentPos);
		currentPos -= scrollHelper.GetRendererBoundsInChildren(textStarsHeading.transK, textStarsHeading.transK).size.y;
		currentPos -= spaceAfterHeading;
		textStarsPart1.transK.SetY(currentPos);
		currentPos -= scrollHelper.GetRendererBoundsInChildren(textStarsPart1.transK, textStarsPart1.transK).size.y;
		currentPos -= 50;

		textOnlineHeading.transK.SetY(currentPos);
		currentPos -= scrollHelper.GetRendererBoundsInChildren(textOnlineHeading.transK, textOnlineHeading.transK).size.y;
		currentPos -= spaceAfterHeading;
		textOnlineHelp.transK.SetY(currentPos);
		currentPos -= scrollHelper.GetRendererBoundsInChildren(textOnlineHelp.transK, textOnlineHelp.transK).size.y;
		currentPos -= 50;
		// The online button is centred in an 88-unit slot, 44 above and 44 below its position.
		currentPos -= 44;
		transOnlineButton.SetY(currentPos);
		currentPos -= 44;
		currentPos -= 30f;

		// Scroll setup runs only after every block is placed, while the menu is still active.
		scrollHelper.SetupMasksAndScrollbar();
		scrollHelper.SetupContentLength(100);
		scrollHelper.FadeInScrollbar(1.5f);

		yield return null;
		// Back at x 0, but at zero scale and inactive, before StartTransition is called.
		Globals.menuAdminBehavior.HelpGameplay.SetX(0f);
		Globals.menuAdminBehavior.HelpGameplay.localScale = Vector3.zero;
		gameObject.SetActive(false);
		yield return null;


		// Start transition
		Globals.menuAdminBehavior.StartTransition(
			from,
			MenuAdminBehavior.MenuType.HelpGameplay
		);

		// Scroll to specified heading
		if (scrollToHeading > 0) {
			float ypos = 0;
			// 1 targets the Wordoku heading and 2 the Killer heading; any other positive value
			// leaves ypos at 0, giving zero velocity.
			switch (scrollToHeading) {
				case 1: ypos = Mathf.Abs(textWordokuHeading.transK.localPosition.y); break;
				case 2: ypos = Mathf.Abs(textKillerHeading.transK.localPosition.y); break;
			}
			ypos += ypos * 0.1f; // 10% more
			// Example: a heading at y -2000 gives 2200 after the 10%; with ContentLength 4000,
			// 2200/4000 = 0.55, /0.35 ≈ 1.571, then ×100 ≈ 157.1.
			ypos = ypos / scrollContents.ContentLength / 0.35f; // 0.35 = transition time
			ypos *= 100; // Content length of 100

			// After 0.7 seconds, a press, a set velocity and a release are simulated, so the area
			// glides as if swiped; the lambda captures the ypos computed above.
			StartCoroutine(
				Globals.adminBehavior.DelayedCoroutine(
					() => {
						scrollContents.BackgroundButtonDown();
						scrollContents.isSwipeScrollingInProgress = true;
						scrollContents.swipeCurrVelocity = ypos;
						scrollContents.BackgroundButtonRelease();

					},
					AdminBehavior.DelayedActionType.Seconds,
					0.7f
				)
			);
		}

		// Cleared once the transition and any delayed swipe have been scheduled, while the swipe
		// may still be pending.
		Globals.menuHelpGameplay.preventDoubleLoad = false;
	}


	// Killer rules button
	void ButtonKillerHelp() {
		// Opens a fixed rules page in the external handler.
		Application.OpenURL("http://www.gamestudio.example/puzzlegame/killer-sudoku-rules.php");
	}
	
	// Online help button
	void ButtonOnlineHelp() {
		// The address comes from OnlineOptions rather than being fixed here.
		Application.OpenURL(OnlineOptions.urlOnlineHelp);
	}





	// Scroll bar scroll event
	void OnScroll() {
		// Each scroll event shows the scrollbar again with the same 1.5 argument used after
		// layout.
		scrollHelper.FadeInScrollbar(1.5f);
	}




	// Transition from this menu has started
	public override void OnTransitionFromStart(MenuAdminBehavior.MenuType from, MenuAdminBehavior.MenuType to) {		
		// Undoes the dimming started in OnTransitionToStart.
		Globals.menuAdminBehavior.FadeOutDarkBackground();
		// Also cleared when leaving, as at the end of layout.
		Globals.menuHelpGameplay.preventDoubleLoad = false;
	}


	
	// Standard buttons
	void ButtonBack() {
		OnBackButtonPressed();
	}
	
}
