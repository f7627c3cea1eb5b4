/*
 * Annotates the progressive wave with crest and trough markers by handling the static top and
 * bottom events of ProgressiveWaveRenderar. A crest spawns up to two timed vertical bars plus a
 * text object, and keeps one reusable "Crest" indicator. A trough spawns one flipped "Trough"
 * indicator. Each frame the spawned objects drift right at one unit per second.
 * definitionObjectList and countBar track the bars, and the object-destroyed event prunes the list
 * so a new pair can start once it is empty.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static ObjectDestroyEventHandler;
using static ProgressiveWaveRenderar;

public class ProgressiveWaveSimDefinition : MonoBehaviour
{
    [SerializeField] Transform ver_Bar;
    [SerializeField] Transform text3D;
    [SerializeField] Transform indicatorWithText;
    [SerializeField] List<Transform> definitionObjectList;
    int countBar = 0;
    Transform _goT;
    Transform bar1;
    Transform bar2;
    Transform text;
    Transform textIndicator;
    Transform textIndicatorF;
    [SerializeField] Vector3 sp;
    [SerializeField] Vector3 spF;

    void Start()
    {
        definitionObjectList.Clear();
    }

    private void OnEnable()
    {
        // These are static events, so every enabled instance receives crossings from every
        // ProgressiveWaveRenderar; OnDisable removes the subscriptions through
        // ClearDynamicValuesOnValueChanged.
        ProgressiveWaveRenderar.OnFirstPointReachedTop += TransverseWaveEdge_OnFirstPointReachedTop;
        ProgressiveWaveRenderar.OnFirstPointReachedBottom += TransverseWaveEdge_OnFirstPointReachedBottom;
        ObjectDestroyEventHandler.OnObjectDestroyed += ObjectDestroyEventHandler_OnObjectDestroyed;
    }
    private void OnDisable()
    {
        ClearDynamicValuesOnValueChanged();
    }

    /// <summary>
    /// Because this method is public and also unsubscribes the handlers, calling it from outside
    /// leaves them off until the next OnEnable. The two indicators are destroyed only when the list
    /// holds something.
    /// </summary>
    public void ClearDynamicValuesOnValueChanged()
    {
        ProgressiveWaveRenderar.OnFirstPointReachedTop -= TransverseWaveEdge_OnFirstPointReachedTop;
        ProgressiveWaveRenderar.OnFirstPointReachedBottom -= TransverseWaveEdge_OnFirstPointReachedBottom;
        ObjectDestroyEventHandler.OnObjectDestroyed -= ObjectDestroyEventHandler_OnObjectDestroyed;

        // Destroy any definition objects
        if (definitionObjectList.Count > 0)
        {
            for (int i = 0; i < definitionObjectList.Count; i++)
            {
                Destroy(definitionObjectList[i].gameObject);
            }
            definitionObjectList.Clear();
            countBar = 0;
            if (textIndicator != null) { Destroy(textIndicator?.gameObject); }
            if (textIndicatorF != null) { Destroy(textIndicatorF?.gameObject); }

        }

    }

    private void ObjectDestroyEventHandler_OnObjectDestroyed(object sender, OnObjectDestroyedEvArgs e)
    {

        CheckForIteration(e.thisGameObject);
    }

    private void TransverseWaveEdge_OnFirstPointReachedTop(object sender, OnFirstPointReachedTopEventArgs e)
    {
        if (gameObject.activeInHierarchy)
        {
            InstantiateIndicatorBar(e);
        }

        // The crest indicator is created on the first crest event and only relabelled afterwards,
        // so at most one exists. This branch runs even when the bars are skipped because the
        // object is inactive.
        if (textIndicator == null)
        {
            textIndicator = Instantiate(indicatorWithText, e.pointPos + sp, transform.rotation, transform);

        }
        textIndicator.GetComponent<AngleIndicatorWithTextController>().SetText("Crest");

    }
    private void TransverseWaveEdge_OnFirstPointReachedBottom(object sender, OnFirstPointReachedTopEventArgs e)
    {
        if (!gameObject.activeInHierarchy) { return; }
        if (textIndicatorF == null)
        {
            textIndicatorF = Instantiate(indicatorWithText, e.pointPos + spF, transform.rotation, transform);
            textIndicatorF.GetComponent<AngleIndicatorWithTextController>().GetSpriteRenderer().flipY = true;
            textIndicatorF.GetComponent<AngleIndicatorWithTextController>().SetText("Trough");
            // After the sprite flip, the text is moved 0.5 units down so it sits below the flipped
            // sprite.
            textIndicatorF.GetComponent<AngleIndicatorWithTextController>().GetTextMeshPro().gameObject.transform.position = new Vector3(textIndicatorF.GetComponent<AngleIndicatorWithTextController>().GetTextMeshPro().gameObject.transform.position.x,
                textIndicatorF.GetComponent<AngleIndicatorWithTextController>().GetTextMeshPro().gameObject.transform.position.y - 0.5f, textIndicatorF.GetComponent<AngleIndicatorWithTextController>().GetTextMeshPro().gameObject.transform.position.z);


        }
    }


    private void InstantiateIndicatorBar(OnFirstPointReachedTopEventArgs e)
    {
        // Only the first two crest events after a reset spawn anything. With countBar 0 the event
        // creates bar1; with countBar 1 it creates bar2 and the text. From 2 onward nothing is
        // spawned until CheckForIteration or ClearDynamicValuesOnValueChanged sets countBar back
        // to 0.
        if (countBar < 2)
        {
            _goT = Instantiate(ver_Bar, e.pointPos + new Vector3(-0.2f, 0.8f, 0f), transform.rotation, transform);
            Destroy(_goT.gameObject, 5.5f);
            if (countBar == 0)
            {
                bar1 = _goT.transform;
                definitionObjectList.Add(bar1);
            }
            else
            {

                text = Instantiate(text3D, e.pointPos + new Vector3(1.1f, 2.3f, 0f), transform.rotation, transform);
                Destroy(text.gameObject, 4.5f);
                bar2 = _goT.transform;
                definitionObjectList.Add(bar2);
                definitionObjectList.Add(text);
            }

            countBar++;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Unity's overloaded null check is true for destroyed objects, so pieces removed by their
        // timers stop being moved.
        if (bar1 != null) BarTextTransformation(bar1);
        if (bar2 != null) BarTextTransformation(bar2);
        if (text != null) BarTextTransformation(text);
        if (textIndicatorF != null) BarTextTransformation(textIndicatorF);
        if (textIndicator != null) BarTextTransformation(textIndicator);
    }

    /// <summary>
    /// The parameter hides Component.transform, so the object passed in is moved, not this one;
    /// Translate uses that object's local axes.
    /// </summary>
    private void BarTextTransformation(Transform transform)
    {
        transform.Translate(Vector3.right * 1f * Time.deltaTime);
    }

    void CheckForIteration(GameObject gameObject)
    {
        foreach (Transform item in definitionObjectList)
        {
            if (gameObject.name.Contains(item.name))
            {
                definitionObjectList.Remove(item);
                // Leaving the loop right after Remove is required, since continuing a foreach over
                // a modified List throws InvalidOperationException.
                break;
            }
        }
        if (definitionObjectList.Count == 0)
        {
            countBar = 0;

        }

    }


}
