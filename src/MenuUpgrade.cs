/*
 * Upgrade screen for the single "pack1" item. Entering sets the price text, the restore button and
 * an optional code button from the platform and online options. ButtonUpgrade and PurchasePremium
 * start a store purchase, or open a web page on desktop builds. PurchaseWasSuccessful and
 * FinishThePurchase are the public completion steps that unlock content and reset progress state.
 * A keyboard code containing OnlineOptions.code counts as a restored purchase.
 */
using UnityEngine;
using System.Collections.Generic;
using Norvitia;
using System;

public class MenuUpgrade : MenuBaseBehavior
{	
    public tk2dTextMesh textUpgradeMessage;
    public ProgressButton progressIcon;
    public tk2dTextMesh textTrialMinutes;
    public Transform transButtonCode;
    public GuiAnchor anchorButtonRestore;
    public GameObject goButtonRestore;
    public GameObject goUpgradeVersion;
    public GameObject goWebVersion;
    public GameObject goButtonUpgrade;
    public GameObject goBenefit1;
    public GameObject goUnderground;

    [HideInInspector]
    public bool isNag;
    [HideInInspector]
	public bool wasFullscreen;
    [HideInInspector]
    public bool attemptingPurchase;
    [HideInInspector]
    private bool didFinishPurchase;
    private TouchScreenKeyboard keyboard;

	public override void OnBackButtonPressed()
	{
        if (Globals.messageBoxBehavior.isActive)
            return;

        Globals.menuAdminBehavior.StartTransition (MenuAdminBehavior.MenuType.Upgrade, MenuAdminBehavior.MenuType.Main, 0f, false);
	}
	
	public override void OnMenuButtonPressed()
	{
        if (Globals.messageBoxBehavior.isActive)
            return;
	}
	
	private void ButtonBack()
	{
		OnBackButtonPressed();
	}

    private void ButtonCode()
    {        
        OpenKeyboard();
    }

    public void OpenKeyboard()
    {
            // The localized "ENTER CODE" text is passed as the keyboard's initial text.
            keyboard = TouchScreenKeyboard.Open(Globals.textManager.GetText("ENTER CODE", " "), TouchScreenKeyboardType.Default, false, false, false, false, string.Empty);
    }

