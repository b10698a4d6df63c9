/*
 * Drives one number button. Awake lays out and names its marking sprites, then registers the
 * button with the game behaviour. InitBeforeGame sets its label, using a wordoku letter when that
 * mode is on. UpdateMarkings colours each marking from CheckRegionContains and picks the button
 * colour, using the 6x6 markings only in 6x6 mode.
 */
using UnityEngine;

public class NumberButton : NorvitiaMonoBehaviour {
	
	public Transform		transMarkings;
	public Transform		transMarkings6x6;

	public GameObject		goIcon;
	
	public int				number;
	public tk2dTextMesh		textNumber;
	public tk2dSlicedSprite	spriteButton;
	
	private tk2dTiledSprite[]	spriteMarkings;
	private tk2dTiledSprite[]	spriteMarkings6x6;
	
	void Awake()
	{
		spriteMarkings = new tk2dTiledSprite[transMarkings.childCount];
		if (transMarkings6x6 != null)
		{
			spriteMarkings6x6 = new tk2dTiledSprite[transMarkings6x6.childCount];
		}
		
		// Lays children out three per row, 9 units apart, from the top left: child 4 lands at (-9,
		// 0).
		float x=-9;
		float y=9;
		for (int i=0; i<transMarkings.childCount; i++)
		{
			Transform t = transMarkings.GetChild(i);
			t.name = (i+1).ToString();
			t.localPosition = new Vector3(x,y,0);
			x += 9;
			if (x > 9)
			{
				x = -9;
				y -= 9;
			}
			
			spriteMarkings[i] = t.GetComponent<tk2dTiledSprite>();
		}
		
		if (transMarkings6x6 != null)
		{
			// The 6x6 set uses two columns 12 apart: child 2 sits at (4, 9) and child 3 wraps to
			// (-8, 0).
			x = -8;
			y = 9;
			for (int i=0; i<transMarkings6x6.childCount; i++)
			{
				Transform t = transMarkings6x6.GetChild(i);
				t.name = (i+1).ToString();
				t.localPosition = new Vector3(x,y,0);
				x += 12f;
				if (x > 5)
				{
					x = -8;
					y -= 9;
				}
				
				spriteMarkings6x6[i] = t.GetComponent<tk2dTiledSprite>();
			}
		}
		
		SetNumberMode();
		
		// Registration comes last, after the marking arrays are filled.
		Globals.gameBehavior.AddNumberButton(this);
	}
	
	public void InitBeforeGame()
	{
		if (Globals.gameBehavior.puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Wordoku)
		{
			textNumber.text = Globals.gameBehavior.GetWordokuLetter(number);
		}
		else
		{
			textNumber.text = number.ToString();
		}
		textNumber.Commit();
	}
	
	public void SetNotesMode()
	{
		goIcon.SetActive(true);
	}
	
	public void SetNumberMode()
	{
		goIcon.SetActive(false);
	}
	
	public void UpdateMarkings()
	{
		Color c = HelperBoardStretch.currentColorButtonMarkings;
		// Stays false in 6x6 mode when no 6x6 markings exist, so the button can't turn green then.
		bool allAreSet = false;
		
		if (Globals.gameBehavior.puzzleSetup.sudokuType == PuzzleSetup.SudokuType.Sudoku6x6)
		{
			if (transMarkings6x6 != null)
			{
				allAreSet = true;
				for (int i=0; i<spriteMarkings6x6.Length; i++)
				{
					if (Globals.gameBehavior.CheckRegionContains(number,i,-1,-1))
					{
						spriteMarkings6x6[i].color = Color.black;
					}
					else
					{
						spriteMarkings6x6[i].color = c;
						
						allAreSet = false;
					}
				}
			}
		}
		else
		{
			allAreSet = true;
			for (int i=0; i<spriteMarkings.Length; i++)
			{
				if (Globals.gameBehavior.CheckRegionContains(number,i,-1,-1))
				{
					spriteMarkings[i].color = Color.black;
				}
				else
				{
					spriteMarkings[i].color = c;
					
					allAreSet = false;
				}
			}
		}
		
		// Green for a fully marked number outranks red for the selected one.
		if (Globals.savegame.markNumberButton && allAreSet)
		{
			spriteButton.color = Color.green;
		}
		else if (Globals.gameBehavior.currentSelectedNumber == number)
		{
			spriteButton.color = Color.red;
		}
		else
		{
			spriteButton.color = HelperBoardStretch.currentColorButtons;
		}
	}
}
