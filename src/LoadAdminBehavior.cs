using UnityEngine;

public class LoadAdminBehavior : MonoBehaviour {

	public Camera CameraGame;
	public tk2dCamera tk2dCameraGame;

	void Awake() {
		// Check the admin hasn't been loaded already so that it stays alive when quick restarts are in use (Editor only)
		if(Globals.HasRunInit == true || UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Scene Main") {
			return;
		}
		Globals.loadAdminBehavior = this;

		// Set up window
		Screen.fullScreen = false;
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		// Check for high res monitors.
		string sMode = "1x";
		try {
			// 2x only when the smaller camera side is at least 720 px and textures of 4096 are
			// supported. Any exception keeps 1x.
			if(Mathf.Min(CameraGame.pixelWidth, CameraGame.pixelHeight) >= 720f && SystemInfo.maxTextureSize >= 4096) {
				sMode = "2x";
			}
		}
		catch(System.Exception) {
		}
		// Set before Scene Main loads so its sprites use this resolution.
		tk2dSystem.CurrentPlatform = sMode;
		
		MainInit();
		
		// Load game level
		if(NorvitiaPlatform.platformType == NorvitiaPlatform.PlatformType.Web) {
			Invoke("LoadLevel", 0.5f);
		} else {
			Invoke("LoadLevel", 0.1f);
		}
	}
	
	void LoadLevel() {
		UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("Scene Main");
	}

	public void MainInit()
	{
		if(Globals.HasRunInit == true) {
			return;
		}

		Globals.HasRunInit = true;
	}

	public static void SetWindowResolution() {
	}
}
