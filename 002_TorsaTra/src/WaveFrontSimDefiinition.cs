/*
 * Places a wavefront arrow at the wave's first point each time TransverseWaveEdge reports a crest
 * or trough. Every arrow slides left until it is destroyed 5 seconds later. Spawned arrows are
 * tracked in definitionObjectList and destroyed together when this component is disabled.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class WaveFrontSimDefiinition : MonoBehaviour
{
    [SerializeField] Transform waveFrontDir;
    [SerializeField] Transform waveFrnotLDir;
    [SerializeField] List<Transform> definitionObjectList;

    int countBar = 0;
    Transform _goT;
    Transform bar1, bar2, text;

    void Start()
    {
        TransverseWaveEdge.OnFirstPointReachedTop += TransverseWaveEdge_OnFirstPointReachedTop;
        TransverseWaveEdge.OnFirstPointReachedBottom += TransverseWaveEdge_OnFirstPointReachedBottom;
        definitionObjectList.Clear();
    }
    private void OnDisable()
    {

        if(definitionObjectList.Count <= 0) return;

        for(int i=0; i < definitionObjectList.Count; i++)
        {
            Destroy(definitionObjectList[i].gameObject);
        }

        definitionObjectList.Clear();
    }

    private void OnDestroy()
    {
        TransverseWaveEdge.OnFirstPointReachedTop -= TransverseWaveEdge_OnFirstPointReachedTop;
        TransverseWaveEdge.OnFirstPointReachedBottom -= TransverseWaveEdge_OnFirstPointReachedBottom;
    }

    private void TransverseWaveEdge_OnFirstPointReachedBottom(object sender, TransverseWaveEdge.OnFirstPointReachedTopEventArgs e)
    {
        // The static events come from any wave instance, so an inactive object ignores them.
        if(this.gameObject.activeInHierarchy)
        {
            InstantiateIndicatorBar(e, 0);
        }
        
    }

    private void TransverseWaveEdge_OnFirstPointReachedTop(object sender, TransverseWaveEdge.OnFirstPointReachedTopEventArgs e)
    {
        if(this.gameObject.activeInHierarchy)
        {
            InstantiateIndicatorBar(e, 1);
        }
    }

    void InstantiateIndicatorBar(TransverseWaveEdge.OnFirstPointReachedTopEventArgs e, int positionID)
    {
        // A trough (0) uses waveFrnotLDir placed 0.2 below the point; a crest (1) uses
        // waveFrontDir placed 0.2 above.
        if(positionID == 0)
        {
            _goT = Instantiate(waveFrnotLDir, e.pointPos + new Vector3(-0.2f, -0.2f, 0), waveFrnotLDir.rotation,this.transform);
            Destroy(_goT.gameObject, 5f);
            bar1 = _goT.transform;
        }
        else
        {
            _goT = Instantiate(waveFrontDir, e.pointPos + new Vector3(-0.2f, 0.2f, 0), waveFrontDir.rotation, this.transform);
            Destroy(_goT.gameObject, 5f);
            bar1 = _goT.transform;
        }

        definitionObjectList.Add(bar1);
    }

    private void LateUpdate()
    {

        // A copy is iterated so entries destroyed by the 5-second timer, which Unity compares as
        // null, can be removed from the list during the loop.
        var list = definitionObjectList.ToList();
        foreach (var item in list)
        {
            
                if (item != null)
                {
                    BarTextTransformation(item);
                }
                else
                {
                    definitionObjectList.Remove(item);
                }
            
        }
    }

    void BarTextTransformation(Transform transform)
    {
        // Moves 2 units per second along the arrow's own left, since Translate uses local space by
        // default.
        transform.Translate(Vector3.left * 2f * Time.deltaTime);
    }
}
