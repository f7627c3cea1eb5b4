/*
 * SetRayDiagram shows one group of ray objects by id: 1 activates centralConcaveNConvex, 2
 * parallelConcaveNConvex, and 3 focalConcaveNConvex. Each other group is hidden, and any other id
 * hides all three.
 */
using UnityEngine;

public class Sec15RayDiagramofLensController : MonoBehaviour
{
    public string definition;
    public string centralDef;
    public string mainAxisDef;
    public string focalPointDef;

    [SerializeField] private Transform[] centralConcaveNConvex;
    [SerializeField] private Transform[] parallelConcaveNConvex;
    [SerializeField] private Transform[] focalConcaveNConvex;
    
    public void SetRayDiagram(int rayID)
    {
        foreach (Transform cn in centralConcaveNConvex)
        {
            cn.gameObject.SetActive(rayID == 1);
        }

        foreach (Transform pn in parallelConcaveNConvex)
        {
            pn.gameObject.SetActive(rayID == 2);
        }
        foreach (Transform fn in focalConcaveNConvex)
        {
            fn.gameObject.SetActive(rayID == 3);
        }
    }
}
