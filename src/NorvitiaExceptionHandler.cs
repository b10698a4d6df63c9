/*
 * Watches Unity log messages and reports errors and exceptions. Each report carries device and
 * build details and goes as a form post to a remote error log, but only when the network is
 * reachable. Duplicates are dropped by message plus stack trace, and at most LIMIT_CRASHES
 * distinct entries are recorded. The object survives scene loads, and its log subscription follows
 * OnEnable/OnDisable. output and stack always hold the last message seen.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class NorvitiaExceptionHandler : MonoBehaviour {

	List<string> LoggedExceptions = new List<string>();

	public string output = string.Empty;
	public string stack = string.Empty;
    public string result = string.Empty;

    public const int LIMIT_CRASHES = 5;

    private static NorvitiaExceptionHandler s_Instance = null;

    /// <summary>
    /// Finds an instance in the scene on first use. It returns null if there is none and logs that
    /// only in the editor.
    /// </summary>
    public static NorvitiaExceptionHandler Instance {
        get {
            if(s_Instance == null) {
                
                s_Instance = FindObjectOfType(typeof(NorvitiaExceptionHandler)) as NorvitiaExceptionHandler;
                if(s_Instance == null) 
                    if(Application.isEditor)
                        Debug.Log("Could not locate a NorvitiaExceptionHandler object. You have to have exactly one NorvitiaExceptionHandler in the scene.");
            }
            
            return s_Instance;
        }
    }
	
	void Awake() {
		DontDestroyOnLoad(gameObject);
		LoggedExceptions.Clear();
	}
	
    void OnEnable() {
        Application.logMessageReceived += HandleLog;
    }

    void OnDisable() {
        Application.logMessageReceived -= HandleLog;
    }

    public void CrashLog(string error, string stackTrace = "") {
        HandleLog(error, stackTrace, LogType.Exception);
    }

    /// <summary>
    /// output and stack are overwritten by every message of any type, before the cap and type
    /// filters run.
    /// </summary>
    void HandleLog(string error, string stackTrace, LogType type) {
		output = type + ": " + error;
		stack = stackTrace;
        result = string.Empty;

	    // Awake clears the list only once, so after five distinct entries nothing more is sent for
	    // the object's lifetime. Entries are added before the reachability check, so entries
	    // raised while offline still count.
	    if(LoggedExceptions.Count >= LIMIT_CRASHES)
	    	return;
	    
        if(type != LogType.Exception && type != LogType.Error)
            return;

        if(error.Contains("Call connect() and wait for onConnected()") == true)
            return;
	    if(LoggedExceptions.Contains(error + "-" + stackTrace))
	        return;
	    LoggedExceptions.Add(error + "-" + stackTrace);

        if(Application.internetReachability != NetworkReachability.NotReachable) {
			StartCoroutine(ThreadLogError(error, stackTrace));
		}
	}
	
	IEnumerator ThreadLogError(string error, string stackTrace) {

		WWWForm form = new WWWForm();
        // The coroutine runs up to its first yield inside StartCoroutine, so Count already
        // includes this entry; only the first recorded error gets the "First -> " prefix.
        form.AddField("Error", (LoggedExceptions.Count == 1 ? "First -> " : string.Empty) + error);
		form.AddField("StackTrace", stackTrace);
		form.AddField("Key", "YOUR_ERROR_LOG_KEY");
		form.AddField("Product", "Sudoku Epic - " + NorvitiaPlatform.platformType.ToString());
		form.AddField("Version", "2.3.6 - " + Globals.VERSIONCODE);
		form.AddField("DeviceModel", SystemInfo.deviceModel);
		form.AddField("DeviceType", SystemInfo.deviceType.ToString());
		form.AddField("LoadedLevelName", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		form.AddField("MaxTextureSize", SystemInfo.maxTextureSize);
		form.AddField("OperatingSystem", SystemInfo.operatingSystem);
		form.AddField("Platform", Application.platform.ToString());
		form.AddField("SystemMemorySize", SystemInfo.systemMemorySize);
		form.AddField("UnityVersion", Application.unityVersion);
		form.AddField("SystemLanguage", Application.systemLanguage.ToString());
		
		WWW www = new WWW(Globals.GetHttpsUrl("https://errorlog.example/logerror.php"), form);
		yield return www;
		
		// result is set only when the request succeeds. HandleLog clears it on every new message.
		if(www != null && string.IsNullOrEmpty(www.error)) {
			result = "Logged! " + www.text;
		}
	}
}
