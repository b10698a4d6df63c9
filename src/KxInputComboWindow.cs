/*
 * Forwards UI pointer drags to gameBehavior.OnDrag while the Gameplay menu is shown and the puzzle
 * isn't won, tagging each drag with a phase.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class KxInputComboWindow : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler 
{
    public enum DRAG_STATE
    {
        START,
        UPDATE,
        END
    }
    DRAG_STATE	dragState	;

	public void OnDrag(PointerEventData eventData)
    {
        if(Globals.menuAdminBehavior.currentMenu == MenuAdminBehavior.MenuType.Gameplay && Globals.gameBehavior.puzzleIsWon == false) {
            Globals.gameBehavior.OnDrag(eventData.position, eventData.delta, dragState);
        }
        // Switching after forwarding lets the first drag after a press arrive as START and later
        // ones as UPDATE.
        dragState	= DRAG_STATE.UPDATE	;
	}

    public void OnPointerDown(PointerEventData eventData)
    {
        dragState = DRAG_STATE.START;
    }
    public void OnPointerUp(PointerEventData eventData)
    {
        // END is only forwarded if a drag was under way, so a plain tap sends nothing.
        if (eventData.dragging == true)
        {
            if (Globals.menuAdminBehavior.currentMenu == MenuAdminBehavior.MenuType.Gameplay && Globals.gameBehavior.puzzleIsWon == false) {
                Globals.gameBehavior.OnDrag(eventData.position, eventData.delta, KxInputComboWindow.DRAG_STATE.END);
            }
        }
        dragState = DRAG_STATE.END;
    }
}
