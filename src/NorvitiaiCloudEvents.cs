using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

public class NorvitiaiCloudEvents : MonoBehaviour
{
    int shownPopupCount = 0;

    /// <summary>
    /// Acts only in "Scene Main" while the admin behavior exists.
    /// </summary>
    private void keyValueStoreDidChangeEvent(List<object> keys)
    {
        if (SceneManager.GetActiveScene().name == "Scene Main" && Globals.adminBehavior != null)
        {
            // When you start the game the first time it pulls the cloud data, so we don't need to tell the player anything.
            if (Globals.savegame != null && Globals.savegame.firstCloudSync)
            {
                // The first sync after start is consumed silently.
                Globals.savegame.firstCloudSync = false;
                return;
            }

            // Show popup when there is a cloud change
            if (Globals.popupMessageBehavior != null)
            {
                shownPopupCount++;
                // The counter keeps rising, so only the first four changes show a popup.
                if (shownPopupCount < 5)
                {
                    Globals.popupMessageBehavior.Show(Globals.textManager.GetText("CLOUD SYNCED"), string.Empty, false);
                }
            }
        }
    }

    private void ubiquityIdentityDidChangeEvent()
    {
        Debug.Log("ubiquityIdentityDidChangeEvent");
    }

    private void entitlementsMissingEvent()
    {
        Debug.Log("entitlementsMissingEvent");
    }
}
