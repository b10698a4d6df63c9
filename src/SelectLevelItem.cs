/*
 * Level button on the level select screen that starts a level on a tap but ignores drags, so
 * scrolling the list does not open levels. OnDown records where and when the press began. OnClick,
 * or a release within 0.5 seconds when no click was handled, checks how far the pointer moved and,
 * if it barely moved, starts gameplay for the level named by this item.
 */
using UnityEngine;
using Norvitia;

public class SelectLevelItem : NorvitiaMonoBehaviour {

	public const float MOVE_LENGTH = 10f;
	public tk2dUIItem uiItem;
	public tk2dSprite spriteStar1;
	public tk2dSprite spriteStar2;
	public tk2dTextMesh textLevelNo;
	public tk2dTextMesh textTime;
	public tk2dSlicedSprite spriteBackground;

	private float downTime = 0f;
	private bool didClickThisFrame;
	private Vector3 downPosition = Vector3.zero;

	void OnEnable() {
		uiItem.OnDownUIItem += OnDown;
		uiItem.OnReleaseUIItem += OnRelease;
		uiItem.OnClickUIItem += OnClick;
	}

	void OnDisable() {
		uiItem.OnDownUIItem -= OnDown;
		uiItem.OnReleaseUIItem -= OnRelease;
		uiItem.OnClickUIItem -= OnClick;
	}

	void OnDown(tk2dUIItem theUIItem) {
		// Reset on every press so OnRelease can tell whether OnClick already ran for this press.
		didClickThisFrame = false;
		downPosition = Globals.GetMousePosition();
		downTime = Time.time;
	}

	void OnRelease(tk2dUIItem theUIItem) {
		// A release within 0.5 s counts as a click only if OnClick has not already handled this
		// press.
		if(didClickThisFrame == false && Time.time - downTime < 0.5f) {
			OnClick(theUIItem);
		}
	}

	void OnClick(tk2dUIItem theUIItem) {
		Vector3 moveVector = Globals.GetMousePosition() - downPosition;
		// Converts MOVE_LENGTH from camera units to pixels: pixelHeight 1536 over extents height
		// 768 gives scale 2, so the pointer may move under 20 pixels on each axis.
		float scale = Globals.adminBehavior.tkCamera.GetComponent<Camera>().pixelHeight/Globals.adminBehavior.tkCamera.ScreenExtents.height;
		if(Mathf.Abs(moveVector.x) < MOVE_LENGTH*scale && Mathf.Abs(moveVector.y) < MOVE_LENGTH*scale) {
			// The level number comes from the item's GameObject name; a non-numeric name gives -1
			// and nothing starts.
			Globals.gameBehavior.puzzleSetup.levelNo = Norvitia.kTools.TryParseInt(theUIItem.name, -1);
			if(Globals.gameBehavior.puzzleSetup.levelNo > -1) {
				// Combined level index: pack 3, level 7 gives (3-1)*100+7 = 207.
				Globals.gameBehavior.CurrentPlayedLevel = (Globals.gameBehavior.puzzleSetup.packNo-1)*100;
				Globals.gameBehavior.CurrentPlayedLevel += Globals.gameBehavior.puzzleSetup.levelNo;
				Globals.menuAdminBehavior.StartTransition(MenuAdminBehavior.MenuType.SelectLevel, MenuAdminBehavior.MenuType.Gameplay, 0f);
				Globals.savegame.numPuzzlesPlayed += 1;
				if(NorvitiaAdSystem.Instance != null) {
					NorvitiaAdSystem.Instance.ShowInterstitial();
				}
			}
		}
		// Set even when a drag was rejected, so the following release does not retry the click.
		didClickThisFrame = true;
	}
}
