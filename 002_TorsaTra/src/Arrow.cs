/*
 * Arrow visual made of a body and a head. The head is placed and turned from the body's transform.
 * Colors go to two materials, while a shared counter hands out the next test material pair. Input
 * arrives by SendMessage from a body collider child, and this class turns it into its OnSetOffset,
 * OnDragBody and OnSelected events; any exception thrown while invoking handlers is caught and
 * ignored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Arrow : MonoBehaviour
{
    public event Action OnDragBody;
    public event Action<Vector3> OnSetOffset;
    public event Action<bool> OnSelected;
    public Color arrowColor = Color.blue;
    public GameObject body;
    public GameObject head;
    public Material bodyMaterial;
    public Material headMaterial;
    public GameObject bodyT;
    public GameObject headT;

    [SerializeField]
    private Material[] bodyMaterials;
    [SerializeField]
    private Material[] headMaterials;

    public Animator fadeInOutAnimator;

    /// <summary>
    /// Static, so every arrow shares it: successive SetColor calls across arrows take successive
    /// material indices.
    /// </summary>
    private static int arrowCount = 0;

    void OnEnable()
    {
        UpdateHeadPosition();
        fadeInOutAnimator.StopPlayback();
    }

    public void SetColor(Color color)
    {
        bodyMaterial.SetColor("_BaseColor", color);
        headMaterial.SetColor("_BaseColor", color);
        SetTestMaterials();

    }

    void SetTestMaterials()
    {
        // Wraps the index at the body array's length, and headMaterials is read with the same
        // counter. With three materials, successive calls pick 0, 1, 2, 0.
        if(arrowCount >= bodyMaterials.Length)
        {
            arrowCount = 0;
        }
        bodyT.GetComponent<MeshRenderer>().material = bodyMaterials[arrowCount];
        headT.GetComponent<MeshRenderer>().material = headMaterials[arrowCount];
        arrowCount++;

        // Each call schedules a reset of the shared counter to 0 after 0.5 seconds.
        StartCoroutine(WaitForCountReset());
    }

    IEnumerator WaitForCountReset()
    {
        yield return new WaitForSeconds(0.5f);
        arrowCount = 0;
        StopAllCoroutines();
    }

    public void UpdateHeadPosition()
    {
        head.transform.rotation = Quaternion.LookRotation(body.transform.forward);
        // The head keeps the body's local x and y; its z is (body z + scale z × 0.1) × 2, so body
        // z 0.5 with scale z 1 gives 1.2.
        head.transform.localPosition = new Vector3(body.transform.localPosition.x, body.transform.localPosition.y, (body.transform.localPosition.z + body.transform.localScale.z * 0.1f) * 2);
    }

    void UpdateOffset(Vector3 mousePosition)
    {
        try
        {
            OnSetOffset(transform.position - mousePosition);

        }
        catch (Exception e)
        {
            //Do nothing
        }
    }

    void UpdateBodyPosition()
    {
        try
        {
            OnDragBody?.Invoke();
        }
        catch (Exception e)
        {
            //Do nothing
        }
    }

    void OnArrowBodySelect(bool selected)
    {
        try
        {
            OnSelected?.Invoke(selected);

        }
        catch (Exception e)
        {
            //Do nothing
        }
    }

    public void PlayFadeInFadeOut()
    {
        fadeInOutAnimator.SetTrigger("FadeInOut");
    }
}
