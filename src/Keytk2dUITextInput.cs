using UnityEngine;

/// <summary>
/// Text field of the TEXT message box. Focus opens the on-screen keyboard; what is typed there
/// becomes Text and shows in the label.
/// </summary>
public class Keytk2dUITextInput : MonoBehaviour
{
    public tk2dTextMesh inputLabel;
    /// <summary>
    /// The kind of text asked for: a code (isKey) or a name (isName). Codes are typed without
    /// autocorrection.
    /// </summary>
    public bool isKey;
    public bool isName;
    public bool isSelected;

    private string text = string.Empty;
    private TouchScreenKeyboard keyboard;

    public string Text
    {
        get { return text; }
        set
        {
            text = (value == null) ? string.Empty : value;
            if (inputLabel != null)
            {
                inputLabel.text = text;
                inputLabel.Commit();
            }
        }
    }

    /// <summary>
    /// Selects the field and opens the keyboard on its current text, unless it is selected already.
    /// </summary>
    public void SetFocus()
    {
        if (isSelected)
        {
            return;
        }
        isSelected = true;
        keyboard = TouchScreenKeyboard.Open(text, TouchScreenKeyboardType.Default, !isKey, false, false, false, string.Empty);
    }

    private void Update()
    {
        if (keyboard == null)
        {
            return;
        }
        if (keyboard.text != text)
        {
            Text = keyboard.text;
        }
        if (keyboard.done)
        {
            keyboard = null;
            isSelected = false;
        }
    }
}
