/*
 * Spawns up to two indicator bars and one 3D label at the wave point reported by
 * TransverseWaveEdge, slides them right each frame, and lets them expire through timed
 * destruction. A shared list tracks the spawned objects. Destruction events from
 * ObjectDestroyEventHandler prune that list, and once it is empty the bar counter resets so a new
 * pair can be spawned.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class FullOscilationSimDefinition : MonoBehaviour
{
    [SerializeField] Transform ver_Bar;
    [SerializeField] Transform text3D;
    /// <summary>
    /// Spawned objects still being tracked. Start clears it, so inspector entries are dropped, and
    /// when it becomes empty spawning is re-armed.
    /// </summary>
    [SerializeField] List<Transform> definitionObjectList;

    /// <summary>
    /// Bars spawned in the current cycle, from 0 to 2. Top events are ignored once it reaches 2.
    /// </summary>
    int countBar;
    Transform _goT, bar1, bar2, text;

    private void OnEnable()
    {
        TransverseWaveEdge.OnFirstPointReachedTop += TransverseWaveEdge_OnFirstPointReachedTop;
        ObjectDestroyEventHandler.OnObjectDestroyed += ObjectDestroyEventHandler_OnObjectDestroyed;
        countBar = 0;
    }

    private void Start()
    {
        definitionObjectList.Clear();
    }

    private void OnDisable()
    {
        for (int i = 0; i < definitionObjectList.Count; i++)
        {
            Destroy(definitionObjectList[i].gameObject);
        }

        definitionObjectList.Clear();
        TransverseWaveEdge.OnFirstPointReachedTop -= TransverseWaveEdge_OnFirstPointReachedTop;
        ObjectDestroyEventHandler.OnObjectDestroyed -= ObjectDestroyEventHandler_OnObjectDestroyed;
    }

    private void ObjectDestroyEventHandler_OnObjectDestroyed(object sender, ObjectDestroyEventHandler.OnObjectDestroyedEvArgs e)
    {
        CheckForIteration(e.thisGameObject);
    }

    private void TransverseWaveEdge_OnFirstPointReachedTop(object sender, TransverseWaveEdge.OnFirstPointReachedTopEventArgs e)
    {
        if (gameObject.activeInHierarchy)
        {
            InstantiateIndicatorBar(e);
        }
    }

    private void InstantiateIndicatorBar(TransverseWaveEdge.OnFirstPointReachedTopEventArgs e)
    {
        if (countBar < 2)
        {
            // The bar sits 0.2 left of and 0.8 above the reported point. The bar is destroyed
            // after 5.5 s and the label after 4.5 s.
            _goT = Instantiate(ver_Bar, e.pointPos + new Vector3(-0.2f, .8f, 0), transform.rotation, transform);
            Destroy(_goT.gameObject, 5.5f);
            // The first event of a cycle creates bar1. The second creates bar2 and the label, so
            // one cycle adds three list entries.
            if (countBar == 0)
            {
                bar1 = _goT.transform;
                definitionObjectList.Add(bar1);
            }
            else
            {
                text = Instantiate(text3D, e.pointPos + new Vector3(1.1f, 2.3f, 0), transform.rotation, transform);
                Destroy(text.gameObject, 4.5f);
                bar2 = _goT.transform;
                definitionObjectList.Add(bar2);
                definitionObjectList.Add(text);
            }
            countBar++;
        }
    }

    private void Update()
    {
        if (bar1 != null)
        {
            BarTextTransformation(bar1);
        }
        if (bar2 != null)
        {
            BarTextTransformation(bar2);
        }
        if (text != null)
        {
            BarTextTransformation(text);
        }
    }

    void BarTextTransformation(Transform transform)
    {
        // Moves the object one unit per second along its local right axis, independent of frame
        // rate.
        transform.Translate(Vector3.right * 1 * Time.deltaTime);
    }

    private void CheckForIteration(GameObject gameObject)
    {
        foreach (var item_listText in definitionObjectList)
        {
            // Matching is by name containment. Only the first matching entry is removed, and the
            // break stops the foreach after the list has changed.
            if (gameObject.name.Contains(item_listText.name))
            {
                definitionObjectList.Remove(item_listText);
                break;
            }
        }
        // An empty list means the whole cycle has expired, so the next two top events spawn a
        // fresh pair.
        if (definitionObjectList.Count == 0)
        {
            countBar = 0;
        }
    }
}
