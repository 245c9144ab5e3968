using UnityEngine;

public static class GameObjectExtensions
{
    /// <summary>Returns whether the object is active in the hierarchy.</summary>
    public static bool GetActive(this GameObject target)
    {
        // False whenever any parent is inactive, even if the object's own active flag is set.
        return target.activeInHierarchy;
    }
}
