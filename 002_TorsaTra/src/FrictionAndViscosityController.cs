/*
 * Switches between friction and viscosity contents and returns their objects to stored positions.
 * Start records each friction object's world position, and ResetFriction restores them by the same
 * index; ResetViscosity uses a serialized local position instead.
 */
using UnityEngine;

public class FrictionAndViscosityController : MonoBehaviour
{
    public string frictionDefinition;
    public string viscosityDefinition;
    public GameObject viscosityGO;
    public GameObject frictionGO;

    [SerializeField] Transform[] frictionObjs;
    [SerializeField] Vector3[] frictionObjsPos;

    [SerializeField] Transform viscosityObj;
    [SerializeField] Vector3 viscosityObjPos;

    void Start()
    {
        // frictionObjsPos must hold at least as many entries as frictionObjs, since both are
        // indexed by i.
        for(int i=0;i<frictionObjs.Length;i++)
        {
            frictionObjsPos[i] = frictionObjs[i].transform.position;
        }
    }

    public void ResetFriction()
    {
        for(int i=0;i<frictionObjs.Length;i++)
        {
            frictionObjs[i].transform.position = frictionObjsPos[i];
        }
    }

    public void ResetViscosity()
    {
        viscosityObj.localPosition = viscosityObjPos;
    }

    public void ShowViscosityContents()
    {
        frictionGO.SetActive(false);
        viscosityGO.SetActive(true);
    }

    public void ShowFrictionContents()
    {
        viscosityGO.SetActive(false);
        frictionGO.SetActive(true);
    }
}
