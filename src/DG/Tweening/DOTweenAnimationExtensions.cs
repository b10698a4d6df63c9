/*
 * Tests any Component against type T; a null component gives false.
 */
using UnityEngine;

namespace DG.Tweening
{
    static public class DOTweenAnimationExtensions
    {
        static public bool IsSameOrSubclassOf<T>(this Component t)
        {
            return t is T;
        }
    }
}
