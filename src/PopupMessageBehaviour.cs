/*
 * Queues short notices and shows them one at a time. Show appends an item and activates the panel.
 * Update starts a slide-in, hold and slide-out sequence for the head of the queue whenever none is
 * running. Completion removes that item, clears the sequence and hides the panel when the queue is
 * empty. A null tweenSequence is the signal that the next item may start.
 */
using DG.Tweening;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PopupMessageBehaviour : NorvitiaMonoBehaviour
{
    public Transform transPanel;

	public tk2dTextMesh LabelMessage;

	public tk2dBaseSprite SpriteIcon;
	public Transform TransformIcon;
	public bool rotateIcon;

	private float HidePositionY										= 2f;
	private float HidePositionLeft									= -700f;
	private float HidePositionRight									= 700f;
	private float ShowHideSpeed										= 0.9f;

	public List<PopupMessageItem> ListQueuedMessages				= new List<PopupMessageItem>();

	public Sequence tweenSequence;
	
	/// <summary>
	/// Nothing animates here. The next Update picks the item up, and items play in the order they
	/// were added.
	/// </summary>
	public void Show( string message, string spriteIcon, bool rotateIcon )
	{
        this.transPanel.gameObject.SetActive( true );
		this.ListQueuedMessages.Add( new PopupMessageItem( message, spriteIcon, rotateIcon ) );
	}

	private IEnumerator ThreadCompleteTween()
	{
		yield return new WaitForSeconds( 0.5f );
		this.tweenSequence.Complete();
	}

	void Update()
	{
		if( this.ListQueuedMessages.Count == 0 )
			return;

		// Start a new tween
		if( this.tweenSequence == null )
		{
			// The head item stays in the list until its sequence completes, so messages sent
			// meanwhile wait behind it.
			PopupMessageItem newItem				= this.ListQueuedMessages[ 0 ];
			this.LabelMessage.text					= newItem.Message;
			this.LabelMessage.maxChars				= this.LabelMessage.text.Length;
			this.LabelMessage.Commit();

			// Set the icon
			if( string.IsNullOrEmpty( newItem.Icon ) == false )
				this.SpriteIcon.SetSprite( newItem.Icon );
			// Every message starts upright. An empty icon name keeps the previous sprite.
			this.TransformIcon.localRotation		= Quaternion.identity;

			this.rotateIcon							= newItem.RotateIcon;

			Vector3 holdPosition					= new Vector3( 0f, this.HidePositionY, transPanel.localPosition.z );
			Vector3 endPosition					= new Vector3( this.HidePositionRight, this.HidePositionY, transPanel.localPosition.z );
			endPosition.z							= this.transPanel.localPosition.z;
			// Each message starts at (-700, 2), left of the view.
			this.transPanel.SetY( this.HidePositionY );
			this.transPanel.SetX( this.HidePositionLeft );

			// Create a new sequence of tweens
			this.tweenSequence						= DOTween.Sequence();
			this.tweenSequence.OnComplete( this.OnCompleteTweenSequence );
			// The total time is about 3.9 seconds: 0.9 in, a 2.0 hold, a 0.1 move back to y 2, and
			// 0.9 out to x 700.
			this.tweenSequence.Append( this.transPanel.DOLocalMove( new Vector3( 0f, 0f, transPanel.localPosition.z ), this.ShowHideSpeed, false ).SetEase( Ease.OutBack ) );		// Left side to centre
			this.tweenSequence.Append( this.transPanel.DOLocalMove( holdPosition, 0.1f, false ).SetDelay( 2.0f ) );											// Hold, then settle at the hide height
			this.tweenSequence.Append( this.transPanel.DOLocalMove( endPosition, this.ShowHideSpeed, false ).SetEase( Ease.InBack ) );				// Centre to right side
			this.tweenSequence.Play();
		}
		
		// Rotate the icon
		if( this.rotateIcon == true && this.TransformIcon != null )
		{
			// The icon turns 360 degrees per second.
			this.TransformIcon.Rotate( Vector3.forward * 360 * Time.deltaTime );
		}
	}
	
	void OnCompleteTweenSequence()
	{
		// We've now finished, get rid of this most recent item and reset to null
		this.ListQueuedMessages.RemoveAt( 0 );
		// Clearing this lets the next Update start the following message.
		this.tweenSequence				= null;
		if( this.ListQueuedMessages.Count == 0 )
		{
            this.transPanel.gameObject.SetActive( false );
		}
	}
}
