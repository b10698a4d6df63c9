/*
 * Component a Cage points to as sumObject, holding grid coordinates and sum text.
 */
using UnityEngine;
using Norvitia;

public class KillerSumBehavior : NorvitiaMonoBehaviour
{
    public int cellx, celly;
    public tk2dTextMesh textSum;
}
