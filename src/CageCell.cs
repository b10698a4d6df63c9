/*
 * Grid position of one cage cell; each property read asks the game behaviour for that cell's
 * current number.
 */
using UnityEngine;

public struct CageCell
{
	public int x;
	public int y;
	
	public CageCell (int thex, int they)
	{
		x = thex;
		y = they;
	}
	
	public string cellValue
	{
		get
		{
			return Globals.gameBehavior.CellNumberGetNumber(x, y);
		}
	}
	
	public int cellValueInt
	{
		get
		{
			return Globals.gameBehavior.CellNumberGetNumberInt(x, y);
		}
	}
}
