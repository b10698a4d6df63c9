using UnityEngine;

/// <summary>
/// Keeps an object at a screen edge or corner: its local position becomes that point of the visible
/// area (centred on the parent) plus anchorOffset.
/// </summary>
public class GuiAnchor : MonoBehaviour
{
    public enum Anchor
    {
        UpperLeft, UpperCenter, UpperRight,
        MiddleLeft, MiddleCenter, MiddleRight,
        LowerLeft, LowerCenter, LowerRight
    }

    public Anchor anchor = Anchor.UpperCenter;
    public Vector2 anchorOffset;

    private void Awake()
    {
        // Listed so the admin can set every anchor up again after a resize.
        LanguageManager.ListGuiAnchor.Add(this);
    }

    private void Start()
    {
        Setup();
    }

    private void OnDestroy()
    {
        LanguageManager.ListGuiAnchor.Remove(this);
    }

    /// <summary>
    /// Applies the anchor for the current screen and offset.
    /// </summary>
    public void Setup()
    {
        if (Globals.norvitiaPlatform == null)
        {
            return;
        }

        // Column -1, 0, 1 is left, centre, right; row 1, 0, -1 is upper, middle, lower.
        int column = (int)anchor % 3 - 1;
        int row = 1 - (int)anchor / 3;
        float x = column * Globals.norvitiaPlatform.ScreenExtendsWidth / 2f + anchorOffset.x;
        float y = row * Globals.norvitiaPlatform.ScreenExtendsHeight / 2f + anchorOffset.y;
        transform.localPosition = new Vector3(x, y, transform.localPosition.z);
    }
}
