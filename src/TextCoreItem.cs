/*
 * Pairs a text id with its text, both empty by default.
 */
using UnityEngine;

public class TextCoreItem
{
    public string ID = string.Empty;
    public string text = string.Empty;

    public TextCoreItem()
    {
    }
}
