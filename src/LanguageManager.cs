using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The 15 languages (ids as the settings flags number them) and the current one. The first language
/// is the saved one, else the system language, else English; a change is stored in the save and
/// re-localises every text on screen and the goal descriptions.
/// </summary>
public class LanguageManager
{
    public const int ENGLISH = 1;

    /// <summary>
    /// stringName is the language code: the text file's name and the key of promo images in the feed.
    /// </summary>
    private static readonly LanguageData[] languages =
    {
        new LanguageData(1, "English", "en"),
        new LanguageData(2, "Norsk", "no"),
        new LanguageData(3, "Dansk", "da"),
        new LanguageData(4, "Suomi", "fi"),
        new LanguageData(5, "Svenska", "sv"),
        new LanguageData(6, "Deutsch", "de"),
        new LanguageData(7, "Français", "fr"),
        new LanguageData(8, "Italiano", "it"),
        new LanguageData(9, "Español", "es"),
        new LanguageData(10, "Português", "pt"),
        new LanguageData(11, "Русский", "ru"),
        new LanguageData(12, "日本語", "ja"),
        new LanguageData(13, "中文", "zh"),
        new LanguageData(14, "Nederlands", "nl"),
        new LanguageData(15, "한국어", "ko"),
    };

    /// <summary>
    /// The engine's system language names, in the order of the ids above.
    /// </summary>
    private static readonly string[] systemLanguageNames =
    {
        "English", "Norwegian", "Danish", "Finnish", "Swedish", "German", "French", "Italian",
        "Spanish", "Portuguese", "Russian", "Japanese", "Chinese", "Dutch", "Korean"
    };

    /// <summary>
    /// Every GuiAnchor registers here in Awake, which may come before this manager exists.
    /// </summary>
    public static List<GuiAnchor> ListGuiAnchor = new List<GuiAnchor>();

    public int currentLangId { get; private set; }

    public IEnumerable<GuiAnchor> listGuiAnchor { get { return ListGuiAnchor; } }

    public LanguageManager()
    {
        currentLangId = ENGLISH;
        if (GetLanguage(Globals.savegame.langId) != null)
        {
            currentLangId = Globals.savegame.langId;
        }
        else
        {
            string system = Application.systemLanguage.ToString();
            for (int i = 0; i < systemLanguageNames.Length; i++)
            {
                if (system.StartsWith(systemLanguageNames[i]))
                {
                    currentLangId = languages[i].langID;
                }
            }
        }
        Globals.savegame.langId = currentLangId;
    }

    /// <summary>
    /// id -1 (or any unknown id) means the current language.
    /// </summary>
    public string GetCurrentLanguageString(int id)
    {
        return (GetLanguage(id) ?? GetLanguage(currentLangId)).stringName;
    }

    public string GetLanguageNativeName(int id)
    {
        return (GetLanguage(id) ?? GetLanguage(currentLangId)).nativeName;
    }

    public void SelectNextLanguage()
    {
        SetLanguage(currentLangId % languages.Length + 1);
    }

    public void SelectPrevLanguage()
    {
        SetLanguage((currentLangId + languages.Length - 2) % languages.Length + 1);
    }

    /// <summary>
    /// Sets every registered text again from the current texts.
    /// </summary>
    public void UpdateLanguageFields()
    {
        foreach (TextBehavior textBehavior in TextManager.ListLocalizeText)
        {
            if (textBehavior != null)
            {
                textBehavior.SetLocalizedText();
            }
        }
    }

    private void SetLanguage(int id)
    {
        int previousId = currentLangId;
        currentLangId = id;
        Globals.savegame.langId = id;

        Globals.textManager.Refresh();
        UpdateLanguageFields();
        if (Globals.goalBehavior != null)
        {
            Globals.goalBehavior.OnLanguageChanged(previousId, id);
        }
    }

    private static LanguageData GetLanguage(int id)
    {
        return (id >= 1 && id <= languages.Length) ? languages[id - 1] : null;
    }
}
