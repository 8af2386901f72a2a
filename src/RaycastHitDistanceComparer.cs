/*
 * Compares raycast hits by distance alone; Default lazily creates one shared instance.
 */
using System.Collections;

using System.Collections.Generic;

using UnityEngine;



public class RaycastHitDistanceComparer : IComparer<RaycastHit>
{
    private static RaycastHitDistanceComparer _default;

    public static RaycastHitDistanceComparer Default
    {
        get
        {
            if (_default == null)
            {
                _default = new RaycastHitDistanceComparer();
            }
            return _default;
        }
    }

    public int Compare(RaycastHit x, RaycastHit y)
    {
        // Negative when x is nearer, so an ascending sort puts the closest hit first.
        return x.distance.CompareTo(y.distance);
    }
}
