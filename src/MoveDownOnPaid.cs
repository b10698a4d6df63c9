using UnityEngine;

public class MoveDownOnPaid : MonoBehaviour 
{
    public Transform trans;
    public GuiAnchor guiAnchor;
    public float moveAmount = 100;

    /// <summary>
    /// Runs only once, so a premium status that changes later is not applied.
    /// </summary>
    private void Start()
    {
        if (trans == null) trans = transform;    
        DoUpdate();
    }

    private void DoUpdate()
    {
        // Move down if paid version
        if (Globals.norvitiaPlatform.IsPremiumVersion() == true)
        {
            if (guiAnchor != null)
            {
                
                // The anchor's y grows upwards, so this moves down as well, for example y 20 becomes
                // -80 with the default 100.
                guiAnchor.anchorOffset = new Vector2(guiAnchor.anchorOffset.x, guiAnchor.anchorOffset.y - moveAmount);
            }
            else
            {
                trans.SetY(trans.localPosition.y - moveAmount);
            }
        }
    }
}
