/*
 * Positions an object, its reflected image and ray points for straight and curved mirrors. Awake
 * records both holders' local positions. The straight-mirror method offsets the holders from those
 * positions in opposite directions. The curved-mirror method maps a distance to a 0–1 fraction and
 * interpolates the image's position, scale, orientation and a ray point from it. SetNonRayObjects
 * swaps in other holders and records convex start positions on its first real swap.
 */
using UnityEngine;

public class MirrorRay : MonoBehaviour
{
    [Header("Non Ray Objects")]
    [SerializeField] private Transform leftObjHolder;
    [SerializeField] private Transform reflectedObjHolder;
    [SerializeField] private Transform reflectedObj;
    [SerializeField] private Transform mirrorObj;

    [Header("Ray Objects")]
    [SerializeField] Transform[] firstPoints;
    [SerializeField] Transform[] secondPoints;

    [SerializeField] private Vector3 leftObjPosCocaveMirror;
    [SerializeField] private Vector3 reflectObjPosConcave;
    [SerializeField] private Vector3 leftObjPosCovexMirror;
    [SerializeField] private Vector3 reflectObjPosCovex;
    [SerializeField] private Vector3[] secondPointsPos;
    /// <summary>
    /// When false, Start hides every second ray point; SetSecondPoint can show them again later.
    /// </summary>
    public bool IsSecondPosActive = false;
    /// <summary>
    /// Makes the concave branch snap the image z to -5 only once per entry into the upper half of
    /// the range; the lower-half branch clears it.
    /// </summary>
    private bool isReflectedPosSet = false;
    public bool IsConvexInitialPosSet = false;


    private void Awake()
    {
        leftObjPosCocaveMirror = leftObjHolder.localPosition;
        reflectObjPosConcave = reflectedObjHolder.localPosition;
    }

    void Start()
    {
        if (!IsSecondPosActive)
        {
            foreach (Transform _secondPoints in secondPoints)
            {
                _secondPoints.gameObject.SetActive(false);
            }
        }
    }

    public void SetObjectDistanceFromStraightMirror(float distanceValue)
    {
        // Object holder moves +distance and image holder -distance from their Awake positions, so
        // distance 2 gives x0+2 and x0-2.
        leftObjHolder.localPosition = new Vector3(leftObjPosCocaveMirror.x + distanceValue, leftObjPosCocaveMirror.y, leftObjPosCocaveMirror.z);
        reflectedObjHolder.localPosition = new Vector3(reflectObjPosConcave.x - distanceValue, reflectObjPosConcave.y, reflectObjPosConcave.z);
    }

