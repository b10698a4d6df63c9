/*
 * Holds the settings for one puzzle and derives values from them. Assigning sudokuType fills in
 * the grid and region sizes; until that setter runs, width, height and both region sizes stay 0.
 * Level numbers are grouped in packs of 100. GetNextLevel relies on GetNextLevelPack to work out
 * the next level, with free players limited by the platform's highest free pack and level. Type
 * and difficulty labels come from the shared text manager.
 */
using UnityEngine;
using System;

public class PuzzleSetup
{
	public enum Difficulty
	{
		None,
		Easiest,
		Easier,
		Medium,
		Harder,
		Hardest
	}

    public enum SudokuType
	{
		Sudoku9x9,
		Sudoku6x6,
		Wordoku,
        Killer
    }

	public PuzzleSetup()
	{
	}

	public int width
	{
		get;
		private set;
	}

	public int height
	{
		get;
		private set;
	}

	public int regionWidth
	{
		get;
		private set;
	}

	public int regionHeight
	{
		get;
		private set;
	}

	public Difficulty difficulty;

	private SudokuType _sudokuType;
	public SudokuType sudokuType
	{
		get
		{
			return( _sudokuType );
		}
		
		set
		{
			_sudokuType = value;
			// Killer has no case of its own, so it falls to default and gets a 9x9 grid with 3x3
			// regions.
			switch (value)
			{
			case SudokuType.Sudoku6x6:
				// 6x6 grids use regions three cells wide and two cells tall.
				width = height = 6;
				regionWidth = 3;
				regionHeight = 2;
				break;

			case SudokuType.Sudoku9x9:
			default:
				width = height = 9;
				regionWidth = regionHeight = 3;
				break;

			case SudokuType.Wordoku:
				width = height = 9;
				regionWidth = regionHeight = 3;
				break;
			}
		}
	}

	public bool isDailyChallenge = false;
	public int packNo = -1;
	public int levelNo = -1;
	public int levelSet = 0;
	public int dailyOptions = 0;
	public string dailyFilename = string.Empty;

	public int GetNextLevel()
	{
		// first find pack
		// first find level
		int currentPack = GetNextLevelPack();
		// Example: CurrentPlayedLevel 250 gives pack 3 and level 250 - 200 = 50. If the pack was
		// reset to 1, no offset is subtracted and the level equals the whole played number.
		int level = Globals.gameBehavior.CurrentPlayedLevel - ( currentPack - 1 ) * 100;

		// if free level withouth completing the previous ones
		if( ( ( level ) > Globals.norvitiaPlatform.highestFreeLevel ) && ( !Globals.norvitiaPlatform.IsPremiumVersion() ) )
		{
			level = 0;
		}

		return( level );
	}
	
	public int GetNextLevelPack()
	{
		// find pack
		int currentPack = Globals.gameBehavior.CurrentPlayedLevel / 100;
		currentPack += 1;

		// Non-premium players past the highest free pack are sent back to pack 1.
		if( ( ( currentPack ) > Globals.norvitiaPlatform.highestFreePack ) && ( !Globals.norvitiaPlatform.IsPremiumVersion() ) )
		{
			currentPack = 1;
		}
		
		return( currentPack );
	}

	public int GetPuzzleLevelNo()
	{
		// packNo is treated as one-based and levelNo as zero-based: pack 2, level 4 gives 105. The
		// -1 defaults give -200.
		return( ( packNo - 1 ) * 100 + levelNo + 1 );
	}

	public string GetTypeText()
	{
		switch( sudokuType )
		{
		case SudokuType.Sudoku9x9:
			return( Globals.textManager.GetText( "CLASSIC" ) );

		case SudokuType.Sudoku6x6:
			return( Globals.textManager.GetText( "MINI" ) );

		case SudokuType.Wordoku:
			return( Globals.textManager.GetText( "WORDOKU" ) );

        case SudokuType.Killer:
            return(Globals.textManager.GetText("KILLER"));

        // An unmatched type is logged and falls through to the empty string.
        default:
			Globals.Log( "Warning: PuzzleSetup.GetTypeText(): Type not found" );
			break;
		}

		// nothing found, return empty string
		return( string.Empty );
	}

	public string GetDifficultyText()
	{
		switch( difficulty )
		{
		case Difficulty.Easiest:
			return( Globals.textManager.GetText( "DIFF EASIEST" ) );
						
		case Difficulty.Easier:
			return( Globals.textManager.GetText( "DIFF EASIER" ) );
						
		case Difficulty.Medium:
			return( Globals.textManager.GetText( "DIFF MEDIUM" ) );
						
		case Difficulty.Harder:
			return( Globals.textManager.GetText( "DIFF HARDER" ) );
						
		case Difficulty.Hardest:
			return( Globals.textManager.GetText( "DIFF HARDEST" ) );
						
		// Difficulty.None lands here, so it logs a warning and returns an empty label.
		default:
			Globals.Log( "Warning: PuzzleSetup.GetDifficultyText(): Diff not found" );
			break;
		}
		
		// nothing found, return empty string
		return( string.Empty );
	}
}
