/*
 * Holds one cage of cells with its target sum, a random display colour and its candidate
 * combinations, and answers queries about the digits placed in it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Cage
{
    public Color color = new Color(Norvitia.kTools.Random(0, 255) / 255f, Norvitia.kTools.Random(0, 255) / 255f, Norvitia.kTools.Random(0, 255) / 255f);
    public List<CageCell> cells;
    public int id;
    public int sum;
    public List<int[]> combinations;
    public KillerSumBehavior sumObject;

    public int GetRemainingSum()
    {
        int sumInt = 0;
        for (int c = 0; c < this.cells.Count; c++)
        {
            // For example, a sum of 15 with cells holding 4 and 7 leaves 4.
            sumInt += Norvitia.kTools.TryParseInt(this.cells[c].cellValue, 0);
        }
        return this.sum - sumInt;
    }

    public bool CombinationsContains(int number)
    {
        // combinations must be non-null here; every entry of every array is scanned.
        for (int i = 0; i < combinations.Count; i++)
            foreach (int j in combinations[i])
            {
                if (j == number)
                    return true;
            }
        return false;
    }

    public bool CheckContainsNumber(int number)
    {
        if (this.cells != null)
        {
            // Zero never matches, and a null cells list returns false.
            if (number != 0)
            {
                for (int a = 0; a < this.cells.Count; a++)
                {
                    if (number == this.cells[a].cellValueInt)
                        return true;
                }
            }
        }
        return false;
    }
}
