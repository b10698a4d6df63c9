/*
 * Manages an online account screen that links the local savegame to a remote server. It covers
 * registering with an email and a generated password, logging in, finding an account by device ID,
 * deleting or unlinking it, resetting progress, and syncing saves in both directions. Every server
 * call goes through SendRequest, which posts a form and starts WaitForResponse; that coroutine
 * hands the reply to ReceivedResponseCorrect, which splits it into fields and dispatches on the
 * request type echoed in field 0 to one ProcessResponse method. Account state (hasAccount, email,
 * id, did2, savenumber) lives in fields, is mirrored to NorvitiaSave under krxacc keys and is read
 * back in Start. Save sync asks for GetSavenumber first and fetches the full GetSave only when the
 * server number is newer.
 */
using DG.Tweening;
using Norvitia;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;

public class NorvitiaAccountsBehavior : NorvitiaMonoBehaviour
{
	[HideInInspector]
	public string email = string.Empty;

	[HideInInspector]
	public string userPwd = string.Empty;

	/// <summary>
	/// Only this object's name is used: it is encrypted and sent as the AccessKey field of every
	/// request.
	/// </summary>
	public GameObject accessObject;

	public tk2dSlicedSprite spriteBackgroundWaiting;

	public ProgressButton progress;

	public tk2dUITextInput inputRegisterEmail;

	public GameObject contentRegister;

	public GameObject contentLogin;

	public GameObject contentManage;

	public GameObject goTextAlreadyHaveAccount;

	public tk2dUITextInput inputRetrievePwdEmail;

	public tk2dUITextInput inputLoginEmail;

	public tk2dUITextInput inputLoginPassword;

	public tk2dTextMesh textAccountEmail;

	public tk2dTextMesh textConfirmYes;

	public tk2dTextMesh textConfirmNo;

	public tk2dTextMesh textConfirmQuestion;

	public GameObject subcontentRetrievePwd;

	public GameObject subcontentConfirmChoice;

	public GameObject subcontentDeleteAccount;

	public GameObject contentMainWindow;

	public GameObject goRefreshButton;

	public GameObject goForceSaveButton;

	public Transform transUpdatePopup;

	public tk2dTextMesh textUpdatePopup;

	/// <summary>
	/// Set from a refresh press until the result popup slides away or the get-save throttle rejects
	/// the call; while set, further refresh presses only log.
	/// </summary>
	private bool isInRefreshCall;

	/// <summary>
	/// Run by the Yes button of the confirm panel; assigned in ShowConfirmChoice.
	/// </summary>
	private Action OnConfirmChoice;

	/// <summary>
	/// One flag shared by all requests: set to IgnoreHttpErrors just before background sync sends,
	/// and reset to None after any reply, HTTP error or timeout.
	/// </summary>
	private NextAction nextAction;

	private Tweener tweenerWaitingFade;

	/// <summary>
	/// Last save number known from the server, or -1 before one is known. SetSave sends it, and
	/// GetSavenumber replies are compared against it.
	/// </summary>
	private int savenumber = -1;

	/// <summary>
	/// id and did2 are issued by the server; -1 means no linked account. The login and device-check
	/// handlers accept only values of 1 or more.
	/// </summary>
	private int id;

	private int did2;

	private string RequestURL = string.Empty;

	private string deviceID;

	public bool hasAccount
	{
		get;
		private set;
	}

	/// <summary>
	/// Invoked by ServerGetSave just before a request that passed the throttle is sent. It stays
	/// set until it is replaced or cleared by CloseAll, so it fires again on later syncs.
	/// </summary>
	public Action CallbackBeforeGameplayHasBeenFetched;

	/// <summary>
	/// Receives true after a downloaded save has been loaded, and false when a GetSave reply
	/// carries no usable save.
	/// </summary>
	public Action<bool> CallbackGameplayHasBeenFetched;

	/// <summary>
	/// Run when the user dismisses a server error box; any well-formed reply clears it.
	/// </summary>
	public Action CallbackOnServerError;

	/// <summary>
	/// A set-save is sent only when more than 60 s have passed since the stamp set by the last
	/// SetSave reply with code 1. Because the stamp starts at DateTime.MinValue, the first call
	/// always passes.
	/// </summary>
	private TimeSpan MinWaitBetweenSetSaveCalls = new TimeSpan(0, 0, 60);

	private DateTime timeLastSentSetSaveCall = DateTime.MinValue;

	/// <summary>
	/// A get-save needs more than 5 s since the stamp. Only GetSave and GetSavenumber replies set
	/// that stamp, so requests still waiting for an answer do not count.
	/// </summary>
	private TimeSpan MinWaitBetweenGetSaveCalls = new TimeSpan(0, 0, 5);

	private DateTime timeLastSentGetSaveCall = DateTime.MinValue;

	/// <summary>
	/// Stamped by every send. WaitForResponse measures its 25-second timeout from it, so the
	/// deadline always follows the newest request.
	/// </summary>
	public DateTime timeLastRequestSent
	{
		get;
		private set;
	}

	/// <summary>
	/// Type of the newest request; read only to choose the timeout message.
	/// </summary>
	private NorvitiaCommon.RequestType lastRequestSent;

	/// <summary>
	/// IgnoreHttpErrors stops ReceivedResponseError from showing a box for the current request.
	/// </summary>
	private enum NextAction
	{
		None,
		IgnoreHttpErrors
	}

	private void Awake()
	{
		// Registers the instance in Globals before any Start runs, so other components can reach
		// it during their own startup.
		Globals.norvitiaAccountsBehavior = this;
	}

	private void Start()
	{
		RequestURL = Globals.GetHttpsUrl(OnlineOptions.krxAccAddress);
		// Falls back to the built-in address when the configured one fails kTools.IsValidString
		// with a minimum of 3.
		if (!kTools.IsValidString(RequestURL, 3))
		{
			RequestURL = Globals.GetHttpsUrl("https://accounts.example/api/Accounts");
		}
		// The advertising ID serves as the device ID for account lookups. It may be null or short;
		// Init and SendRequest check its length before using it.
		deviceID = KxNativeLib.GetAdvertisingID();
		hasAccount = NorvitiaSave.GetBool("krxacc.hasAccount");
		if (hasAccount)
		{
			email = NorvitiaSave.GetString("krxacc.accEmail");
			id = NorvitiaSave.GetInt("krxacc.id", -1);
			did2 = NorvitiaSave.GetInt("krxacc.did2", -1);
			savenumber = NorvitiaSave.GetInt("krxacc.savenumber", -1);
			email = email.ToLower();
			// With a stored account, a save sync starts right away; the get-save stamp is still
			// DateTime.MinValue here, so the throttle lets this call through.
			ServerGetSave();
		}
	}

