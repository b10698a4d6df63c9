/*
 * Holds a language's numeric id plus its native name and string name.
 */
using UnityEngine;

public class LanguageData
{
    public string nativeName;
    public string stringName;
    public int langID;

    /// <summary>
    /// Leaves all fields at their defaults.
    /// </summary>
    public LanguageData()
    {
    }

    public LanguageData(int id, string theNativeName, string theStringName)
    {
        langID = id;
        nativeName = theNativeName;
        stringName = theStringName;
    }
}
