/*
 * Maps each cell of a 9x9 killer grid to its cage, and lists for each cage the ascending sets of
 * distinct digits 1 to 9 that match the cage's size and sum. GetCageId reads a cached table, so
 * UpdateCageIndices must run whenever cages change.
 */
using UnityEngine;
using System.Collections.Generic;

public class KillerPuzzle
{
	public List<Cage> cages;
	
	public void UpdateCageIndices()
	{
		for (int x=0; x<9; x++)
		{
			for (int y=0; y<9; y++)
			{
				// When a cell appears in several cages, the first in list order wins; a cell in
				// none stays null and GetCageId returns -1.
				cageIndex[x,y] = null;
				for (int i=0; i<cages.Count; i++)
				{
					
					for (int j=0; j<cages[i].cells.Count; j++)
					{
						if (cages[i].cells[j].x == x)
						{
							if (cages[i].cells[j].y == y)
							{
								cageIndex[x,y] = cages[i];
								break;
							}
						}
					}
					if (cageIndex[x,y] != null)
					{
						break;
					}
				}
			}
		}
	}
	
	private Cage[,] cageIndex = new Cage[9,9];

	public int GetCageId (int x, int y)
	{
		if (cageIndex[x,y] != null)
		{
			return cageIndex[x,y].id;
		}
		else
		{
			return -1;
		}
	}
	
	public int GetSum(int x, int y)
	{
		for (int i=0; i<cages.Count; i++)
		{
			// Only a cage's first cell reports its sum; other cells give 0.
			if (cages[i].cells[0].x == x)
			{
				if (cages[i].cells[0].y == y)
				{
					return cages[i].sum;
				}
			}		
		}
		
		return 0;
	}
	
	public void CalculateCombinations()
	{
		
		for (int killer_cage_id=0; killer_cage_id<cages.Count; killer_cage_id++)
		{
			cages[killer_cage_id].combinations = new List<int[]>();
			
			int len = cages[killer_cage_id].cells.Count;
			
			// Start with lowest possible values
			int[] thisCombination = new int[len];
			for (int i=0; i<thisCombination.Length; i++)
			{
				thisCombination[i] = i+1;
			}
			
			// Lower last value so we can incremenet it in the beginning of loop
			thisCombination[thisCombination.Length-1] --;
			
			// The last thisCombination is (highest number - array length)
			
			for (int i=thisCombination.Length-1; i>=0; i--)
			{
				thisCombination[i]++;
				
				// Slot i can hold at most 9 minus the slots after it, so a three-cell cage's first
				// slot peaks at 7 (7, 8, 9); past that the loop backs up one slot.
				if (thisCombination[i] > ( 9 - ((thisCombination.Length-1) - i)))
				{
					continue;
				}
				
				// Fill the lowest possible numbers after i
				while (i < thisCombination.Length-1)
				{
					i++;
					thisCombination[i] = thisCombination[i-1] + 1;
				}	
				
				// Offsets the loop's decrement so the next pass increments the last slot.
				i++;
				
				// Validate and save
				int sum = 0;
				for (int j=0; j<thisCombination.Length; j++)
				{
					sum += thisCombination[j];
				}
				
				if (sum == cages[killer_cage_id].sum)
				{
					cages[killer_cage_id].combinations.Add(thisCombination);
					// Cloning keeps the saved set from being changed by later increments.
					thisCombination = (int[])thisCombination.Clone();
				}
			}
		}
	}
}	
