/*
 * Holds a per-object AB type and reads the test group from the global savegame.
 */
using UnityEngine;

public class ABTestObjectBehavior : NorvitiaMonoBehaviour
{
    public int ABtype = 0;

    public static int testGroup
    {
        get { return Globals.savegame.testGroup; }
    }

    void Start()
    {

    }
}
