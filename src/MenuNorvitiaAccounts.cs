/*
 * Hosts the accounts behaviour as a menu screen. Arriving sets its server-error callback to return
 * to Settings and then calls Init, and leaving closes all its views. Back returns to Settings only
 * when the behaviour's own back handler returns true.
 */
using UnityEngine;
using System;

public class MenuNorvitiaAccounts : MenuBaseBehavior
{
	public override void OnBackButtonPressed()
	{
        if (Globals.messageBoxBehavior.isActive)
            return;
		if(Globals.norvitiaAccountsBehavior.OnBackButtonPressed())
         Globals.menuAdminBehavior.StartTransition (MenuAdminBehavior.MenuType.NorvitiaAccounts, MenuAdminBehavior.MenuType.Settings, 0f, false);
	}
	
	public override void OnMenuButtonPressed()
	{
        if (Globals.messageBoxBehavior.isActive)
            return;
	}
	
	public override void OnTransitionFromStart(MenuAdminBehavior.MenuType from, MenuAdminBehavior.MenuType to)
	{
		Globals.norvitiaAccountsBehavior.CloseAll();
	}

    public override void OnTransitionToStart(MenuAdminBehavior.MenuType from, MenuAdminBehavior.MenuType to)
    {
    }

    public override void OnTransitionToEnd(MenuAdminBehavior.MenuType from, MenuAdminBehavior.MenuType to)
    {
        // Assigned before Init, so the callback is already in place once Init starts.
        Globals.norvitiaAccountsBehavior.CallbackOnServerError = new Action(() =>
            {
                Globals.menuAdminBehavior.StartTransition(MenuAdminBehavior.MenuType.NorvitiaAccounts, MenuAdminBehavior.MenuType.Settings, 0f, false);
            });
        Globals.norvitiaAccountsBehavior.Init();
    }
}
