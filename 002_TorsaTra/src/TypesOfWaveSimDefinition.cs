/*
 * Spawns direction arrows at the wave's first point while it moves between crest and trough, and
 * slides them right. TransverseWaveEdge's Top and Bottom events choose the arrow prefab and reset
 * the count. Each Else event tries to spawn, limited by a 0.3-second cooldown counted in Update.
 * Spawned arrows are tracked in definitionObjectList, moved every LateUpdate and destroyed after 5
 * seconds, and all of them are destroyed when this component is disabled.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TypesOfWaveSimDefinition : MonoBehaviour
{
    [SerializeField] private float directionArrowSpawnWaitTime = 0.3f;
    int positionID = 1;
    int countBar = 0;

    [SerializeField] private Transform waveTypeDirU;
    [SerializeField] private Transform waveTypeDirD;

    [SerializeField] private List<Transform> definitionObjectList;

    Transform _goT;
    Transform bar1;
    private bool isArrowSpawnAble = false;

    private Vector3 currentSpawnPosition;
    void Start()
    {
        TransverseWaveEdge.OnFirstPointReachedTop += TransverseWaveEdge_OnFirstPointReachedTop;
        TransverseWaveEdge.OnFirstPointReachedBottom += TransverseWaveEdge_OnFirstPointReachedBottom;
        TransverseWaveEdge.OnFirstPointReachedElse += TransverseWaveEdge_OnFirstPointReachedElse;
        // Clears any entries set in the inspector so that only arrows spawned here are tracked.
        definitionObjectList.Clear();
    }

    private void OnDisable()
    {
        for(int i=0;i< definitionObjectList.Count;i++)
        {
            Destroy(definitionObjectList[i].gameObject);
        }
        definitionObjectList.Clear();
    }

    private void OnDestroy()
    {
        TransverseWaveEdge.OnFirstPointReachedTop -= TransverseWaveEdge_OnFirstPointReachedTop;
        TransverseWaveEdge.OnFirstPointReachedBottom -= TransverseWaveEdge_OnFirstPointReachedBottom;
        TransverseWaveEdge.OnFirstPointReachedElse -= TransverseWaveEdge_OnFirstPointReachedElse;
    }

    private void TransverseWaveEdge_OnFirstPointReachedElse(object sender, TransverseWaveEdge.OnFirstPointReachedTopEventArgs e)
    {
        // The events are static and fire from any wave instance, so an inactive object ignores
        // them.
        if (this.gameObject.activeInHierarchy)
        {
            currentSpawnPosition = e.pointPos;
            InstantiateIndicatorBar();
        }
    }

    private void TransverseWaveEdge_OnFirstPointReachedBottom(object sender, TransverseWaveEdge.OnFirstPointReachedTopEventArgs e)
    {
        if (this.gameObject.activeInHierarchy)
        {
            positionID = 1;
            countBar = 0;
        }
    }

    private void TransverseWaveEdge_OnFirstPointReachedTop(object sender, TransverseWaveEdge.OnFirstPointReachedTopEventArgs e)
    {
        if (this.gameObject.activeInHierarchy)
        {
            // A crest sets positionID 0, which selects waveTypeDirD placed 0.3 below the point; a
            // trough selects waveTypeDirU placed 0.3 above.
            positionID = 0;
            countBar = 0;
        }
    }

    void InstantiateIndicatorBar()
    {
        if (isArrowSpawnAble)
        {
            if (positionID == 0)
            {
                // Each half-cycle gets up to four arrows. The fourth is hidden right after it
                // spawns, and the next attempt only resets the count without spawning. The result
                // is three visible arrows, one hidden and one skipped.
                if (countBar < 4)
                {
                    _goT = Instantiate(waveTypeDirD, currentSpawnPosition + new Vector3(-0.2f, -0.3f, 0), waveTypeDirD.rotation, this.transform);
                    Destroy(_goT.gameObject, 5f);
                    bar1 = _goT.transform;
                    countBar += 1;
                    if (countBar == 4)
                    {
                        bar1.gameObject.SetActive(false);
                    }
                }
                else
                {
                    countBar = 0;
                }


            }
            else
            {
                if (countBar < 4)
                {
                    _goT = Instantiate(waveTypeDirU, currentSpawnPosition + new Vector3(-0.2f, 0.3f, 0), waveTypeDirU.rotation, this.transform);
                    Destroy(_goT.gameObject, 5f);
                    bar1 = _goT.transform;
                    countBar += 1;
                    if (countBar == 4)
                    {
                        bar1.gameObject.SetActive(false);
                    }
                }
                else
                {
                    countBar = 0;
                }

            }

            definitionObjectList.Add(bar1);
            // Any attempt, even one that only resets the count, starts a new cooldown.
            isArrowSpawnAble = false;
        }
    }

    void Update()
    {
        if (!isArrowSpawnAble)
        {
            directionArrowSpawnWaitTime -= Time.deltaTime;
            if (directionArrowSpawnWaitTime < 0)
            {
                isArrowSpawnAble = true;
                // The interval resets to a fixed 0.3, so a different inspector value only affects
                // the first wait.
                directionArrowSpawnWaitTime = 0.3f;
            }
        }
    }

    private void LateUpdate()
    {
        // Iterates a copy so destroyed entries can be removed from the real list during the loop,
        // because Unity reports destroyed objects as null.
        var list = definitionObjectList.ToList();
        foreach (var item in list)
        {

            if (item != null)
            {
                IndicatorTransformation(item);
            }
            else
            {
                definitionObjectList.Remove(item);
            }

        }
    }

    void IndicatorTransformation(Transform transform)
    {
        // Translate uses the arrow's own axes by default, so it moves 2 units per second along its
        // local right.
        transform.Translate(Vector3.right * 2f * Time.deltaTime);
    }

}
