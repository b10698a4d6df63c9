using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Texts of the current language, read from Resources/Texts/&lt;code&gt;.txt: one KEY=text per line,
/// "\n" written as a backslash and n, lines starting with '#' are comments. Keys match without
/// regard to case. A key missing in the current language is taken from English.
/// </summary>
public class TextManager
{
    public const string TEXTS_FOLDER = "Texts/";
    public const string FALLBACK_LANGUAGE = "en";

    /// <summary>
    /// Every TextBehavior registers here in Awake, so a language change can reach them all.
    /// </summary>
    public static List<TextBehavior> ListLocalizeText = new List<TextBehavior>();

    private Dictionary<string, TextCoreItem> texts = new Dictionary<string, TextCoreItem>(StringComparer.OrdinalIgnoreCase);
    private Dictionary<string, TextCoreItem> fallbackTexts = new Dictionary<string, TextCoreItem>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// (Re)loads the texts of the language manager's current language.
    /// </summary>
    public void Refresh()
    {
        fallbackTexts = Load(FALLBACK_LANGUAGE);
        texts = Load(Globals.languageManager.GetCurrentLanguageString(-1));
    }

    /// <summary>
    /// Returns the key itself when no language has it.
    /// </summary>
    public string GetText(string id)
    {
        TextCoreItem item;
        if (texts.TryGetValue(id, out item) || fallbackTexts.TryGetValue(id, out item))
        {
            return item.text;
        }
        return id;
    }

    /// <summary>
    /// The text with extra appended, for example GetText("WIN TIME", " ") + clock.
    /// </summary>
    public string GetText(string id, string extra)
    {
        return GetText(id) + extra;
    }

    private static Dictionary<string, TextCoreItem> Load(string languageCode)
    {
        Dictionary<string, TextCoreItem> result = new Dictionary<string, TextCoreItem>(StringComparer.OrdinalIgnoreCase);
        TextAsset asset = Resources.Load(TEXTS_FOLDER + languageCode, typeof(TextAsset)) as TextAsset;
        if (asset == null)
        {
            return result;
        }

        foreach (string rawLine in asset.text.Split('\n'))
        {
            string line = rawLine.TrimEnd('\r');
            int split = line.IndexOf('=');
            if (line.StartsWith("#") || split <= 0)
            {
                continue;
            }

            TextCoreItem item = new TextCoreItem();
            item.ID = line.Substring(0, split).Trim();
            item.text = line.Substring(split + 1).Replace("\\n", "\n");
            result[item.ID] = item;
        }
        return result;
    }
}
