/*
 * Offers a full-screen promotion with an image and a message, using the same text-file parsing,
 * PlayerPrefs click list, disk cache and download coroutines as the banner. The text file adds a
 * message line and per-language image and message pairs. When the image is ready it is shown at
 * once, but Show does nothing if more than TIME_MAX seconds have passed since loading began. Show
 * scales the window in, fades in a half-transparent black background and moves a shared transform
 * to the origin, and Hide parks that transform off-screen. The Yes and No buttons record the promo
 * as clicked, and also update the banner when it holds the same promo, while Maybe Later only
 * hides.
 */
using UnityEngine;
using System;
using System.Collections;
using System.IO;
using DG.Tweening;

public class NorvitiaAdInterstitial : MonoBehaviour
{
	public const string KEY_ALREADYCLICKED = "InterstitialAlreadyClicked";
	/// <summary>
	/// Number of seconds allowed between the start of image loading in ProcessTextFile and Show; a
	/// download that finishes later is never displayed.
	/// </summary>
	public const int TIME_MAX = 3;
	
	public Material MaterialInterstitialAd;
	public tk2dSlicedSprite SpriteBlackBackground;
	public Transform TransformWindow;
	public tk2dTextMesh LabelMessage;
	
	[HideInInspector] public bool IsReady;
	/// <summary>
	/// True from Show until Hide.
	/// </summary>
	[HideInInspector] public bool IsActive;

	private WWW downloadingFile;
	private string openUrl = string.Empty;
	private string imageUrl = string.Empty;
	private string messageText = string.Empty;
	private float timeStarted;
	private string promoId = string.Empty;
	
	public void Show()
	{
		// timeStarted is set in ProcessTextFile just before the cache check; if loading starts at
		// 10.0 and the download is applied at 14.2, the gap of 4.2 exceeds 3, so nothing is shown
		// even though IsReady is already true.
		if ((Time.time - this.timeStarted) > TIME_MAX)
		{
			// too late, the interstitial is now invalid
			return;
		}
	
		this.IsActive = true;
		
		// A message of "none", in any letter case, means no message text.
		if (messageText.ToLower() == "none")
		{
			messageText = string.Empty;
		}
		
		LabelMessage.text = messageText;
		// maxChars is set from the text length so the label can hold the whole message.
		LabelMessage.maxChars = LabelMessage.text.Length;
		
		LabelMessage.Commit();
		
		FadeInBlack();
		
		// The window starts at zero scale and grows to full size over 0.3 seconds.
		TransformWindow.localScale = Vector3.zero;
		TransformWindow.DOScale(Vector3.one, 0.3f).SetAutoKill(true);
			
		// Hide parks this shared transform at 5000,5000, so it is moved back to the origin to be
		// visible.
		Globals.adminBehavior.transNorvitiaInterstitial.SetX(0);
		Globals.adminBehavior.transNorvitiaInterstitial.SetY(0);
		Globals.adminBehavior.transNorvitiaInterstitial.gameObject.SetActive(true);
	}
	
	
	private void Hide()
	{
		Globals.adminBehavior.transNorvitiaInterstitial.gameObject.SetActive(false);
		Globals.adminBehavior.transNorvitiaInterstitial.SetX(5000);
		Globals.adminBehavior.transNorvitiaInterstitial.SetY(5000);
		this.IsActive = false;
	}
	
	public void FadeInBlack()
	{
		SpriteBlackBackground.color = new Color (0, 0, 0, 0);
		SpriteBlackBackground.gameObject.SetActive(true);
		
		// Starts fully transparent and reaches half-opaque black in 0.3 seconds.
		SpriteBlackBackground.DOColor(new Color (0, 0, 0, 0.5f), 0.3f).SetAutoKill(true);
	}
	
	public void FadeOutBlack()
	{
		// The background object is disabled only after the fade finishes, through
		// TweenFadeOutBlackCompleted.
		SpriteBlackBackground.DOColor(new Color (0, 0, 0, 0), 0.3f).SetAutoKill(true).OnComplete(TweenFadeOutBlackCompleted);
	}
	
	public void TweenFadeOutBlackCompleted()
	{
		SpriteBlackBackground.gameObject.SetActive(false);
	}



    void ButtonInterstitialYes()
    {
		Hide();
		
		Globals.adminBehavior.AnalyticsLogEvent("Interstitial Ad Clicked", this.promoId.Trim());
		
        SetAsClicked();
		Application.OpenURL(this.openUrl);
    }

    void ButtonInterstitialNo()
    {
		// Declining still records the promo so it is not offered again, whereas Maybe Later leaves
		// the list untouched.
		Hide();
		
        SetAsClicked();
    }
	
	void ButtonInterstitialMaybeLater()
    {
		Hide();
    }
	

