/*
 * Darkens a sliced sprite while pressed: the press saves its color and darkens it via a delayed
 * coroutine, and the release cancels that coroutine and restores the saved color.
 */
using UnityEngine;

public class NorvitiaButtonEffects : NorvitiaMonoBehaviour 
{
    public StyleType styleType;
    private tk2dSlicedSprite theSprite;
    private Color prevColorTouchHold;


    public enum StyleType { ColorDecrease }

    private void Awake() 
    {
        theSprite = GetComponent<tk2dSlicedSprite>();
    }

    private void OnMouseDown() 
    {
        if (theSprite == null) return;

        prevColorTouchHold = theSprite.color;
        StartCoroutine(Globals.adminBehavior.DelayedCoroutine(() => 
        {
            switch (styleType)
            {
                case StyleType.ColorDecrease:
                    // Scales all four channels, alpha included, to 70 percent, so white 1,1,1,1
                    // becomes 0.7 each.
                    theSprite.color *= 0.7f;
                    break;
            }
        }, AdminBehavior.DelayedActionType.OneFrame));
    }

    private void OnMouseUp()
    {
        if (theSprite == null) return;

        // A release before the delayed darkening cancels it.
        StopAllCoroutines();
        switch (styleType)
        {
            case StyleType.ColorDecrease:
                theSprite.color = prevColorTouchHold;
                break;
        }
    }
}
