/*
 * Holds a letter array and a number array for wordoku play.
 */
using UnityEngine;

public class WordokuGameData
{
	public char[] letters;
	public int[] numbers;
}