    void Update()
    {
        if (keyboard != null)
        {
            if (keyboard.done)
            {
                string tekst = keyboard.text.ToLower().Replace(" ", string.Empty).Trim();
                // A valid code unlocks as a restore, so no thanks box or analytics run. Progress
                // state is reset, and the code message is shown, or a localized fallback when
                // IsValidString rejects it; OK returns to Main.
                if (IsValid(tekst))
                {
                    PurchaseWasSuccessful(true);

                    FinishThePurchase();

                    String message = OnlineOptions.codeMessage;
                    if (!Norvitia.kTools.IsValidString(message, 2))
                        message = Globals.textManager.GetText("VALID CODE", string.Empty);

                    Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, message, Globals.textManager.GetText("OK", string.Empty), string.Empty, (e) =>
                        {
                            Globals.menuAdminBehavior.StartTransition(MenuAdminBehavior.MenuType.Main, 0f);
                        }, null, false);
                }
                else if(keyboard.wasCanceled == false)
                {
                    Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("WRONG CODE", string.Empty), Globals.textManager.GetText("OK", string.Empty), string.Empty, null, null, false);
                }
                keyboard = null;
            }
        }
    }

    public void ButtonRestore()
    {
        if (NorvitiaPlatform.IsDesktopBuild())
        {
        }
        else
        {
            // Shows the spinner before asking the store to restore; desktop builds do nothing
            // here.
            progressIcon.StartProgress(false);
            NorvitiaIapSystem.Instance.RestoreItems();
        }
    }
	

	
	public override void OnTransitionToStart(MenuAdminBehavior.MenuType from, MenuAdminBehavior.MenuType to)
	{        
        textTrialMinutes.text = string.Empty;
        textTrialMinutes.Commit();

        bool shouldDebugUpgrade = true;

        goButtonRestore.SetActive(false);

        if (NorvitiaPlatform.platformType == NorvitiaPlatform.PlatformType.GooglePlay || NorvitiaPlatform.platformType == NorvitiaPlatform.PlatformType.MacAppStore)
        {
            goButtonRestore.SetActive(true);
        }

        if (NorvitiaPlatform.platformType == NorvitiaPlatform.PlatformType.AmazonUnderground)
        {
            textUpgradeMessage.text = Globals.textManager.GetText("BENEFIT 6 UNDERGROUND", string.Empty).Replace("#", "2.99 USD");
            textUpgradeMessage.maxChars = textUpgradeMessage.text.Length;
            textUpgradeMessage.Commit();
            goBenefit1.SetActive(false);
            goButtonUpgrade.SetActive(false);
            goUnderground.SetActive(true);
        }
        else if (shouldDebugUpgrade)
        {
            // Uses the store's localized price for "pack1", falling back to "$2.99" when none is
            // returned. maxChars is set to the text length so the tk2d mesh has room for the whole
            // string.
            String price = NorvitiaIapSystem.Instance.GetItemPrice("pack1");
            if (String.IsNullOrEmpty(price))
                price = "$2.99";
            textUpgradeMessage.text = Globals.textManager.GetText("BENEFIT 6", string.Empty).Replace("#", price);
            textUpgradeMessage.maxChars = textUpgradeMessage.text.Length;
            textUpgradeMessage.Commit();
        }
        else
        {
            if(NorvitiaPlatform.platformType == NorvitiaPlatform.PlatformType.Web)
            {
                goUpgradeVersion.SetActive(false);
                goWebVersion.SetActive(true);
            }
            else
            {
                textUpgradeMessage.text = Globals.textManager.GetText("BENEFIT 6", string.Empty).Replace("#", "$2.99");
                textUpgradeMessage.maxChars = textUpgradeMessage.text.Length;
                textUpgradeMessage.Commit();
            }
        }
        
        // When the online code passes IsValidString(…, 3), the code button is shown and the
        // restore button shifts 160 units left to make room; otherwise the restore button is
        // centred.
        if(Norvitia.kTools.IsValidString(OnlineOptions.code, 3))
        {
            anchorButtonRestore.anchorOffset.x = -160f;
            transButtonCode.gameObject.SetActive(true);
        }
        else
        {
            anchorButtonRestore.anchorOffset.x = 0f;
            transButtonCode.gameObject.SetActive(false);
        }
	}

    /// <summary>
    /// Substring match, so "xabcx" passes when the online code is "abc".
    /// </summary>
    private bool IsValid(string key)
    {
        if (key.Contains(OnlineOptions.code))
        {
            return true;
        }
        return false;
    }

	private void ButtonUpgrade()
	{
        if (NorvitiaPlatform.IsDesktopBuild())
        {
            // Leaves fullscreen so the opened browser page is visible; the lower-cased platform
            // name is the URL query.
            if (Screen.fullScreen == true)
                Screen.fullScreen = false;
            Application.OpenURL("http://www.norvitia.example/sudokuepic/?" + NorvitiaPlatform.platformType.ToString().ToLower());
        }
        else
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("INTERNET UNAVAILABLE", string.Empty), Globals.textManager.GetText("OK", string.Empty), string.Empty, null, null, false);
                return;
            }

            if (!attemptingPurchase)
            {
                Debug.Log("Attempting purchase.");
                attemptingPurchase = true;
                // On Web no spinner is started; other platforms show it until FinishThePurchase.
                if(NorvitiaPlatform.platformType != NorvitiaPlatform.PlatformType.Web)
                    progressIcon.StartProgress(false);
                NorvitiaIapSystem.Instance.BuyItem("pack1");
            }
        }
	}

    public void PurchaseWasSuccessful(bool restoring)
    {
        didFinishPurchase = true;

        if (Globals.adminBehavior != null)
            Globals.adminBehavior.UnlockPurchase();
        
        // Only a real purchase shows thanks and logs analytics; restores and valid codes just
        // unlock.
        if (!restoring)
        {
            Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("THANKS FOR YOUR PURCHASE", string.Empty), Globals.textManager.GetText("ok", string.Empty), string.Empty, MessageBoxPurchasedReply, null, false);
            Globals.adminBehavior.AnalyticsLogEvent("Purchased Pack", "pack1");
            try {
                // Days since install come from integer-coded dates; any exception here is
                // swallowed so analytics cannot stop the purchase flow.
                Globals.adminBehavior.AnalyticsLogEventWithParameters("Purchase Done After Days", new Dictionary<string, object> {{"Days", Globals.GetIntDateAsDateTime (Globals.GetTodaysDateAsInt ()).Subtract (Globals.GetIntDateAsDateTime (Globals.savegame.installDate)).Days}});
            }
            catch (Exception e) {}
        }
    }

    /// <summary>
    /// Stops and hides the spinner and clears both flags, which lets a new purchase start.
    /// </summary>
    public void FinishThePurchase()
    {
            progressIcon.StopProgress();
            progressIcon.DisableIndicator();

        if (didFinishPurchase)
            didFinishPurchase = false;

        attemptingPurchase = false;
    }

        
    /// <summary>
    /// Same flow as ButtonUpgrade, except the spinner starts on every platform and a lower-case
    /// text key is used.
    /// </summary>
    public void PurchasePremium()
    {
        if (NorvitiaPlatform.IsDesktopBuild())
        {
            if (Screen.fullScreen == true)
                Screen.fullScreen = false;
            Application.OpenURL("http://www.norvitia.example/sudokuepic/?" + NorvitiaPlatform.platformType.ToString().ToLower());
        }
        else
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("internet unavailable", string.Empty), Globals.textManager.GetText("OK", string.Empty), string.Empty, null, null, false);
                return;
            }

            if (!attemptingPurchase)
            {
                Debug.Log("Attempting purchase.");
                attemptingPurchase = true;
                progressIcon.StartProgress(false);
                NorvitiaIapSystem.Instance.BuyItem("pack1");
            }
        }
    }

    public void MessageBoxPurchasedReply(MessageBoxBehaviour.MSGBOX_RESULT result)
    {
        // Closing the thanks box returns to the main menu.
        Globals.menuAdminBehavior.StartTransition(MenuAdminBehavior.MenuType.Main, 0f);
    }

    public void MessageBoxKeyReply(MessageBoxBehaviour.MSGBOX_RESULT result)
    {

    }
}
