using System;
using System.Globalization;

/// <summary>
/// Key/value access to the save lists of Globals.saveManager. Set* writes the Local list, the one
/// NorvitiaSaveManager.SaveItems stores. Get* with SaveType.Local reads only the Local list; with
/// another save type the Local value and that type's value are combined by the OverwriteWith rule
/// (or the merge function), and a value present on one side only is used as it is. A key missing
/// on both sides returns the default.
/// </summary>
public class NorvitiaSave
{
    public enum SaveType
    {
        Local,
        Cloud,
        NorvitiaAccounts
    }

    /// <summary>
    /// CurrentSavetype takes the asked type's value; Highest/Lowest keep the larger/smaller one
    /// (for bools true beats false with Highest and false beats true with Lowest).
    /// </summary>
    public enum OverwriteWith
    {
        CurrentSavetype,
        Highest,
        Lowest
    }

    public static void SetBool(string key, bool value)
    {
        Set(key, value);
    }

    public static void SetInt(string key, int value)
    {
        Set(key, value);
    }

    public static void SetFloat(string key, float value)
    {
        Set(key, value);
    }

    public static void SetString(string key, string value)
    {
        Set(key, value);
    }

    public static bool GetBool(string key, bool def = false, SaveType saveType = SaveType.Local, OverwriteWith overwrite = OverwriteWith.CurrentSavetype)
    {
        return Get(key, def, saveType, (local, other) => overwrite == OverwriteWith.Highest ? local || other : overwrite == OverwriteWith.Lowest ? local && other : other);
    }

    public static int GetInt(string key, int def, SaveType saveType = SaveType.Local, OverwriteWith overwrite = OverwriteWith.CurrentSavetype)
    {
        return Get(key, def, saveType, (local, other) => overwrite == OverwriteWith.Highest ? Math.Max(local, other) : overwrite == OverwriteWith.Lowest ? Math.Min(local, other) : other);
    }

    public static float GetFloat(string key, float def, SaveType saveType)
    {
        return Get(key, def, saveType, (local, other) => other);
    }

    public static string GetString(string key, string def = "", SaveType saveType = SaveType.Local)
    {
        return Get(key, def, saveType, (local, other) => other);
    }

    /// <summary>
    /// merge(localValue, otherValue) builds the result when both sides hold the key.
    /// </summary>
    public static string GetString(string key, string def, SaveType saveType, Func<string, string, string> merge)
    {
        return Get(key, def, saveType, merge);
    }

    private static void Set(string key, object value)
    {
        Globals.saveManager.AddSavegameItem(new SavegameItem(key, value), SaveType.Local);
    }

    private static T Get<T>(string key, T def, SaveType saveType, Func<T, T, T> combine)
    {
        T local;
        T other;
        bool hasLocal = TryRead(key, SaveType.Local, out local);
        if (saveType == SaveType.Local || !TryRead(key, saveType, out other))
        {
            return hasLocal ? local : def;
        }
        return hasLocal ? combine(local, other) : other;
    }

    /// <summary>
    /// Values parsed from JSON arrive as double, bool or string; a null or unconvertible value
    /// counts as missing.
    /// </summary>
    private static bool TryRead<T>(string key, SaveType saveType, out T value)
    {
        value = default(T);
        SavegameItem item = Globals.saveManager.GetSavegameItem(key, saveType);
        if (item == null || item.Value == null)
        {
            return false;
        }
        try
        {
            value = (T)Convert.ChangeType(item.Value, typeof(T), CultureInfo.InvariantCulture);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
