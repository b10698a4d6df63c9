/*
 * Grid state: sizes plus original, current, correct and markup arrays; numberCount multiplies the
 * region's width and height.
 */
using UnityEngine;

public class CurrentPuzzle {
	
	public int width;
	public int height;
	public int regionWidth;
	public int regionHeight;
	
	public int[,] original;
	public int[,] current;
	public int[,] correct;
	public int[,,] markup;

	public bool[,] wasMarkupChanged;

	public int numberCount
	{
		get
		{
			return (regionHeight * regionWidth);
		}
	}
}
