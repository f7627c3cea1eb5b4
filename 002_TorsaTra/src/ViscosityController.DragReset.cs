/*
 * Resets every object in viscosityDragObjs to one shared local position,
 * viscosityDragObjsPosition; the definition string is only stored.
 */
using UnityEngine;

public partial class ViscosityController : MonoBehaviour
{
    public string viscosityDefinition;
    [SerializeField] private GameObject[] viscosityDragObjs;
    [SerializeField] private Vector3 viscosityDragObjsPosition;

    public void ResetViscosityDragObjs()
    {
        foreach (var viscosityDragObj in viscosityDragObjs)
        {
            viscosityDragObj.transform.localPosition = viscosityDragObjsPosition;
        }
    }
}
