/*
 * Turns pointer input into taps and long presses: a press held one second sends one long press at
 * its start point, and its click on release is then dropped.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class KxInput : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
{
    Vector2 posPointerDown = Vector2.zero;
    bool isPointerDown;
    bool didLongClick;
    float timePointerDown;

    public void Update()
    {
        if (isPointerDown && !didLongClick)
        {
            timePointerDown += Time.deltaTime;
            // Fires once, since didLongClick stops the timer afterwards.
            if (timePointerDown >= 1f)
            {
                didLongClick = true;
                Globals.gameBehavior.OnLongPress(posPointerDown);
            }
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.dragging) return;
        if (didLongClick) return;

        // Taps only reach the game during gameplay and before the puzzle is won.
        if (Globals.menuAdminBehavior.currentMenu == MenuAdminBehavior.MenuType.Gameplay
            && !Globals.gameBehavior.puzzleIsWon)
        {
            Globals.gameBehavior.OnTap(eventData.position);
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // A new press resets both, so its click can count as a tap again.
        timePointerDown = 0;
        didLongClick = false;

        isPointerDown = true;
        posPointerDown = eventData.position;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        isPointerDown = false;
    }
}
