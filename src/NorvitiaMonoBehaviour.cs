/*
 * Base behaviour with a lazily cached Transform and empty, overridable pause and unpause hooks.
 */
using UnityEngine;

public class NorvitiaMonoBehaviour : MonoBehaviour
{
    private Transform _trans;
    public new Transform trans
    {
        // Fetches base.transform on first read or after null is assigned, then reuses the cache.
        get { return _trans == null ? (_trans = base.transform) : _trans; }
        set { _trans = value; }
    }

    public virtual void OnGamePaused() { }
    public virtual void OnGameUnpaused() { }
}
