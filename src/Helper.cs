/*
 * Extension method that returns component T from the first direct child carrying the given tag, or
 * null if none matches.
 */
using UnityEngine;

public static class Helper
{
    public static T FindComponentInChildWithTag<T>(this GameObject parent, string tag) where T : Component
    {
        var parentTransform = parent.transform;

        // Only direct children are checked, not deeper descendants.
        foreach (Transform item in parentTransform)
        {
            if (item.tag == tag)
            {
                return item.GetComponent<T>();
            }
        }

        return null;
    }
}
