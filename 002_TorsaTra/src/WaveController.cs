/*
 * Spawns one ball at a time whenever a transverse wave's first point reaches the top. Spawning
 * clears isSpawnable and schedules the ball's destruction after destructionTime seconds. The
 * destroy event sets isSpawnable again when the destroyed object's name contains the ball prefab's
 * name. Events are subscribed on enable and removed on disable, so a disabled controller neither
 * spawns nor re-arms.
 */
using System;
using UnityEngine;

public class WaveController : MonoBehaviour
{
    public string definition;
    [SerializeField] private bool isSpawnable = true;
    [SerializeField] private float destructionTime = 5;
    [SerializeField] private Transform ballTransform;
    private void OnEnable()
    {
        TransverseWaveEdge.OnFirstPointReachedTop += TransverseWaveEdge_OnFirstPointReachedTop;
        ObjectDestroyEventHandler.OnObjectDestroyed += ObjectDestroyEventHandler_OnObjDestroyed;
    }

    private void OnDisable()
    {
        TransverseWaveEdge.OnFirstPointReachedTop -= TransverseWaveEdge_OnFirstPointReachedTop;
        ObjectDestroyEventHandler.OnObjectDestroyed -= ObjectDestroyEventHandler_OnObjDestroyed;
    }

    private void ObjectDestroyEventHandler_OnObjDestroyed(object sender, ObjectDestroyEventHandler.OnObjectDestroyedEvArgs e)
    {
        // Unity names a clone after its prefab with "(Clone)" added, so the spawned ball matches;
        // any other destroyed object whose name contains the prefab name re-arms spawning too.
        if (e.thisGameObject.name.Contains(ballTransform.name))
        {
            SetIsSpawnable(true);
        }
    }

    private void TransverseWaveEdge_OnFirstPointReachedTop(object sender, EventArgs e)
    {
        InstantiateBall();
    }

    public void InstantiateBall()
    {
        if (isSpawnable)
        {
            // The ball is created as a child of this controller's transform.
            var ball = Instantiate(ballTransform, transform).gameObject;
            isSpawnable = false;
            Destroy(ball, destructionTime);
        }
    }
    /// <summary>
    /// Assigns and returns the flag; the caller ignores the return value.
    /// </summary>
    bool SetIsSpawnable(bool setBool) { return isSpawnable = setBool; }
}
