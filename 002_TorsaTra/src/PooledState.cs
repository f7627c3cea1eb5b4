/*
 * Holds one public flag, InPool, recording whether an object is pooled.
 */
#nullable enable

using UnityEngine;

public sealed class PooledState : MonoBehaviour
{
    public bool InPool;
}
