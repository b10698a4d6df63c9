// Stand-in for the native device library (advertising id): a GUID made on first call and kept in
// PlayerPrefs under "kxnative.adid", so it stays the same for one data folder.
using System;
using UnityEngine;

public static class KxNativeLib
{
    public const string PrefsKey = "kxnative.adid";

    public static string GetAdvertisingID()
    {
        string id = PlayerPrefs.GetString(PrefsKey, string.Empty);
        if (string.IsNullOrEmpty(id))
        {
            id = Guid.NewGuid().ToString();
            PlayerPrefs.SetString(PrefsKey, id);
            PlayerPrefs.Save();
        }
        return id;
    }
}
