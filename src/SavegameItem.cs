/*
 * Pairs a savegame string id with a value of any type.
 */
using UnityEngine;

public class SavegameItem
{
    public string ID;
    public object Value;

    public SavegameItem(string theID, object theValue)
    {
        ID = theID;
        Value = theValue;
    }
}
