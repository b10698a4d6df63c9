/*
 * Undo record for one cell: previous number, markup flags, step flags.
 */
using UnityEngine;

public class UndoItem
{
	public int x;
	public int y;
	public int previousNumber;
	public bool[] markups;
	public bool skip;
	public bool markupOnly;
	public bool lastStep = true;
}