    public void SetObjectDistanceFromCurvedMirror(float distanceValue, float lowVal, float highVal, bool isConcave)
    {
        // InverseLerp clamps: lowVal 0, highVal 5 and distance 3 give 0.6, and any distance past
        // highVal gives 1.
        float normalDistVal = Mathf.InverseLerp(lowVal, highVal, distanceValue);

        Vector3 reflectedObjStartPos = new Vector3(17f, reflectObjPosConcave.y, reflectObjPosConcave.z);
        Vector3 reflectedObjEndPos = new Vector3(12f, reflectObjPosConcave.y, reflectObjPosConcave.z);
        // Image holder x runs from 17 to 12 as the fraction rises (14 at 0.6); y and z always come
        // from the Awake position.
        reflectedObjHolder.localPosition = Vector3.Lerp(reflectedObjStartPos, reflectedObjEndPos, normalDistVal);

        Vector3 firstPoints01StartPos = new Vector3((isConcave ? 45 : 9.41f), (isConcave ? 25f : 0.85f), reflectObjPosConcave.z);
        Vector3 firstPoints01EndPos = new Vector3((isConcave ? 19:7.92f), (isConcave ? 7f : 3.09f), reflectObjPosConcave.z);
        
        Vector3 reflScaleStartPos = new Vector3((isConcave ? 1f : 0.54f), (isConcave ? 1f : 0.54f), (isConcave ? 1f : 0.54f));
        Vector3 reflScaleEndPos = new Vector3((isConcave ? 3.8f : 1.3f), (isConcave ? 3.8f : 1.3f), (isConcave ? 3.8f : 1.3f));
        
        // Check if the object is concave or convex
        if (isConcave)
        {
            // Enable or disabled box collider accoding to distanceValue
            mirrorObj.GetComponent<BoxCollider>().enabled = (distanceValue > highVal / 2) ? true : false;

            // Upper half of the range, e.g. distance 3 with highVal 5 (3 > 2.5): the ray point is
            // shown and the image scale lerps from 6.5 down to 4.1 at fraction 0.6.
            if (distanceValue > highVal / 2)
            {
                // Second fraction over the fixed 2.5–5 range drives image z from -5 toward -3;
                // distance 3 gives 0.2, so z is -4.6.
                float reflScaleNormVal = Mathf.InverseLerp(2.5f, 5f, distanceValue);

                if (!isReflectedPosSet)
                {
                    reflectedObj.transform.localPosition = new Vector3(reflectedObj.transform.localPosition.x, reflectedObj.transform.localPosition.y, -5f);
                    isReflectedPosSet = true;
                }
                firstPoints[1].gameObject.SetActive(true);
                reflectedObj.transform.eulerAngles = new Vector3(0f, -180f, 0f);
                

                firstPoints[1].localPosition = Vector3.Lerp(firstPoints01StartPos, firstPoints01EndPos, normalDistVal);
                reflectedObj.localScale = Vector3.Lerp(new Vector3(6.5f, 6.5f, 6.5f), new Vector3(2.5f, 2.5f, 2.5f), normalDistVal);
                reflectedObj.transform.localPosition = Vector3.Lerp(new Vector3(reflectedObj.transform.localPosition.x, reflectedObj.transform.localPosition.y, -5), new Vector3(reflectedObj.transform.localPosition.x, reflectedObj.transform.localPosition.y, -3), reflScaleNormVal);
            }
            else
            {
                // Lower half: the ray point is hidden and parked, and the image is placed at z
                // 9.76, flipped, and scaled from 1 to 3.8 by the fraction.
                firstPoints[1].gameObject.SetActive(false);
                firstPoints[1].localPosition = new Vector3(22, 8.9f, firstPoints[1].localPosition.z);
                reflectedObj.transform.localPosition = new Vector3(reflectedObj.transform.localPosition.x, reflectedObj.transform.localPosition.y, 9.76f);
                reflectedObj.transform.eulerAngles = new Vector3(0f, 180f, 180f);
                reflectedObj.localScale = Vector3.Lerp(reflScaleStartPos, reflScaleEndPos, normalDistVal);
                
                isReflectedPosSet = false;
            }
        }
        else
        {
            // Convex: image z lerps from 3 to 3.4 and scale from 0.54 to 1.3, keeping the current
            // x and y; the ray point stays visible.
            Vector3 reflStartPos = new Vector3(reflectedObj.transform.localPosition.x, reflectedObj.transform.localPosition.y, 3);
            Vector3 reflEndPos = new Vector3(reflectedObj.transform.localPosition.x, reflectedObj.transform.localPosition.y, 3.4f);

            reflectedObj.transform.localPosition = Vector3.Lerp(reflStartPos, reflEndPos, normalDistVal);
            reflectedObj.localScale = Vector3.Lerp(reflScaleStartPos, reflScaleEndPos, normalDistVal);
            firstPoints[1].gameObject.SetActive(true);
            firstPoints[1].localPosition = Vector3.Lerp(firstPoints01StartPos, firstPoints01EndPos, normalDistVal);
        }
        // The object holder is offset from the Awake position, or from the recorded convex start
        // position once SetNonRayObjects has swapped the holder for a convex mirror.
        Vector3 leftObjOrigin = (!isConcave && IsConvexInitialPosSet) ? leftObjPosCovexMirror : leftObjPosCocaveMirror;
        leftObjHolder.localPosition = new Vector3(leftObjOrigin.x + distanceValue, leftObjOrigin.y, leftObjOrigin.z);
    }

    public void SetObjectYPos(float yValue)
    {
        for (int i = 0; i < secondPoints.Length; i++)
        {
            // secondPointsPos needs at least as many entries as secondPoints; only y takes the new
            // value.
            secondPoints[i].localPosition = new Vector3(secondPointsPos[i].x, yValue, secondPointsPos[i].z);

            secondPoints[i].localPosition = new Vector3(secondPointsPos[i].x, yValue, secondPointsPos[i].z);
        }
    }

    public void SetSecondPoint(bool newValue)
    {
        foreach (Transform secondPoint in secondPoints)
        {
            secondPoint.gameObject.SetActive(newValue);
        }
    }

    public (float, float) GetFirstSecondPointYPos()
    {
        // Needs at least one entry in each array; the values are local, not world, y positions.
        return (firstPoints[0].localPosition.y, secondPoints[0].localPosition.y);
    }


    /// <summary>
    /// refObjects order: object holder, image holder, image object, then two ray points. It needs
    /// at least five entries, and firstPoints needs two slots.
    /// </summary>
    public void SetNonRayObjects(Transform[] refObjects)
    {
        if (!IsConvexInitialPosSet)
        {
            // Only the first swap to a different holder records convex origins; later calls keep
            // them, even after swapping back.
            if (leftObjHolder != refObjects[0])
            {
                leftObjPosCovexMirror = refObjects[0].transform.localPosition;
                reflectObjPosCovex = refObjects[1].transform.localPosition;
                IsConvexInitialPosSet = true;
            }
        }
        leftObjHolder = refObjects[0];
        reflectedObjHolder = refObjects[1];
        reflectedObj = refObjects[2];
        firstPoints[0] = refObjects[3];
        firstPoints[1] = refObjects[4];
    }
}
