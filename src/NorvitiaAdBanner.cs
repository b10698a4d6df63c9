/*
 * Shows a promotional banner described by a short text file. ProcessTextFile reads the promo id,
 * link and image URL from that file, and skips any promo whose id is already in a pipe-separated
 * list kept in PlayerPrefs. The image is read from a cache under the persistent data path when it
 * is there. Otherwise two coroutines that share the downloadingFile field download it, write it to
 * that cache and then apply it. ProcessImageFile puts the texture on the banner material and sets
 * IsReady, and a click logs the event, records the id through SetClicked and opens the link.
 */
using UnityEngine;
using System;
using System.Collections;
using System.IO;
using DG.Tweening;

public class NorvitiaAdBanner : MonoBehaviour
{
	/// <summary>
	/// PlayerPrefs key for the clicked promo ids, each one prefixed by "|", for example
	/// "|summer|winter".
	/// </summary>
	public const string KEY_ALREADYCLICKED = "BannerAlreadyClicked";
	
	public Material MaterialBannerAd;
	
	/// <summary>
	/// Set once the image is on the material and cleared by SetClicked; the interstitial checks it
	/// together with PromoId before marking this banner as clicked.
	/// </summary>
	[HideInInspector] public bool IsReady;
	[HideInInspector] public string PromoId = string.Empty;

	private WWW downloadingFile;
	private string openUrl = string.Empty;
	private string imageUrl = string.Empty;

    public void ButtonNorvitiaBannerAd()
    {
		Globals.adminBehavior.AnalyticsLogEvent("Banner Ad Clicked", this.PromoId.Trim());
		
		SetClicked();
		Application.OpenURL(this.openUrl);
    }

    public void SetClicked()
    {
        string alreadyClicked = PlayerPrefs.GetString(NorvitiaAdBanner.KEY_ALREADYCLICKED);

        // No duplicate check is made, so an id clicked twice is stored twice, which the lookup in
        // ProcessTextFile tolerates.
        alreadyClicked += "|" + this.PromoId;

        PlayerPrefs.SetString(NorvitiaAdBanner.KEY_ALREADYCLICKED, alreadyClicked);
        
		this.IsReady = false;
    }


    public void ProcessTextFile(string text)
    {
        string[] lines = text.Split(new string[] { "\n" }, StringSplitOptions.None);

		// check that we have at least the minimum lines, otherwise the file format
		// is incorrect
        if (lines.GetUpperBound(0) >= 2)
        {
            string promoAlreadyClicked = PlayerPrefs.GetString(NorvitiaAdBanner.KEY_ALREADYCLICKED);
            
			this.PromoId = lines[0].ToLower();


            // check if the promo has been clicked already
            if ((promoAlreadyClicked + "|").Contains("|" + this.PromoId + "|") == false)
            {
                this.openUrl = lines[1];
                this.imageUrl = lines[2];



                // Every language line is scanned and the last match wins; with current language
                // "de", the line "de=Banner_DE.png" sets the image to "banner_de.png", because the
                // whole line is lowercased.
                if (lines.GetUpperBound(0) >= 3 && String.IsNullOrEmpty(Globals.languageManager.GetCurrentLanguageString(-1)) == false)
                {
                    // here we have specialized languages images
                    for (int i = 3; i < lines.GetUpperBound(0) + 1; i++)
                    {
                        // we found an image for current language
                        if (lines[i].ToLower().StartsWith(Globals.languageManager.GetCurrentLanguageString(-1).ToLower() + "="))
                        {
                            this.imageUrl = lines[i].ToLower().Replace(Globals.languageManager.GetCurrentLanguageString(-1).ToLower() + "=", string.Empty);
                        }
                    }
                }



                if (String.IsNullOrEmpty(this.imageUrl) == false)
                {
                    // The cache name comes from the image URL, so a later run with the same URL
                    // finds the stored file.
                    string cachedFile = GetCachedPath(this.imageUrl);
                    if (File.Exists(cachedFile))
                    {
                        byte[] fileData = File.ReadAllBytes(cachedFile);

                        // LoadImage replaces the 1x1 placeholder size with the real size of the
                        // cached image.
                        Texture2D image = new Texture2D(1, 1, TextureFormat.RGB24, false);
                        image.LoadImage(fileData);

                        ProcessImageFile(image);
                    }
                    else
                    {
                        // DownloadFile assigns downloadingFile before its first yield, so
                        // WaitForDownloadImage, started right after it, already sees a non-null
                        // request.
                        StartCoroutine(DownloadFile(this.imageUrl));
                        StartCoroutine(WaitForDownloadImage());
                    }
                }
            }
        }
    }

    private void ProcessImageFile(Texture2D image)
    {
        // Without a material the texture is dropped and IsReady stays false.
        if (this.MaterialBannerAd != null)
        {
			this.MaterialBannerAd.mainTexture = image;
			
			this.IsReady = true;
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

        // Checks once per second; when the request is done, finished is set whatever the outcome,
        // so a failed download ends the loop without applying anything.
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
