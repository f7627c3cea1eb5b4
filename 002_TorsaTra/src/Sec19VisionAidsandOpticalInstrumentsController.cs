/*
 * SetCurrentAidObj activates the object at objID and hides every other one; an id outside the
 * array hides them all without error.
 */
using UnityEngine;

public class Sec19VisionAidsandOpticalInstrumentsController : MonoBehaviour
{
    public string simpleMicroDef;
    public string complexMicroDef;
    public string teliscopeDef;
    public string astronomicTeliscopeDef;
    public string reflectingTeliscopeDef;

    [SerializeField] private Transform[] visionAidObjs;

    public void SetCurrentAidObj(int objID)
    {
        for (int i = 0; i < visionAidObjs.Length; i++)
        {
            visionAidObjs[i].gameObject.SetActive(i == objID);
        }
    }
}
