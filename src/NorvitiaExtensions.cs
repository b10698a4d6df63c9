/*
 * Transform extensions that replace one axis of localPosition while keeping the other two, by
 * assigning a whole new Vector3, since a component of the returned struct can't be set directly.
 */
using UnityEngine;

public static class NorvitiaExtensions
{
    public static void SetX(this Transform transform, float x)
    {
        transform.localPosition = new Vector3(x, transform.localPosition.y, transform.localPosition.z);
    }

    public static void SetY(this Transform transform, float y)
    {
        transform.localPosition = new Vector3(transform.localPosition.x, y, transform.localPosition.z);
    }

    public static void SetZ(this Transform transform, float z)
    {
        transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, z);
    }
}
