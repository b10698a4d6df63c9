/*
 * Localizes a text mesh: Awake registers the component in a shared list and Start fetches its text
 * by id; the onLocalize callback can change tempText before it is written.
 */
using UnityEngine;

public class TextBehavior : MonoBehaviour
{
    public string TextID;
    public OnLocalize onLocalize;
    private tk2dTextMesh textMesh;
    [HideInInspector]
    public string tempText = string.Empty;

    private void Awake()
    {
        TextManager.ListLocalizeText.Add(this);
        textMesh = GetComponent<tk2dTextMesh>();
    }

    private void Start()
    {
        SetLocalizedText();
    }

    public void SetLocalizedText()
    {
        tempText = Globals.textManager.GetText(TextID);
        
		if (onLocalize != null)
        {
    		onLocalize(this);
        }
		
		if (textMesh != null)
        {
    		textMesh.text = tempText;
            // Sizes the mesh to the text's length.
            textMesh.maxChars = textMesh.text.Length;
    		textMesh.Commit();
        }
    }
}
