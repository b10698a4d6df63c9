/*
 * A modal message box that reconfigures one shared set of buttons and labels on each Show call,
 * scales its contents in over a fading black backdrop, and reports the player's choice through
 * OnComplete. The button handlers call Hide, which shrinks the contents and, only when that tween
 * ends, deactivates the box, parks it off-screen and clears isActive. stayOpen makes Hide ignore
 * every call that is not forced. Update adds keyboard shortcuts for the TEXT and OK types. The
 * "yes" rating path opens a review page and hides the box only when the application resumes.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class MessageBoxBehaviour : MonoBehaviour
{
	public enum MSGBOX_RESULT
	{
		CONFIRM				= 1,
		CANCEL,
	}

	public enum MSGBOX_TYPE
	{
		OK					= 1,
		YES_NO,
		RATE,
		TEXT,
	}
	
    public MSGBOX_TYPE MsgBoxType               = MSGBOX_TYPE.OK;
	public MSGBOX_RESULT MsgBoxResult			= MSGBOX_RESULT.CANCEL;

	public const float RATE_WAIT_TIME			= 5f;

	// Visuals
	public GameObject GoButtonConfirm;
	public GameObject GoButtonCancel;
	public GameObject GoButtonOK;
	public GameObject GoRate;
	public GameObject GoTextInput;

	public Transform transMessageBox;
	public Transform transBlackBack;
	public Transform transContents;
	public tk2dSlicedSprite spriteBlackBack;
	public tk2dTextMesh textMessage;

	public tk2dTextMesh LabelButtonConfirm;
	public tk2dTextMesh LabelButtonCancel;
	public tk2dTextMesh LabelButtonOK;
	public tk2dTextMesh LabelMessageRate;
	public tk2dTextMesh LabelTextCursor;

	public Keytk2dUITextInput TextInput;

    /// <summary>
    /// Set true by Show, but only set false inside Hide's completion callback, so it stays true for
    /// the 0.2 seconds of the closing animation.
    /// </summary>
    [HideInInspector] public bool isActive;

	/// <summary>
	/// The blinking text cursor. Auto-kill is off, so OnCompleteTweenCursor can Restart it forever.
	/// Each TEXT Show kills it and builds a new one.
	/// </summary>
	public Sequence TweenTextCursor;

	// Delegates
	public Action<MSGBOX_RESULT> OnComplete;
	/// <summary>
	/// Show overwrites this and OnComplete on every call, so passing null removes the callbacks
	/// left by an earlier box.
	/// </summary>
	public Action OnClickedOusideButtons;

	/// <summary>
	/// Set by ButtonRateYes and consumed by OnApplicationPause once the application comes back to
	/// the foreground.
	/// </summary>
	bool ratingWaitingForReturn;
	bool stayOpen;

	/// <summary>
	/// OK and YES_NO replace empty button strings with localised text, but TEXT uses the strings
	/// exactly as given. Calling Show while the box is already visible swaps the contents without
	/// replaying the open animation.
	/// </summary>
	public void Show( MSGBOX_TYPE theType, string message, string buttonOKConfirm = "", string buttonCancel = "", Action<MSGBOX_RESULT> doOnComplete = null, Action onClickedOutsideButtons = null, bool dontCloseOnClick = false )
	{
		// A box still closing finishes closing first, so its end does not hide this one.
		this.transContents.DOComplete();
		this.MsgBoxType							= theType;
		this.OnComplete							= doOnComplete;
		this.OnClickedOusideButtons				= onClickedOutsideButtons;
		this.stayOpen							= dontCloseOnClick;

		// Set the contents of the message box
		this.textMessage.text					= message;
		this.textMessage.Commit();

		// We're active now
		this.isActive							= true;

		// Change the buttons depending on the type of message box we want
		switch( this.MsgBoxType )
		{
			case MSGBOX_TYPE.OK					:
            	if( buttonOKConfirm.Length == 0 )
	            	buttonOKConfirm				= Globals.textManager.GetText( "OK", string.Empty );
				this.LabelButtonOK.text			= buttonOKConfirm;
				// maxChars is sized to the string so the mesh can show all of it. For example,
				// "Continue" gives 8.
				this.LabelButtonOK.maxChars		= buttonOKConfirm.Length;
				this.LabelButtonOK.Commit();

				if( this.GoRate != null )
				{
                	this.GoRate.SetActive( false );
				}
                this.GoButtonConfirm.SetActive( false );
                this.GoButtonCancel.SetActive(  false );
                this.GoButtonOK.SetActive(      true );
				if( this.GoTextInput != null )
				{
                	this.GoTextInput.SetActive( false );
				}
			break;


			case MSGBOX_TYPE.YES_NO				:
            	if( buttonOKConfirm.Length == 0 )
	            	buttonOKConfirm				= Globals.textManager.GetText( "YES", string.Empty );
            	if( buttonCancel.Length == 0 )
	            	buttonCancel				= Globals.textManager.GetText( "NO", string.Empty );
				this.LabelButtonConfirm.text	= buttonOKConfirm;
				this.LabelButtonConfirm.maxChars= buttonOKConfirm.Length;
				this.LabelButtonConfirm.Commit();

				this.LabelButtonCancel.text		= buttonCancel;
				this.LabelButtonCancel.maxChars	= buttonCancel.Length;
				this.LabelButtonCancel.Commit();

				if( this.GoRate != null )
				{
					this.GoRate.SetActive( false );
				}
                this.GoButtonConfirm.SetActive( true );
                this.GoButtonCancel.SetActive(  true );
                this.GoButtonOK.SetActive(      false );
				if( this.GoTextInput != null )
				{
                	this.GoTextInput.SetActive( false );
				}
			break;

			case MSGBOX_TYPE.RATE		:
				if( this.GoRate != null )
				{
                	this.GoRate.SetActive( true );
				}
                this.GoButtonConfirm.SetActive( false );
                this.GoButtonCancel.SetActive( false );
                this.GoButtonOK.SetActive( false );
				if( this.GoTextInput != null )
				{
                	this.GoTextInput.SetActive( false );
				}
			break;

			case MSGBOX_TYPE.TEXT		:
				this.LabelButtonConfirm.text	= buttonOKConfirm;
				this.LabelButtonConfirm.maxChars= buttonOKConfirm.Length;
				this.LabelButtonConfirm.Commit();
				this.LabelButtonCancel.text		= buttonCancel;
				this.LabelButtonCancel.maxChars	= buttonCancel.Length;
				this.LabelButtonCancel.Commit();

				// The field is cleared on every open, so a TEXT box never shows the previous
				// entry.
				this.TextInput.isKey			= false;
				this.TextInput.isName			= true;
				this.TextInput.Text				= string.Empty;

				this.GoRate.SetActive( false );
                this.GoButtonConfirm.SetActive( true );
                this.GoButtonCancel.SetActive(  true );
                this.GoButtonOK.SetActive(      false );
				if( this.GoTextInput != null )
				{
                	this.GoTextInput.SetActive( true );
				}
			
				this.TextInput.isSelected		= false;
				this.TextInput.SetFocus();
				// Focus is set now and again after 0.5 seconds. The Invoke uses a method name
				// string, so InvokeSetTextFocus must keep that name.
				this.Invoke( "InvokeSetTextFocus", 0.5f );

				if( this.TweenTextCursor != null )
				{
					// Kills the old loop so two blink sequences don't fight over the cursor
					// colour.
					this.TweenTextCursor.Kill( false );
				}
				// Each pass waits 0.5s, turns the cursor yellow in 0.01s, waits 0.5s, then makes
				// it transparent. That gives a blink of about one second, which repeats through
				// OnComplete.
				this.TweenTextCursor			= DOTween.Sequence().SetAutoKill( false );
				this.TweenTextCursor.OnComplete( this.OnCompleteTweenCursor );
				this.TweenTextCursor.Append( this.LabelTextCursor.DOColor( Color.yellow, 0.01f ).SetDelay( 0.5f ) );
				this.TweenTextCursor.Append( this.LabelTextCursor.DOColor( new Color( 1.0f, 1.0f, 1.0f, 0.0f ), 0.01f ).SetDelay( 0.5f ) );
				this.TweenTextCursor.Play();
			break;
		}
		 
        // If we're already active, don't do all this
		if( this.transMessageBox.gameObject.activeSelf == false )
		{
        	// Reset to zero
			this.transContents.localScale				= Vector3.zero;
			
	        // Set everything to active and tween
			this.transContents.DOScale( Vector3.one, 0.2f ).SetAutoKill( true );
		
			// Set it to the playing position, (should be 0,0,0 anyway...)
			this.transMessageBox.SetX( 0f );
			this.transMessageBox.SetY( 0f );
			// Activation happens only when the box was inactive, after it is scaled to zero and
			// moved to the origin, so it never appears at the parked position.
			this.transMessageBox.gameObject.SetActive( true );

			// Fade in the black back ground
			this.spriteBlackBack.color				= new Color( 0f, 0f, 0f, 0f );
			// The backdrop starts fully transparent and reaches 70% black over the same 0.2
			// seconds as the scale-in.
			this.spriteBlackBack.DOColor( new Color( 0f, 0f, 0f, 0.7f ), 0.2f ).SetAutoKill( true );
		}
	}

	/// <summary>
	/// Returns at once when the box was opened with dontCloseOnClick, unless forceClose is true.
	/// Show calls DOComplete on transContents first, so a pending close finishes immediately and
	/// cannot hide a box opened straight after.
	/// </summary>
	public void Hide( bool forceClose = false )
	{
		if( this.stayOpen == true && forceClose == false )
			return;

		// Remove play stuff
		this.transContents.DOScale( Vector3.zero, 0.2f ).SetAutoKill( true ).OnComplete( () =>
		{
	        // Set everything to inactive
			this.transMessageBox.gameObject.SetActive( false );
			
			// Set it to a long way away
			this.transMessageBox.SetX( 5000f );
			// The parked position of 5000, 5000 is what Show moves back to zero on the next open.
			this.transMessageBox.SetY( 5000f );

			// Reset
			this.textMessage.text				= string.Empty;
			this.isActive						= false;
		});

		// Fade out the black back ground
		this.spriteBlackBack.DOColor( new Color( 0f, 0f, 0f, 0.0f ), 0.2f ).SetAutoKill( true );
	}

	/// <summary>
	/// Called when the cursor sequence ends, which makes the blink loop.
	/// </summary>
	public void OnCompleteTweenCursor()
	{
		this.TweenTextCursor.Restart();
	}

	public void InvokeSetTextFocus()
	{
		this.TextInput.isSelected = false;
		this.TextInput.SetFocus();
	}

	/// <summary>
	/// Only forwards to the callback and leaves the box open.
	/// </summary>
	void ButtonClickedOutsideButtons()
	{
		if( this.OnClickedOusideButtons != null )
		{
			this.OnClickedOusideButtons();
		}
	}

	void ButtonConfirm()
	{
		// Hide runs before the callback, so a callback that opens a new box is not closed by this
		// one. When stayOpen is set, Hide does nothing but the callback still fires.
		this.Hide();
		// The message is cleared now, not only at the end of the close tween.
		this.textMessage.text	= string.Empty;
		if( this.OnComplete != null )
		{
			this.OnComplete( MSGBOX_RESULT.CONFIRM );
		}
	}

	void ButtonCancel()
	{
		this.Hide();
		this.textMessage.text	= string.Empty;
		if( this.OnComplete != null )
		{
			this.OnComplete( MSGBOX_RESULT.CANCEL );
		}
	}

	void ButtonRateNo()
	{
		// "No" stops future rating prompts, while "Maybe" below only resets the ask count.
		Globals.savegame.rateShow		= false;
		Globals.savegame.rateAskCount	= 0;
		Globals.saveManager.Save();
		
		this.Hide();
	}

	void ButtonRateMaybe()
	{
		Globals.savegame.rateAskCount	= 0;
		Globals.saveManager.Save();
		
		this.Hide();
	}

	/// <summary>
	/// The box stays up here. It closes when the player returns from the review page.
	/// </summary>
	void ButtonRateYes()
	{
		this.ratingWaitingForReturn		= true;
		
		Globals.savegame.rateShow		= false;
		Globals.savegame.rateAskCount	= 0;
		Globals.saveManager.Save();

		// Open the URL
		Application.OpenURL( NorvitiaNetwork.Instance.GetUrlRateReview() );
	}

	void OnApplicationPause( bool paused )
	{
		// Unity calls this with false on resume, which closes the rating box left open by
		// ButtonRateYes.
		if( paused == false && this.ratingWaitingForReturn == true )
		{
			this.ratingWaitingForReturn	= false;
			this.Hide();
		}
	}

	void Update()
	{
	    if( this.MsgBoxType == MSGBOX_TYPE.TEXT )
		{
			// Enter pressed for keyboard or numeric keypad
			if( Input.GetKeyUp( KeyCode.Return ) || Input.GetKeyUp( KeyCode.KeypadEnter ) )
			{
				// In TEXT mode, Enter confirms and Escape cancels.
				this.ButtonConfirm();
			}
			// Escape was pressed
			else if( Input.GetKeyUp( KeyCode.Escape ) == true )
			{
				this.ButtonCancel();
			}
			// Check paste, (CTRL+V or CMD+V)
			else if( ( Input.GetKey( KeyCode.LeftControl ) == true || Input.GetKey( KeyCode.RightControl ) == true || 
					   Input.GetKey( KeyCode.LeftCommand ) == true || Input.GetKey( KeyCode.RightCommand ) == true ) )
			{
				if( Input.GetKeyDown( KeyCode.V ) == true )
				{
				}
			}
		}
		// Confirm OK button clicked
		else if( this.MsgBoxType == MSGBOX_TYPE.OK )
		{
			// Enter pressed for keyboard or numeric keypad
			if( Input.GetKeyUp( KeyCode.Return ) || Input.GetKeyUp( KeyCode.KeypadEnter ) || Input.GetKeyUp( KeyCode.Escape ) )
			{
				// An OK box has a single button, so Enter and Escape both confirm it.
				this.ButtonConfirm();
			}
		}
	}
}
