/*
 * Keeps a text popup sized to its contents and on screen. UpdateSize fits the background sprite to
 * the text, and both UpdateSize and Drag pass positions through VerifyPosition before moving the
 * transform. Pointer callbacks track mouseOver, and closing hides the window through the game
 * behaviour and clears mouseOver.
 */
using UnityEngine;

public class CombinationWindowBehavior : NorvitiaMonoBehaviour {
	
	public tk2dTextMesh			textCombinations;
	public tk2dSlicedSprite		spriteBackground;

	[HideInInspector]
	public bool isShown = false;
	
	public bool mouseOver {
		get;
		private set;
	}
	
	void ButtonCloseCombinationWindow()
	{
		Globals.gameBehavior.HideCombinationsWindow(false);
		mouseOver = false;
	}
	
	public void UpdateSize()
	{
		float width, height;
		
		// Call after the text changes; the window is re-clamped afterwards because a new size
		// changes its limits.
		width = textCombinations.GetEstimatedMeshBoundsForString(textCombinations.text).size.x;
		height = textCombinations.GetEstimatedMeshBoundsForString(textCombinations.text).size.y;
		
		// Expand for padding
		width += 70;
		height += 30;
		
		spriteBackground.dimensions = new Vector2(width,height);
		
		// Make sure window is not outside visible screen
		
		trans.localPosition = VerifyPosition(trans.localPosition);
	}
	
	/// <summary>
	/// Treats the position as the window's right and top edges and clamps so the whole window fits
	/// within half the screen extents. Example: half width 400, window width 300 and x -200 put the
	/// left edge at -500, so x becomes -100.
	/// </summary>
	Vector3 VerifyPosition(Vector3 pos)
	{
		Vector3 posResult = pos;
		
		if (posResult.x - spriteBackground.dimensions.x < (-Globals.norvitiaPlatform.ScreenExtendsWidth/2))
		{
			posResult.x = (-Globals.norvitiaPlatform.ScreenExtendsWidth/2) + spriteBackground.dimensions.x;
		}
		if (posResult.x > Globals.norvitiaPlatform.ScreenExtendsWidth/2)
		{
			posResult.x = Globals.norvitiaPlatform.ScreenExtendsWidth/2;
		}
		if (posResult.y - spriteBackground.dimensions.y < (-Globals.norvitiaPlatform.ScreenExtendsHeight/2))
		{
			posResult.y = (-Globals.norvitiaPlatform.ScreenExtendsHeight/2) + spriteBackground.dimensions.y;
		}
		if (posResult.y > Globals.norvitiaPlatform.ScreenExtendsHeight/2  )
		{
			posResult.y = Globals.norvitiaPlatform.ScreenExtendsHeight/2;
		}
		
		return posResult;
		
	}
	
	public void Drag(Vector3 moveAmount)
	{
		Vector3 posResult = spriteBackground.transK.localPosition + moveAmount;
		
		posResult = VerifyPosition(posResult);
		
		trans.localPosition = posResult;
	}
	
	public bool IsOutsideScreen(Vector3 modifyPosition)
	{
		// Here x is read as the left edge and y as the vertical centre.
		Vector3 pos = spriteBackground.transK.localPosition + modifyPosition;
	
		if (pos.x < ( -Globals.norvitiaPlatform.ScreenExtendsWidth/2 ))
		{
			return true;
		}

		if (pos.x + spriteBackground.dimensions.x > ( Globals.norvitiaPlatform.ScreenExtendsWidth/2 ))
		{
			return true;
		}
		
		if (pos.y - (spriteBackground.dimensions.y/2) < ( -Globals.norvitiaPlatform.ScreenExtendsHeight/2 ))
		{
			return true;
		}

		if (pos.y + (spriteBackground.dimensions.y/2) > ( Globals.norvitiaPlatform.ScreenExtendsHeight/2 ))
		{
			return true;
		}

		return false;
	}
	
	public void OnPointerEnter()
	{
		mouseOver = true;
	}
	
	public void OnPointerExit()
	{
		mouseOver = false;
	}
}
