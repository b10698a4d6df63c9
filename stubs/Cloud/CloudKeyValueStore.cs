// Stand-in for the iCloud key-value store plugin's change notice: ChangedExternally sends
// keyValueStoreDidChangeEvent(keys) to every live NorvitiaiCloudEvents component (found by type
// name, as the stand-ins cannot see the game's types).
using System.Collections.Generic;
using UnityEngine;

public static class CloudKeyValueStore
{
    public const string ListenerTypeName = "NorvitiaiCloudEvents";

    public static void ChangedExternally(List<object> keys)
    {
        var done = new HashSet<GameObject>();
        foreach (MonoBehaviour mb in Object.FindObjectsOfType<MonoBehaviour>())
        {
            if (mb != null && mb.GetType().Name == ListenerTypeName && done.Add(mb.gameObject))
                mb.gameObject.SendMessage("keyValueStoreDidChangeEvent", keys, SendMessageOptions.DontRequireReceiver);
        }
    }
}
