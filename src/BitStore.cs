/*
 * Packs a growable set of boolean flags into 32-bit ints, with one list entry for every 32 flags,
 * each addressed by a flat bit number. SetBit grows the list as needed, GetBit reads anything past
 * the end as false, and a comma-separated save string round-trips the raw int words.
 */
using System;
using System.Collections.Generic;

public class BitStore
{
    #region f_Instance_Variables
    List<int> bits;
    const int BitSize = 32;
    #endregion

    #region Constructors
    /// <summary>
    /// Pre-sizes the list for bit numbers 0 to numberOfBits; for example, 100 gives 100/32 + 1 = 4
    /// words, which is 128 bits, all zero.
    /// </summary>
    public BitStore(int numberOfBits)
    {
        int index = this.GetIndex(numberOfBits);
        ++index;

        this.bits = new List<int>(index);
        for (int i = 0; i < index; ++i)
        {
            this.bits.Add(0);
        }
    }

    /// <summary>
    /// Leaves bits null; SetBit and LoadSaveString create the list on first use.
    /// </summary>
    public BitStore() {}
    #endregion

    #region Methods
    public void SetBit(int bit, bool value)
    {
        int index = this.GetIndex(bit);
        int localBit = bit % BitSize;

        if (this.bits == null)
            this.bits = new List<int>();

        // Appends zero words until the word at index exists; setting bit 70, for example, needs
        // word 2, bit 6.
        while (this.bits.Count < index + 1)
        {
            this.bits.Add(0);
        }

        if (value)
        {
            this.bits[index] |= (1 << localBit);
        }
        else
        {
            this.bits[index] &= ~(1 << localBit);
        }
    }

    public bool GetBit(int bit)
    {
        int index 		= this.GetIndex(bit);
        int localBit 	= bit % BitSize;

        if(this.bits == null || this.bits.Count < index+1)
        {
            return false;
        }

        return ((this.bits[ index ] & (1 << localBit)) != 0);
    }

    private int GetIndex(int bit)
    {
        return bit / BitSize;
    }

    /// <summary>
    /// Each word is written followed by a comma, so two words give "5,0,"; a word with bit 31 set
    /// shows as a negative number.
    /// </summary>
    public string GetSaveString()
    {
        string str = string.Empty;

        if(this.bits != null)
        {
            if (this.bits.Count > 0)
            {
                for (int i = 0; i < this.bits.Count; i++)
                {
                    str += this.bits[i] + ",";
                }
            }
        }

        return str;
    }

    public void LoadSaveString(string saveline)
    {
        if (Norvitia.kTools.IsValidString(saveline, 2))
        {
            // RemoveEmptyEntries drops the empty piece after the trailing comma; existing words
            // beyond the last entry are kept, not cleared.
            string[] entries = saveline.Split(new char[]{','}, StringSplitOptions.RemoveEmptyEntries);
            if (this.bits == null)
                this.bits = new List<int>();
            for (int i = 0; i < entries.Length; i++)
            {
                int val = Norvitia.kTools.TryParseInt(entries[i], -1);
                if (this.bits.Count < i + 1)
                    this.bits.Add(val);
                else
                    this.bits[i] = val;
            }
        }
    }
    #endregion
}
