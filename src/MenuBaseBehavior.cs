using UnityEngine;

/// <summary>
/// Base of every menu screen. MenuAdminBehavior calls these on the current menu; the defaults do
/// nothing.
/// </summary>
public class MenuBaseBehavior : NorvitiaMonoBehaviour
{
    public virtual void OnBackButtonPressed() { }
    public virtual void OnMenuButtonPressed() { }

    public virtual void OnTransitionToStart(MenuAdminBehavior.MenuType from, MenuAdminBehavior.MenuType to) { }
    public virtual void OnTransitionToEnd(MenuAdminBehavior.MenuType from, MenuAdminBehavior.MenuType to) { }
    public virtual void OnTransitionFromStart(MenuAdminBehavior.MenuType from, MenuAdminBehavior.MenuType to) { }
    public virtual void OnTransitionFromEnd(MenuAdminBehavior.MenuType from, MenuAdminBehavior.MenuType to) { }
}