	public void Init()
	{
		// Disabled accounts end here silently. With no internet the user gets a message, and the
		// waiting overlay is faded out.
		if (OnlineOptions.krxAccEnabled == 0)
		{
			return;
		}
		if (!Globals.norvitiaPlatform.IsInternetAvailable())
		{
			Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("ACC NO INTERNET"));
			FadeOutWaiting();
			return;
		}
		hasAccount = NorvitiaSave.GetBool("krxacc.hasAccount");
		if (!hasAccount)
		{
			bool deletedThisDevice = NorvitiaSave.GetBool("krxacc.deletedThisDevice");
			// Asks the server whether this device already owns an account, unless the user
			// unlinked this device earlier or the ID is 3 characters or shorter; in those cases
			// the registration form is shown.
			if (!deletedThisDevice && deviceID != null && deviceID.Length > 3)
			{
				FadeInWaiting();
				ServerCheckDeviceIdForAccount(deviceID);
			}
			else
			{
				id = (did2 = -1);
				email = string.Empty;
				ShowRegisterScreen();
			}
		}
		else
		{
			ShowManageScreen();
			// Arms the refreshed banner before syncing. ServerGetSave runs the callback only if
			// its 5-second throttle passes.
			CallbackBeforeGameplayHasBeenFetched = PopupRefreshedAfterButtonPress;
			ServerGetSave();
		}
	}

	public void CloseAll()
	{
		contentLogin.SetActive(false);
		contentManage.SetActive(false);
		contentRegister.SetActive(false);
		subcontentConfirmChoice.SetActive(false);
		subcontentRetrievePwd.SetActive(false);
		goRefreshButton.SetActive(false);
		goForceSaveButton.SetActive(false);
		// Clearing the callback stops background syncs from popping the refreshed banner after the
		// screen is left.
		CallbackBeforeGameplayHasBeenFetched = null;
	}

	private void ButtonAlreadyHaveAccount()
	{
		// A valid email typed into the register field is carried over to the login field before
		// the panels swap.
		if (kTools.IsValidEmailAddress(inputRegisterEmail.Text))
		{
			inputLoginEmail.Text = inputRegisterEmail.Text;
		}
		contentRegister.SetActive(false);
		contentLogin.SetActive(true);
		goTextAlreadyHaveAccount.SetActive(false);
	}

	private void ButtonRetrievePwd()
	{
		subcontentRetrievePwd.SetActive(true);
		if (kTools.IsValidEmailAddress(inputLoginEmail.Text))
		{
			inputRetrievePwdEmail.Text = inputLoginEmail.Text;
		}
	}

	private void ButtonSubmitRetrievePwd()
	{
		if (kTools.IsValidEmailAddress(inputRetrievePwdEmail.Text))
		{
			ServerRetrievePwd(inputRetrievePwdEmail.Text.Trim());
			FadeInWaiting();
		}
		else
		{
			Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("ACC ENTER VALID EMAIL"));
		}
	}

	private void ButtonCancelResendPwd()
	{
		subcontentRetrievePwd.SetActive(false);
	}

	private void ButtonDeleteAccount()
	{
		subcontentDeleteAccount.SetActive(true);
	}

	private void ButtonResetProgress()
	{
		ShowConfirmChoice(Globals.textManager.GetText("ACC CONFIRM RESET SAVE"), Globals.textManager.GetText("ACC RESET YES"), ResetProgress, false);
	}

	private void ShowConfirmChoice(string questions, string yes, Action onConfirm, bool isDeleting)
	{
		textConfirmNo.text = Globals.textManager.GetText("ACC BTN CANCEL");
		textConfirmYes.text = yes;
		textConfirmQuestion.text = questions;
		OnConfirmChoice = onConfirm;
		subcontentConfirmChoice.SetActive(true);
	}

	/// <summary>
	/// ShowConfirmChoice must have run first; if OnConfirmChoice is still null, the call throws a
	/// NullReferenceException.
	/// </summary>
	private void ButtonConfirmChoiceYes()
	{
		subcontentConfirmChoice.SetActive(false);
		FadeInWaiting();
		OnConfirmChoice();
	}

	private void ButtonConfirmChoiceNo()
	{
		subcontentConfirmChoice.SetActive(false);
	}

	/// <summary>
	/// Deletes the account on the server after a Yes. ButtonDeleteAccount_Remove only unlinks this
	/// device.
	/// </summary>
	private void ButtonDeleteAccount_Delete()
	{
		Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.YES_NO, Globals.textManager.GetText("ACC CONFIRM DELETE"), Globals.textManager.GetText("YES"), Globals.textManager.GetText("NO"), delegate(MessageBoxBehaviour.MSGBOX_RESULT res)
		{
			if (res == MessageBoxBehaviour.MSGBOX_RESULT.CONFIRM)
			{
				ServerDeleteAccount();
			}
		});
	}

	private void ButtonDeleteAccount_Remove()
	{
		Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.YES_NO, Globals.textManager.GetText("ACC CONFIRM REMOVE"), Globals.textManager.GetText("YES"), Globals.textManager.GetText("NO"), delegate(MessageBoxBehaviour.MSGBOX_RESULT res)
		{
			if (res == MessageBoxBehaviour.MSGBOX_RESULT.CONFIRM)
			{
				RemoveAccountFromThisDevice();
			}
		});
	}

	private void ButtonDeleteAccount_Cancel()
	{
		subcontentDeleteAccount.SetActive(false);
	}

	/// <summary>
	/// Closes the innermost open panel, in this order: confirm panel, delete panel,
	/// retrieve-password panel, then login (which goes back to register). It returns false when it
	/// consumed the press and true when the caller should handle it.
	/// </summary>
	public bool OnBackButtonPressed()
	{
		if (subcontentConfirmChoice.activeSelf)
		{
			ButtonConfirmChoiceNo();
			return false;
		}
		if (subcontentDeleteAccount.activeSelf)
		{
			ButtonDeleteAccount_Cancel();
			return false;
		}
		if (contentLogin.activeSelf)
		{
			if (subcontentRetrievePwd.activeSelf)
			{
				subcontentRetrievePwd.SetActive(false);
			}
			else
			{
				contentLogin.SetActive(false);
				ShowRegisterScreen();
			}
			return false;
		}
		return true;
	}

	public void ServerCheckDeviceIdForAccount(string deviceId)
	{
		SendRequest(string.Empty, NorvitiaCommon.RequestType.CheckDeviceId, null, null, deviceId);
	}

	public void ServerDeleteAccount()
	{
		if (hasAccount)
		{
			SendRequest(string.Empty, NorvitiaCommon.RequestType.DeleteAccount);
		}
	}

	public void ServerResetProgress()
	{
		if (hasAccount)
		{
			SendRequest(string.Empty, NorvitiaCommon.RequestType.ResetProgress);
		}
	}

	private void ResetProgress()
	{
		ServerResetProgress();
	}

	/// <summary>
	/// With an advertising ID longer than 3 characters, the server unlinks the device and
	/// ProcessResponseRemoveDevice finishes the job. Without one, the link is dropped only locally:
	/// deletedThisDevice is stored, so Init later shows registration instead of a device lookup.
	/// The confirmation appears after a 1-second delay and then returns to the main menu.
	/// </summary>
	private void RemoveAccountFromThisDevice()
	{
		string advertisingID = KxNativeLib.GetAdvertisingID();
		if (kTools.IsValidString(advertisingID, 4))
		{
			ServerRemoveDevice(advertisingID);
		}
		else
		{
			hasAccount = false;
			NorvitiaSave.SetBool("krxacc.deletedThisDevice", true);
			NorvitiaSave.SetBool("krxacc.hasAccount", false);
			NorvitiaSave.SetString("krxacc.accEmail", string.Empty);
			NorvitiaSave.SetInt("krxacc.id", -1);
			NorvitiaSave.SetInt("krxacc.did2", -1);
			StartCoroutine(Globals.adminBehavior.DelayedCoroutine(delegate
			{
				Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("ACC REMOVED"), string.Empty, string.Empty, delegate
				{
					subcontentDeleteAccount.SetActive(false);
					Globals.menuAdminBehavior.StartTransition(MenuAdminBehavior.MenuType.Main);
				});
			}, AdminBehavior.DelayedActionType.Seconds, 1f));
		}
	}

	private void ServerRemoveDevice(string deviceID)
	{
		// Requires a linked account; otherwise nothing is sent and no overlay is shown.
		if (hasAccount)
		{
			FadeInWaiting();
			SendRequest(string.Empty, NorvitiaCommon.RequestType.RemoveDevice, null, null, deviceID);
		}
	}

	private void ButtonHelp()
	{
		Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.YES_NO, Globals.textManager.GetText("ACC HELP MSG"), Globals.textManager.GetText("YES"), Globals.textManager.GetText("NO"), delegate(MessageBoxBehaviour.MSGBOX_RESULT res)
		{
			if (res == MessageBoxBehaviour.MSGBOX_RESULT.CONFIRM)
			{
				Globals.adminBehavior.AnalyticsLogEvent("Clicked Link", "Norvitia Accounts Help");
				Application.OpenURL("http://www.support.example/accounts/faq.php");
			}
		});
	}

	private void ButtonForceSave()
	{
		if (hasAccount)
		{
			// Backdating the last set-save stamp by five minutes clears the 60-second gap checked
			// in ServerSetSave, so the next set-save request is sent at once.
			timeLastSentSetSaveCall = DateTime.Now.AddMinutes(-5.0);
			Globals.saveManager.Save(true);
			PopupForceSavedAfterButtonPress();
		}
	}

	/// <summary>
	/// The flag is cleared either when the popup's slide-out finishes or when ServerGetSave rejects
	/// the call under its throttle. A press while the flag is set only logs.
	/// </summary>
	private void ButtonRefresh()
	{
		if (hasAccount && !isInRefreshCall)
		{
			isInRefreshCall = true;
			FadeInWaiting();
			CallbackBeforeGameplayHasBeenFetched = PopupRefreshedAfterButtonPress;
			ServerGetSave();
		}
		else if (isInRefreshCall)
		{
			Debug.Log("Too fast");
		}
	}

	/// <summary>
	/// Runs as the pre-fetch callback, so it shows before the request is even sent. The banner
	/// slides to x=0 over 1.3 s, holds 2 s, slides to -750 over 1.2 s, then is parked at 750 and
	/// hidden. The refresh lock is lifted about 4.5 s after the press.
	/// </summary>
	private void PopupRefreshedAfterButtonPress()
	{
		FadeOutWaiting();
		textUpdatePopup.text = Globals.textManager.GetText("ACC UPD REFRESHED");
		textUpdatePopup.Commit();
		transUpdatePopup.gameObject.SetActive(true);
		Sequence s = DOTween.Sequence();
		s.Append(transUpdatePopup.DOLocalMoveX(0f, 1.3f).SetEase(Ease.OutBack));
		s.Append(transUpdatePopup.DOLocalMoveX(-750f, 1.2f).SetEase(Ease.InBack).SetDelay(2f)
			.OnComplete(delegate
			{
				transUpdatePopup.SetX(750f);
				transUpdatePopup.gameObject.SetActive(false);
				isInRefreshCall = false;
			}));
		s.Play();
	}

	private void PopupForceSavedAfterButtonPress()
	{
		textUpdatePopup.text = "Progress saved";
		textUpdatePopup.Commit();
		transUpdatePopup.gameObject.SetActive(true);
		Sequence s = DOTween.Sequence();
		s.Append(transUpdatePopup.DOLocalMoveX(0f, 1.3f).SetEase(Ease.OutBack));
		s.Append(transUpdatePopup.DOLocalMoveX(-750f, 1.2f).SetEase(Ease.InBack).SetDelay(2f)
			.OnComplete(delegate
			{
				transUpdatePopup.SetX(750f);
				transUpdatePopup.gameObject.SetActive(false);
				// Clears the refresh lock too, although force-save never sets it.
				isInRefreshCall = false;
			}));
		s.Play();
	}

	public void ShowLogin()
	{
		contentRegister.SetActive(false);
		contentLogin.SetActive(true);
		goTextAlreadyHaveAccount.SetActive(false);
	}

	private void ButtonSubmitLogin()
	{
		string loginEmail = inputLoginEmail.Text;
		if (loginEmail != null)
		{
			// Spaces are removed from both the email and the password before validation.
			loginEmail = loginEmail.Replace(" ", string.Empty);
		}
		string password = inputLoginPassword.Text;
		if (password != null)
		{
			password = password.Replace(" ", string.Empty);
		}
		if (!kTools.IsValidEmailAddress(loginEmail))
		{
			// Pulses the field to 1.12 scale: 8 yoyo half-loops of 0.3 s each, or four grow-shrink
			// cycles over 2.4 s.
			inputLoginEmail.transform.DOScale(Vector3.one * 1.12f, 0.3f).SetLoops(8, LoopType.Yoyo).SetEase(Ease.OutSine);
		}
		else if (password == null || password.Length < 5)
		{
			Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("ACC ENTER VALID PWD"));
		}
		else
		{
			// The normalized email is kept in the field and stored if login succeeds. The request
			// itself carries the space-stripped text as typed.
			email = loginEmail.Trim().ToLower().Replace(" ", string.Empty);
			ServerLoginWithPwd(loginEmail, password);
			FadeInWaiting();
		}
	}

	private void ButtonRegister()
	{
		if (inputRegisterEmail.Text == null || inputRegisterEmail.Text.Length == 0)
		{
			inputRegisterEmail.transform.DOScale(Vector3.one * 1.12f, 0.3f).SetLoops(8, LoopType.Yoyo).SetEase(Ease.OutSine);
		}
		else if (kTools.IsValidEmailAddress(inputRegisterEmail.Text))
		{
			// The confirmation text replaces # with the typed email; a Yes leads to
			// AnsweredEmailQuestion.
			Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.YES_NO, Globals.textManager.GetText("ACC ASK CORRECT EMAIL").Replace("#", inputRegisterEmail.Text), Globals.textManager.GetText("YES"), Globals.textManager.GetText("NO"), AnsweredEmailQuestion);
		}
		else
		{
			Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("ACC INVALID EMAIL"));
		}
	}

	private void AnsweredEmailQuestion(MessageBoxBehaviour.MSGBOX_RESULT res)
	{
		if (res == MessageBoxBehaviour.MSGBOX_RESULT.CONFIRM)
		{
			FadeInWaiting();
			email = inputRegisterEmail.Text.Trim().ToLower().Replace(" ", string.Empty);
			// The user never types a password when registering; one is generated here and sent
			// with the registration request.
			userPwd = GeneratePwd();
			ServerRegisterNewUser();
		}
	}

	/// <summary>
	/// Builds four letters that alternate vowel and consonant, starting with either kind. A word on
	/// VerifyPwd's list is rejected and the whole word is drawn again. A two-digit number from 10
	/// to 99 is then put before or after it. Example: start 1 gives consonant, vowel, consonant,
	/// vowel such as "tasi"; coin 1 and 57 give "tasi57", while coin 0 gives "57tasi".
	/// </summary>
	private string GeneratePwd()
	{
		string password = string.Empty;
		int letterIndex = RandomInt(0, 1);
		for (int i = 0; i < 4; i++)
		{
			password += ((letterIndex % 2 == 0) ? GenerateVowel() : GenerateConsonant());
			letterIndex++;
		}
		if (!VerifyPwd(password))
		{
			return GeneratePwd();
		}
		password = ((RandomInt(0, 1) != 1) ? (RandomInt(10, 99).ToString() + password) : (password + RandomInt(10, 99).ToString()));
		return password;
	}

	/// <summary>
	/// Draws a uniform integer in [min, max] from a cryptographic source by rejection sampling.
	/// Values at or above the largest multiple of the range are discarded so each remainder is
	/// equally likely. For 10..99, range is 90 and limit is 4294967220 (4294967295 minus its
	/// remainder 75), so only the top 75 raw values are redrawn. A new provider is created and
	/// disposed on each call.
	/// </summary>
	private static int RandomInt(int min, int max)
	{
		uint range = (uint)(max - min + 1);
		uint limit = uint.MaxValue - (uint.MaxValue % range);
		byte[] buffer = new byte[4];
		using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
		{
			uint value;
			do
			{
				rng.GetBytes(buffer);
				value = BitConverter.ToUInt32(buffer, 0);
			}
			while (value >= limit);
			return min + (int)(value % range);
		}
	}

	private bool VerifyPwd(string pwd)
	{
		// A whole-word match against this fixed list makes GeneratePwd start over; the comparison
		// is exact and case-sensitive.
		string[] bannedWords = new string[6]
		{
			"anal",
			"anus",
			"dago",
			"dego",
			"homo",
			"kike"
		};
		for (int i = 0; i < bannedWords.Length; i++)
		{
			if (pwd.Equals(bannedWords[i]))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Draws ASCII codes 97..121 ('a' to 'y') until one of a, e, i, o, u or y comes up. The
	/// starting space forces at least one draw.
	/// </summary>
	private char GenerateVowel()
	{
		char c = ' ';
		while (c != 'a' && c != 'e' && c != 'i' && c != 'o' && c != 'u' && c != 'y')
		{
			if (c != 'y' || RandomInt(0, 1) == 1)
			{
				c = (char)RandomInt(97, 121);
			}
		}
		return c;
	}

	/// <summary>
	/// Draws ASCII codes 97..122 ('a' to 'z') until the letter is none of a, e, i, o, u or y. The
	/// starting 'a' forces at least one draw.
	/// </summary>
	private char GenerateConsonant()
	{
		char result = 'a';
		while (result == 'a' || result == 'e' || result == 'i' || result == 'o' || result == 'u' || result == 'y')
		{
			result = (char)RandomInt(97, 122);
		}
		return result;
	}

	private void FadeInWaiting()
	{
		spriteBackgroundWaiting.gameObject.SetActive(true);
		progress.StartProgress(false);
		// Darkens the overlay to alpha 220 over 0.4 s; the tweener field is cleared once the fade
		// completes.
		tweenerWaitingFade = spriteBackgroundWaiting.DOColor(kTools.RGBA(36f, 36f, 36f, 220f), 0.4f);
		tweenerWaitingFade.OnComplete(delegate
		{
			tweenerWaitingFade = null;
		});
	}

	/// <summary>
	/// Stops the progress indicator at once, then waits one frame before fading the overlay to
	/// alpha 0 over 0.6 s and deactivating it. Several paths call it for the same reply (the
	/// handler and WaitForResponse), so it runs more than once per request.
	/// </summary>
	private void FadeOutWaiting()
	{
		progress.StopProgress();
		progress.DisableIndicator();
		StartCoroutine(Globals.adminBehavior.DelayedCoroutine(delegate
		{
			tweenerWaitingFade = spriteBackgroundWaiting.DOColor(kTools.RGBA(36f, 36f, 36f, 0f), 0.6f).OnComplete(delegate
			{
				spriteBackgroundWaiting.gameObject.SetActive(false);
				tweenerWaitingFade = null;
			});
		}, AdminBehavior.DelayedActionType.OneFrame));
	}

	public void ServerRetrievePwd(string theEmail)
	{
		SendRequest(string.Empty, NorvitiaCommon.RequestType.RetrievePwd, theEmail);
	}

	public void ServerLoginWithPwd(string theEmail, string thePwd)
	{
		SendRequest(string.Empty, NorvitiaCommon.RequestType.LoginWithPwd, theEmail, thePwd, deviceID);
	}

	public void ServerGetSave()
	{
		if (hasAccount)
		{
			// Sends only GetSavenumber; ProcessResponseSavenumber decides whether the full save is
			// fetched. A rejected call still hides the overlay and lifts the refresh lock so the
			// UI does not stay blocked.
			if (DateTime.Now - timeLastSentGetSaveCall > MinWaitBetweenGetSaveCalls)
			{
				if (CallbackBeforeGameplayHasBeenFetched != null)
				{
					CallbackBeforeGameplayHasBeenFetched();
				}
				// Sync failures are silent: the error box is suppressed until this request is
				// answered or times out.
				nextAction = NextAction.IgnoreHttpErrors;
				SendRequest(string.Empty, NorvitiaCommon.RequestType.GetSavenumber);
			}
			else
			{
				FadeOutWaiting();
				isInRefreshCall = false;
				Debug.Log("Torvadex Acc Get Save called too often");
			}
		}
	}

	public void ServerSetSave(string saveData)
	{
		if (!hasAccount)
		{
			return;
		}
		// Calls inside the 60-second gap are dropped, not queued; the save data is lost for this
		// call and only a later call resends.
		if (DateTime.Now - timeLastSentSetSaveCall > MinWaitBetweenSetSaveCalls)
		{
			nextAction = NextAction.IgnoreHttpErrors;
			SendRequest(saveData, NorvitiaCommon.RequestType.SetSave);
			return;
		}
		Debug.Log("Torvadex Acc Set Save called too often");
	}

	public void ServerRegisterNewUser()
	{
		SendRequest(string.Empty, NorvitiaCommon.RequestType.RegisterNewUser, null, null, deviceID);
	}

	private void InternalServerGetSave()
	{
		SendRequest(string.Empty, NorvitiaCommon.RequestType.GetSave);
	}

	private void SendRequest(string dataString, NorvitiaCommon.RequestType reqType, string theEmail = null, string thePwd = null, string deviceId = null)
	{
		if (OnlineOptions.krxAccEnabled == 0)
		{
			return;
		}
		if (!Globals.norvitiaPlatform.IsInternetAvailable())
		{
			if (Globals.menuAdminBehavior.currentMenu == MenuAdminBehavior.MenuType.NorvitiaAccounts)
			{
				Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("ACC NO INTERNET"));
			}
			FadeOutWaiting();
			return;
		}
		if (theEmail == null)
		{
			// A missing email argument is filled from the stored email, normalized the same way as
			// user input.
			theEmail = email.Trim().ToLower().Replace(" ", string.Empty);
		}
		if (thePwd == null)
		{
			thePwd = userPwd;
		}
		WWWForm form = new WWWForm();
		// A null payload stops here, after the internet check, without sending anything.
		if (dataString == null)
		{
			return;
		}
		form.AddField("ReqType", (int)reqType);
		form.AddField("ReqData", dataString);
		// Every request carries the request type, payload, game ID, id, did2 and access key; the
		// following fields depend on the type.
		form.AddField("Gid", "YOUR_GAME_ID");
		form.AddField("Pid", id);
		form.AddField("Did2", did2);
		form.AddField("AccessKey", kEncryption.Encrypt(accessObject.name, 'e'));
		if (reqType == NorvitiaCommon.RequestType.SetSave)
		{
			// Only SetSave sends the local save number.
			form.AddField("SNumber", savenumber);
			Debug.Log("Added savenumber: " + savenumber);
		}
		if (reqType == NorvitiaCommon.RequestType.LoginWithPwd || reqType == NorvitiaCommon.RequestType.RegisterNewUser || reqType == NorvitiaCommon.RequestType.RetrievePwd)
		{
			// Email goes with login, register and retrieve; the password only with login and
			// register. Each value is encrypted with its own key character.
			form.AddField("Email", kEncryption.Encrypt(theEmail, 'x'));
		}
		if (reqType == NorvitiaCommon.RequestType.LoginWithPwd || reqType == NorvitiaCommon.RequestType.RegisterNewUser)
		{
			form.AddField("Pwd", kEncryption.Encrypt(thePwd, 'I'));
		}
		if (reqType == NorvitiaCommon.RequestType.CheckDeviceId || reqType == NorvitiaCommon.RequestType.RegisterNewUser || reqType == NorvitiaCommon.RequestType.LoginWithPwd || reqType == NorvitiaCommon.RequestType.RemoveDevice)
		{
			// An ID of 3 characters or shorter is replaced by an encrypted "0", so the field is
			// always present for these request types.
			if (deviceId != null && deviceId.Length > 3)
			{
				form.AddField("DeviceID", kEncryption.Encrypt(deviceId, 'U'));
			}
			else
			{
				form.AddField("DeviceID", kEncryption.Encrypt("0", 'U'));
			}
		}
		WWW www = new WWW(RequestURL, form);
		// Stamping time and type before the coroutine starts gives WaitForResponse its timeout
		// base and message choice.
		timeLastRequestSent = DateTime.Now;
		lastRequestSent = reqType;
		StartCoroutine(WaitForResponse(www));
		Debug.Log("Request sent: " + reqType);
	}

	/// <summary>
	/// Polls every 0.15 s. On completion it reads text and error before disposing the request, then
	/// routes to the error or success path and fades the overlay. After 25 s since the newest send,
	/// it disposes the request, resets nextAction and shows a timeout box only for registration or
	/// login; other requests time out silently.
	/// </summary>
	private IEnumerator WaitForResponse(WWW www)
	{
		TimeSpan timeout = new TimeSpan(0, 0, 25);
		while (true)
		{
			if (www != null && www.isDone)
			{
				string text = www.text;
				string error = www.error;
				www.Dispose();
				www = null;
				if (error != null)
				{
					ReceivedResponseError(error);
				}
				else
				{
					ReceivedResponseCorrect(text);
				}
				FadeOutWaiting();
				break;
			}
			if (DateTime.Now - timeLastRequestSent > timeout)
			{
				if (www != null)
				{
					www.Dispose();
					www = null;
				}
				FadeOutWaiting();
				nextAction = NextAction.None;
				if (lastRequestSent == NorvitiaCommon.RequestType.RegisterNewUser)
				{
					Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("ACC CREATE TIMEOUT"));
				}
				else if (lastRequestSent == NorvitiaCommon.RequestType.LoginWithPwd)
				{
					Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("ACC LOGIN TIMEOUT"));
				}
				break;
			}
			yield return new WaitForSeconds(0.15f);
		}
	}

	private void ReceivedResponseError(string error)
	{
		// The message box is shown only for foreground requests, and only if the flag is still
		// unchanged since the send. The flag is reset afterwards in every case.
		if (nextAction != NextAction.IgnoreHttpErrors)
		{
			Debug.Log("ReceivedResponseError: '" + error + "'");
			Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("ACC SERVER ERROR"), string.Empty, string.Empty, delegate
			{
				if (CallbackOnServerError != null)
				{
					CallbackOnServerError();
				}
			});
		}
		nextAction = NextAction.None;
	}

	/// <summary>
	/// Naive field splitter rather than a real JSON parser: all square brackets and double quotes
	/// are removed and the rest is split on commas. Example: [3,1,"abc"] gives "3", "1", "abc".
	/// </summary>
	private ArrayList ParseJson(string jsontext)
	{
		try
		{
			ArrayList fields = new ArrayList();
			jsontext = jsontext.Replace("[", string.Empty).Replace("]", string.Empty);
			jsontext = jsontext.Replace("\"", string.Empty);
			string[] parts = jsontext.Split(',');
			for (int i = 0; i < parts.Length; i++)
			{
				fields.Add(parts[i]);
			}
			return fields;
		}
		catch
		{
			return null;
		}
	}

	private void ReceivedResponseCorrect(string text)
	{
		// Any well-formed reply clears the pending error callback, even if the reply itself
		// reports a failure.
		CallbackOnServerError = null;
		ArrayList fields = ParseJson(text);
		if (fields != null && fields.Count > 0)
		{
			// Field 0 holds the request type; unparsable text maps to 0. Field 1 holds the return
			// code; it stays -1 when absent and becomes -100 when unparsable.
			NorvitiaCommon.RequestType requestType = (NorvitiaCommon.RequestType)kTools.TryParseInt(fields[0].ToString(), 0);
			int returnCode = -1;
			if (fields.Count >= 2)
			{
				returnCode = kTools.TryParseInt(fields[1].ToString(), -100);
			}
			switch (requestType)
			{
			case NorvitiaCommon.RequestType.CheckDeviceId:
				ProcessResponseCheckDeviceId(fields, returnCode);
				break;
			case NorvitiaCommon.RequestType.DeleteAccount:
				ProcessResponseDeleteAccount(fields, returnCode);
				break;
			case NorvitiaCommon.RequestType.GetSave:
				ProcessResponseGetSave(fields, returnCode);
				break;
			case NorvitiaCommon.RequestType.GetSavenumber:
				ProcessResponseSavenumber(fields, returnCode);
				break;
			case NorvitiaCommon.RequestType.LoginWithPwd:
				ProcessResponseLoginWithPwd(fields, returnCode);
				break;
			case NorvitiaCommon.RequestType.None:
				NorvitiaExceptionHandler.Instance.CrashLog("ReceivedResponseCorrect() Received www.text not handled because Request Type is NONE: " + text);
				Debug.Log("Received www.text not handled because Request Type is NONE: " + text);
				break;
			case NorvitiaCommon.RequestType.RegisterNewUser:
				ProcessResponseRegisterNewUser(fields, returnCode);
				break;
			case NorvitiaCommon.RequestType.RemoveDevice:
				ProcessResponseRemoveDevice(fields, returnCode);
				break;
			case NorvitiaCommon.RequestType.ResetProgress:
				ProcessResponseResetProgress(fields, returnCode);
				break;
			case NorvitiaCommon.RequestType.RetrievePwd:
				ProcessResponseRetrieve(fields, returnCode);
				break;
			case NorvitiaCommon.RequestType.SetSave:
				ProcessResponseSetSave(fields, returnCode);
				break;
			default:
				NorvitiaExceptionHandler.Instance.CrashLog("ReceivedResponseCorrect() Received www.text not handled: " + text);
				Debug.Log("Received www.text not handled: " + text);
				break;
			}
			Debug.Log("Received: " + requestType + ", " + returnCode);
		}
		else
		{
			NorvitiaExceptionHandler.Instance.CrashLog("Error decoding the www.text: " + ((text != null) ? text : "null"));
			Debug.Log("Error decoding the www.text: " + ((text != null) ? text : "null"));
		}
		nextAction = NextAction.None;
	}

	/// <summary>
	/// Code 0 (no such email) keeps the retrieve panel open for another try. Any other code closes
	/// it, and code 1 also copies the email into the login field.
	/// </summary>
	private void ProcessResponseRetrieve(ArrayList list, int returnCode)
	{
		FadeOutWaiting();
		if (returnCode == 0)
		{
			Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("ACC RETRIEVE NOT FOUND"));
		}
		else if (returnCode == 1)
		{
			Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("ACC RETRIEVE MAIL SENT"));
		}
		else
		{
			Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("ACC RETRIEVE ERROR"));
		}
		if (returnCode != 0)
		{
			subcontentRetrievePwd.SetActive(false);
			if (returnCode == 1)
			{
				inputLoginEmail.Text = inputRetrievePwdEmail.Text;
			}
		}
	}

	private void ProcessResponseLoginWithPwd(ArrayList list, int returnCode)
	{
		// Code 0 means not found, -1 means a wrong password, and any other negative code is a
		// server error. A positive code is trusted only if fields 2 and 3 parse to ids of at least
		// 1; otherwise it is downgraded to -2.
		if (returnCode == 0)
		{
			Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("ACC LOGIN NOT FOUND"));
		}
		else if (returnCode == -1)
		{
			Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("ACC LOGIN NOT CORRECT"));
		}
		else if (returnCode < 0)
		{
			Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("ACC SERVER ERROR"));
		}
		else
		{
			id = kTools.TryParseInt(list[2].ToString(), -1);
			did2 = kTools.TryParseInt(list[3].ToString(), -1);
			if (id >= 1 && did2 >= 1)
			{
				hasAccount = true;
				NorvitiaSave.SetBool("krxacc.deletedThisDevice", false);
				NorvitiaSave.SetBool("krxacc.hasAccount", hasAccount);
				NorvitiaSave.SetString("krxacc.accEmail", email);
				NorvitiaSave.SetInt("krxacc.id", id);
				NorvitiaSave.SetInt("krxacc.did2", did2);
			}
			else
			{
				returnCode = -2;
			}
		}
		// Only exactly 1 opens the manage screen. Any other outcome resets id, did2 and email in
		// memory.
		if (returnCode == 1)
		{
			contentLogin.SetActive(false);
			ShowManageScreen();
			// The local number is reset to 0 before the full save is fetched, so the number in the
			// GetSave reply replaces it.
			savenumber = 0;
			InternalServerGetSave();
		}
		else
		{
			id = (did2 = -1);
			email = string.Empty;
		}
	}

	private void ShowManageScreen()
	{
		textAccountEmail.text = Globals.textManager.GetText("ACC YOUR EMAIL").Replace("#", email);
		contentManage.SetActive(true);
		goRefreshButton.SetActive(true);
		goForceSaveButton.SetActive(true);
	}

	private void ShowRegisterScreen()
	{
		contentRegister.SetActive(true);
		goTextAlreadyHaveAccount.SetActive(true);
	}

	private void ProcessResponseCheckDeviceId(ArrayList list, int returnCode)
	{
		FadeOutWaiting();
		if (returnCode == 1)
		{
			// On code 1, fields 2 and 3 carry the ids and field 4 the encrypted email. A failed
			// decrypt is ignored and email keeps its previous value. An undecodable or invalid
			// email becomes empty, but the account is still linked when both ids are at least 1.
			id = kTools.TryParseInt(list[2].ToString(), -1);
			did2 = kTools.TryParseInt(list[3].ToString(), -1);
			if (list[4] != null)
			{
				string encryptedEmail = list[4].ToString();
				if (encryptedEmail.Length > 1)
				{
					try
					{
						email = kEncryption.Decrypt(encryptedEmail, 'x');
					}
					catch
					{
					}
				}
			}
			if (id >= 1 && did2 >= 1)
			{
				if (!kTools.IsValidEmailAddress(email))
				{
					email = string.Empty;
				}
				hasAccount = true;
				NorvitiaSave.SetBool("krxacc.deletedThisDevice", false);
				NorvitiaSave.SetBool("krxacc.hasAccount", hasAccount);
				NorvitiaSave.SetString("krxacc.accEmail", email);
				NorvitiaSave.SetInt("krxacc.id", id);
				NorvitiaSave.SetInt("krxacc.did2", did2);
			}
			else
			{
				returnCode = -2;
			}
		}
		// A match links the account and downloads its save directly. No match (or bad ids) clears
		// the in-memory account and shows registration.
		if (returnCode == 1)
		{
			contentRegister.SetActive(false);
			ShowManageScreen();
			savenumber = 0;
			InternalServerGetSave();
		}
		else
		{
			id = (did2 = -1);
			email = string.Empty;
			ShowRegisterScreen();
		}
		nextAction = NextAction.None;
	}

	private void ProcessResponseDeleteAccount(ArrayList list, int returnCode)
	{
		FadeOutWaiting();
		switch (returnCode)
		{
		// Unlike removing the device, this leaves deletedThisDevice untouched, so a later Init on
		// this device asks the server by device ID again.
		case 1:
			hasAccount = false;
			NorvitiaSave.SetBool("krxacc.hasAccount", false);
			NorvitiaSave.SetString("krxacc.accEmail", string.Empty);
			NorvitiaSave.SetInt("krxacc.id", -1);
			NorvitiaSave.SetInt("krxacc.did2", -1);
			Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("ACC DELETED"), string.Empty, string.Empty, delegate
			{
				subcontentDeleteAccount.SetActive(false);
				Globals.menuAdminBehavior.StartTransition(MenuAdminBehavior.MenuType.Main);
			});
			break;
		case 0:
		default:
			Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("ACC NOT DELETED"));
			break;
		}
	}

	private void ProcessResponseRemoveDevice(ArrayList list, int returnCode)
	{
		FadeOutWaiting();
		switch (returnCode)
		{
		case 1:
			hasAccount = false;
			// Marks this device as unlinked so Init skips the device-ID lookup and shows
			// registration.
			NorvitiaSave.SetBool("krxacc.deletedThisDevice", true);
			NorvitiaSave.SetBool("krxacc.hasAccount", false);
			NorvitiaSave.SetString("krxacc.accEmail", string.Empty);
			NorvitiaSave.SetInt("krxacc.id", -1);
			NorvitiaSave.SetInt("krxacc.did2", -1);
			Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("ACC REMOVED"), string.Empty, string.Empty, delegate
			{
				subcontentDeleteAccount.SetActive(false);
				Globals.menuAdminBehavior.StartTransition(MenuAdminBehavior.MenuType.Main);
			});
			break;
		case 0:
		default:
			Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("ACC NOT REMOVED"));
			break;
		}
	}

	private void ProcessResponseResetProgress(ArrayList list, int returnCode)
	{
		FadeOutWaiting();
		switch (returnCode)
		{
		// Codes 1 and 2 both count as success. The savegame is wiped and replaced by a new one,
		// and the in-memory account keys are written back right after the clear. Items are then
		// saved, reloaded from local storage and saved again.
		case 1:
		case 2:
			Globals.saveManager.ClearSavegameItems();
			Globals.savegame = new Savegame();
			NorvitiaSave.SetBool("krxacc.hasAccount", hasAccount);
			NorvitiaSave.SetString("krxacc.accEmail", email);
			NorvitiaSave.SetInt("krxacc.id", id);
			NorvitiaSave.SetInt("krxacc.did2", did2);
			NorvitiaSave.SetInt("krxacc.savenumber", savenumber);
			Globals.saveManager.SaveItems(false);
			Globals.saveManager.Load(NorvitiaSave.SaveType.Local);
			Globals.saveManager.Save(false);
			Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("ACC SAVE RESET"));
			break;
		case 0:
		default:
			Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("ACC SAVE NOT RESET"));
			break;
		}
	}

	private void ProcessResponseGetSave(ArrayList list, int returnCode)
	{
		FadeOutWaiting();
		// Needs code 1 with a save in field 2 and a save number in field 3. The throttle stamp is
		// set on code 1 even if the data turns out too short.
		if (returnCode == 1 && list[2] != null)
		{
			timeLastSentGetSaveCall = DateTime.Now;
			string saveData = list[2].ToString();
			int serverSavenumber = kTools.TryParseInt(list[3].ToString(), -1);
			// Data of 10 characters or fewer counts as no save. Usable data is written to
			// PlayerPrefs key "k.save" and loaded from there; the save number is updated only when
			// it is above 0.
			if (saveData != null && saveData.Length > 10)
			{
				PlayerPrefs.SetString("k.save", saveData);
				if (serverSavenumber > 0)
				{
					NorvitiaSave.SetInt("krxacc.savenumber", serverSavenumber);
					savenumber = serverSavenumber;
				}
				Globals.saveManager.Load(NorvitiaSave.SaveType.NorvitiaAccounts);
				if (CallbackGameplayHasBeenFetched != null)
				{
					CallbackGameplayHasBeenFetched(true);
				}
				return;
			}
		}
		if (CallbackGameplayHasBeenFetched != null)
		{
			CallbackGameplayHasBeenFetched(false);
		}
	}

	private void ProcessResponseSavenumber(ArrayList list, int returnCode)
	{
		// Here the return code is the server's save number. If it is higher than the local one the
		// full save is fetched (local 7, server 9 fetches); otherwise only the throttle stamp is
		// set (server 7 does nothing more).
		if (returnCode >= 0)
		{
			if (returnCode > savenumber)
			{
				InternalServerGetSave();
			}
			else
			{
				timeLastSentGetSaveCall = DateTime.Now;
			}
		}
		else if (returnCode == -2)
		{
			NorvitiaSave.SetBool("krxacc.hasAccount", false);
			NorvitiaSave.SetString("krxacc.accEmail", string.Empty);
			NorvitiaSave.SetInt("krxacc.id", -1);
			NorvitiaSave.SetInt("krxacc.did2", -1);
			id = (did2 = -1);
			hasAccount = false;
			email = string.Empty;
			if (contentMainWindow.activeSelf)
			{
				contentManage.SetActive(false);
				ShowRegisterScreen();
				goRefreshButton.SetActive(false);
				goForceSaveButton.SetActive(false);
			}
		}
	}

	private void ProcessResponseSetSave(ArrayList list, int returnCode)
	{
		if (returnCode != 1)
		{
			return;
		}
		// A code-1 reply carries the new save number in field 2. The throttle stamp is set even if
		// it fails to parse, and the number and local save are stored only when it is 0 or more.
		int serverSavenumber = kTools.TryParseInt(list[2].ToString(), -1);
		timeLastSentSetSaveCall = DateTime.Now;
		if (serverSavenumber >= 0)
		{
			savenumber = serverSavenumber;
			NorvitiaSave.SetInt("krxacc.savenumber", serverSavenumber);
			Globals.saveManager.Save(false);
		}
		else
		{
			returnCode = -1;
		}
	}

	private void ProcessResponseRegisterNewUser(ArrayList list, int returnCode)
	{
		// Field 2 and field 3 hold the new ids. Here an id of 0 is accepted, while a negative or
		// unparsable id turns the result into -101.
		if (returnCode == 1)
		{
			id = kTools.TryParseInt(list[2].ToString(), -1);
			did2 = kTools.TryParseInt(list[3].ToString(), -1);
		}
		if (returnCode == 1)
		{
			if (id < 0 || did2 < 0)
			{
				returnCode = -101;
			}
		}
		switch (returnCode)
		{
		case 1:
			hasAccount = true;
			NorvitiaSave.SetBool("krxacc.deletedThisDevice", false);
			NorvitiaSave.SetBool("krxacc.hasAccount", hasAccount);
			NorvitiaSave.SetString("krxacc.accEmail", email);
			NorvitiaSave.SetInt("krxacc.id", id);
			NorvitiaSave.SetInt("krxacc.did2", did2);
			contentRegister.SetActive(false);
			Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("ACC REGISTERED MSG"));
			ShowManageScreen();
			break;
		// Code 0 means the email is already registered: the user is moved to the login form with
		// the email filled in.
		case 0:
			Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("ACC REGISTER EXISTS"));
			contentRegister.SetActive(false);
			ShowLogin();
			inputLoginEmail.Text = inputRegisterEmail.Text;
			break;
		case -1:
			Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("ACC REGISTER ERROR"));
			break;
		case -101:
		case -100:
		default:
			Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("ACC REGISTER ERROR"));
			break;
		}
	}
}
