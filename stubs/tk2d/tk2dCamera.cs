// Stand-in for 2D Toolkit's camera, resolution overrides, platform setting and UI manager.
// One world unit is one screen pixel, like the engine stand-in's Camera.
using UnityEngine;

public class tk2dCameraResolutionOverride
{
    public float scale = 1f;
}

public class tk2dCamera : MonoBehaviour
{
    public tk2dCameraResolutionOverride[] resolutionOverride = new tk2dCameraResolutionOverride[] { new tk2dCameraResolutionOverride() };

    /// <summary>The Camera on the same object.</summary>
    public Camera ScreenCamera
    {
        get { return GetComponent<Camera>(); }
    }

    /// <summary>The visible area around the camera, in world units.</summary>
    public Rect ScreenExtents
    {
        get { return new Rect(-Screen.width / 2f, -Screen.height / 2f, Screen.width, Screen.height); }
    }
}

public class tk2dSystem
{
    static string currentPlatform = string.Empty;

    /// <summary>Texture resolution name ("1x", "2x"); only stored.</summary>
    public static string CurrentPlatform
    {
        get { return currentPlatform; }
        set { currentPlatform = value ?? string.Empty; }
    }
}

public class tk2dUIManager : MonoBehaviour
{
    /// <summary>Project addition; nothing to check here.</summary>
    public static void KxCheckForModification()
    {
    }
}