    void SetAsClicked()
    {
        string alreadyClicked = PlayerPrefs.GetString(NorvitiaAdInterstitial.KEY_ALREADYCLICKED);

        alreadyClicked += "|" + this.promoId;

        PlayerPrefs.SetString(NorvitiaAdInterstitial.KEY_ALREADYCLICKED, alreadyClicked);
        
		// update also the banner ad
        if (Globals.adminBehavior.norvitiaBanner.IsReady && Globals.adminBehavior.norvitiaBanner.PromoId == this.promoId)
        {
            Globals.adminBehavior.norvitiaBanner.SetClicked();
        }
    }


    public void ProcessTextFile(string text)
    {
        string[] lines = text.Split(new string[] { "\n" }, StringSplitOptions.None);

		// check that we have at least the minimum lines, otherwise the file format
		// is incorrect
        if (lines.GetUpperBound(0) >= 3)
        {
            string promoAlreadyClicked = PlayerPrefs.GetString(NorvitiaAdInterstitial.KEY_ALREADYCLICKED);

            this.promoId = lines[0].ToLower();


            // check if the promo has been clicked already
            if ((promoAlreadyClicked + "|").Contains("|" + this.promoId + "|") == false)
            {
                this.openUrl = lines[1];
                this.imageUrl = lines[2];
				this.messageText = lines[3];
                


                if (lines.GetUpperBound(0) >= 4 && String.IsNullOrEmpty(Globals.languageManager.GetCurrentLanguageString(-1)) == false)
                {
                    // here we have specialized languages images
                    for (int i = 4; i < lines.GetUpperBound(0) + 1; i += 2)
                    {
                        // we found an image for current language
                        if ((i < lines.GetUpperBound(0)) && lines[i].ToLower().StartsWith(Globals.languageManager.GetCurrentLanguageString(-1).ToLower() + "="))
                        {
                            this.imageUrl = lines[i].ToLower().Replace(Globals.languageManager.GetCurrentLanguageString(-1).ToLower() + "=", string.Empty);
                            this.messageText = lines[i + 1].Replace(@"\n", "\n");
                        }
                    }
                }

	            if (String.IsNullOrEmpty(this.imageUrl) == false)
	            {
					// The TIME_MAX window starts here, before the cached file is read or the
					// download begins.
					this.timeStarted = Time.time;
					
	                string cachedFile = GetCachedPath(this.imageUrl);
	                if (File.Exists(cachedFile))
	                {
	                    byte[] fileData = File.ReadAllBytes(cachedFile);

	                    Texture2D image = new Texture2D(1, 1, TextureFormat.RGB24, false);
	                    image.LoadImage(fileData);

	                    ProcessImageFile(image);
	                }
	                else
	                {
	                    StartCoroutine(DownloadFile(this.imageUrl));
	                    StartCoroutine(WaitForDownloadImage());
	                }
	            }
            }
        }
    }

    private void ProcessImageFile(Texture2D image)
    {
        if (this.MaterialInterstitialAd != null)
        {
            this.MaterialInterstitialAd.mainTexture = image;

            this.IsReady = true;
			
			// Shown as soon as it is ready, subject to the TIME_MAX check in Show.
			Show();
        }
    }


    IEnumerator DownloadFile(string file)
    {
        this.downloadingFile = new WWW(Globals.GetHttpsUrl(file));

        yield return this.downloadingFile;
    }


    IEnumerator WaitForDownloadImage()
    {
        bool finished = false;

        // Checks once per second; a finished request ends the loop even on error, and then nothing
        // is shown.
        while (finished == false)
        {
            if (this.downloadingFile != null)
            {
                // wait a second before checking if download is completed
                yield return new WaitForSeconds(1);
            }

            if (this.downloadingFile != null)
            {
                if (this.downloadingFile.isDone)
                {
                    string fileError = this.downloadingFile.error;
                    Texture2D imageData = string.IsNullOrEmpty(fileError) ? downloadingFile.textureNonReadable : null;

                    byte[] binaryData = string.IsNullOrEmpty(fileError) ? downloadingFile.bytes : null;

                    finished = true;

                    this.downloadingFile = null;

                    // not null and no error
                    if (fileError == null && imageData != null)
                    {
                        string cachedFile = GetCachedPath(this.imageUrl);

                        Directory.CreateDirectory(Path.GetDirectoryName(cachedFile));

                        try
                        {
                            File.WriteAllBytes(cachedFile, binaryData);
                        }
                        catch (Exception)
                        {
                        }

                        binaryData = null;

                        ProcessImageFile(imageData);
                    }
                }
            }
        }
    }


    private string GetCachedPath(string URL)
    {
        return Application.persistentDataPath + "/" + Globals.ExtractWwwFilename(URL);
    }
    

}
