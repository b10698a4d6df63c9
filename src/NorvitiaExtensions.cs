using UnityEngine;

public static class NorvitiaExtensions
{
    /// <summary>
    /// Each setter replaces one local-position axis and keeps the other two. Vector3 is a struct,
    /// so localPosition has to be reassigned.
    /// </summary>
    public static void SetX(this Transform transform, float x)
    {
        Transform obj = transform;
        Vector3 temp = new Vector3(x, obj.localPosition.y, obj.localPosition.z);
        obj.localPosition = temp;
    }

    public static void SetY(this Transform transform, float y)
    {
        Transform obj = transform;
        Vector3 temp = new Vector3(obj.localPosition.x, y, obj.localPosition.z);
        obj.localPosition = temp;
    }

    public static void SetZ(this Transform transform, float z)
    {
        Transform obj = transform;
        Vector3 temp = new Vector3(obj.localPosition.x, obj.localPosition.y, z);
        obj.localPosition = temp;
    }
}
