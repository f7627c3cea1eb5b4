/*
 * Manages a row of snap slots that dragged element copies can drop into, and keeps the compound
 * list in step with what is placed. While dragging, the snap area sprite is tinted whenever the
 * copy is inside the area's collider bounds. On release, a copy is destroyed if it is outside the
 * area, near no empty snap point, or near a slot holding the same name. Otherwise it fills the
 * first empty slot, gets a remove button on that slot's first child, and the compounds are
 * recomputed. Removing an entry shifts later entries one slot left.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SnapController : MonoBehaviour
{
    public ElementCompond elementCompond;
    public Transform snapArea;
    public float snapRange = 0.5f;
    public List<Transform> snapPoints;
    public bool snapToRotation;
    public Color highlightColor = Color.green;
    public Color originalColor;
    private SpriteRenderer snapAreaRenderer;
    private bool isHighlighted = false;
    /// <summary>
    /// Same length as snapPoints, with a null entry marking an empty slot. Start creates it, so no
    /// drag may end before Start runs.
    /// </summary>
    private List<Dragable> snappedObjects;

    void Start()
    {
        // Filled with snapPoints.Count nulls; for example, three snap points give [null, null,
        // null].
        snappedObjects = new List<Dragable>(new Dragable[snapPoints.Count]);
        snapAreaRenderer = snapArea.GetComponent<SpriteRenderer>();

        if (snapAreaRenderer != null)
        {
            snapAreaRenderer.material.color = originalColor;
        }

        Debug.Log("Found " + snapPoints.Count.ToString() + " snap points.");
    }

    public void OnDrag(Dragable draggableObject)
    {
        // The highlight is switched only on entering or leaving the area, so the renderer is not
        // rewritten on every drag frame.
        if (IsInSnapArea(draggableObject.transform.position) && !isHighlighted)
        {
            HighlightSnapArea(true);
        }
        else if (!IsInSnapArea(draggableObject.transform.position) && isHighlighted)
        {
            HighlightSnapArea(false);
        }
    }

    public void OnDragEnded(Dragable draggableObject)
    {
        // Stops any DOTween tweens on the dropped object before it is moved or destroyed.
        DOTween.Kill(draggableObject.transform);
        HighlightSnapArea(false);

        if (!IsInSnapArea(draggableObject.transform.position))
        {
            Destroy(draggableObject.gameObject);
            return;
        }

        bool isSameType = false;
        bool isNewObject = false;

        // The loop stops at the first nearby snap point whose slot is empty or holds the same
        // name. A nearby slot holding a different name is passed over.
        for (int i = 0; i < snapPoints.Count; i++)
        {
            if (Vector3.Distance(draggableObject.transform.position, snapPoints[i].position) <= snapRange)
            {
                // A duplicate is found only when this nearby slot holds an object with the same
                // GameObject name. The same name in another slot is not compared.
                if (i < snappedObjects.Count && snappedObjects[i] != null && snappedObjects[i].name == draggableObject.name)
                {
                    isSameType = true;
                    break;
                }
                else if (i < snappedObjects.Count && snappedObjects[i] == null)
                {
                    // AddDraggableObject fills the first empty slot, not necessarily slot i.
                    // Dropping near slot 2 while slot 0 is empty puts the object in slot 0, and
                    // that call also positions the object, wires its button and refreshes the
                    // compounds.
                    AddDraggableObject(draggableObject);
                    // IndexOf finds the slot AddDraggableObject just chose, so the positioning and
                    // button wiring below target that same slot.
                    int slot = snappedObjects.IndexOf(draggableObject);
                    SnapToPosition(draggableObject, snapPoints[slot], slot);

                    // Each snap point's first child holds the remove button; GetChild(0) throws if
                    // the point has no children.
                    GameObject childButton = snapPoints[slot].transform.GetChild(0).gameObject;
                    if (childButton != null)
                    {
                        ConfigureButton(childButton, draggableObject.gameObject, slot);
                        Debug.Log($"Configured button for draggable object at snap point {slot}");
                    }

                    isNewObject = true;
                    break;
                }
            }
        }

        // A duplicate and a failed placement end the same way: the copy is destroyed.
        if (isSameType)
        {
            Destroy(draggableObject.gameObject);
        }
        else if (!isNewObject)
        {
            Destroy(draggableObject.gameObject);
        }
    }

    /// <summary>
    /// Uses the collider's axis-aligned world bounds. If the area has no collider, nothing is ever
    /// inside it.
    /// </summary>
    private bool IsInSnapArea(Vector3 position)
    {
        Collider collider = snapArea.GetComponent<Collider>();
        if (collider != null)
        {
            return collider.bounds.Contains(position);
        }
        return false;
    }

    /// <summary>
    /// isHighlighted changes only when the renderer exists. Without one, OnDrag keeps requesting
    /// the same change.
    /// </summary>
    private void HighlightSnapArea(bool highlight)
    {
        if (snapAreaRenderer != null)
        {
            snapAreaRenderer.color = highlight ? highlightColor : originalColor;
            isHighlighted = highlight;
        }
    }

    public void AddDraggableObject(Dragable draggableObject)
    {
        // Looks up the Dragable again on the argument's own GameObject and returns early only if
        // that lookup fails.
        Dragable draggableScript = draggableObject.GetComponent<Dragable>();
        if (draggableScript == null)
        {
            Debug.LogWarning("The provided GameObject does not have a Dragable component.");
            return;
        }

        for (int i = 0; i < snappedObjects.Count; i++)
        {
            // The first empty slot wins. When every slot is full, the method does nothing.
            if (snappedObjects[i] == null)
            {
                snappedObjects[i] = draggableScript;
                

                SnapToPosition(draggableObject, snapPoints[i], i);

                GameObject childButton = snapPoints[i].transform.GetChild(0).gameObject;
                if (childButton != null)
                {
                    ConfigureButton(childButton, draggableObject.gameObject, i);
                    childButton.SetActive(true);
                    Debug.Log($"Configured button for draggable object at snap point {i}");
                }

                UpdateCompounds();
                break;
            }
        }
    }

    private void ConfigureButton(GameObject childButton, GameObject tempDraggableObject, int index)
    {
        Button childButtonComponent = childButton.GetComponentInChildren<Button>();
        if (childButtonComponent != null)
        {
            childButtonComponent.onClick.RemoveAllListeners();
            // The lambda captures the object and index. After entries shift, this must be called
            // again to bind the button to the new slot, and RemoveAllListeners keeps the old
            // binding from firing too.
            GameObject currentDraggableObject = tempDraggableObject;
            childButtonComponent.onClick.AddListener(() =>
            {
                HandleButtonClick(childButton, currentDraggableObject, index);
            });
        }
        else
        {
            Debug.LogWarning($"Button component not found in child button at index: {index}");
        }
    }

    private void HandleButtonClick(GameObject childButton, GameObject tempDraggableObject, int index)
    {
        // UpdateSnapPoints empties the slot before UpdateCompounds reads the slots. This leaves
        // out the removed element even though Destroy only takes effect later in the frame.
        if (tempDraggableObject != null)
        {
            childButton.SetActive(false);
            Destroy(tempDraggableObject);
            UpdateSnapPoints(index);
            UpdateCompounds();
        }
        else
        {
            Debug.LogWarning("tempDraggableObject is null in HandleButtonClick for index: " + index);
        }
    }

    /// <summary>
    /// Compacts slots leftwards from the removed index. Example with slots [A, B, C] and index 0:
    /// slot 0 takes B, slot 1 takes C, and the last slot is emptied with its button hidden, giving
    /// [B, C, null].
    /// </summary>
    private void UpdateSnapPoints(int destroyedIndex)
    {
        snappedObjects[destroyedIndex] = null;

        for (int i = destroyedIndex; i < snappedObjects.Count - 1; i++)
        {
            if (snappedObjects[i + 1] != null)
            {
               

                snappedObjects[i] = snappedObjects[i + 1];
                SnapToPosition(snappedObjects[i], snapPoints[i],i);

                GameObject childButton = snapPoints[i].transform.GetChild(0).gameObject;
                if (childButton != null)
                {
                    childButton.SetActive(true);
                    ConfigureButton(childButton, snappedObjects[i].gameObject, i);
                    Debug.Log($"Child button activated for snapped object at index {i}");
                }
            }
            else
            {
                // An empty right neighbour leaves this slot empty and hides its button.
                snappedObjects[i] = null;
                DeactivateChildButton(i);
            }
        }

        // The last slot is emptied either because its entry was copied one slot left or because it
        // was already empty.
        snappedObjects[snappedObjects.Count - 1] = null;
        DeactivateChildButton(snappedObjects.Count - 1);
    }

    /// <summary>
    /// index is not used here. The object moves instantly, with no tween.
    /// </summary>
    private void SnapToPosition(Dragable draggableObject, Transform snapPoint, int index)
    {
       
        draggableObject.transform.position = snapPoint.position;
        if (snapToRotation)
        {
            draggableObject.transform.rotation = snapPoint.rotation;
        }
    }

    private void DeactivateChildButton(int index)
    {
        if (index >= 0 && index < snapPoints.Count)
        {
            GameObject childButton = snapPoints[index].transform.GetChild(0).gameObject;
            if (childButton != null)
            {
                childButton.SetActive(false);
                Debug.Log($"Child button deactivated at snap point {index}");
            }
        }
    }

    /// <summary>
    /// Symbols are the GameObject names of the occupied slots, in slot order. For any compound to
    /// be found, these names must equal elementSymbol values in the data.
    /// </summary>
    private void UpdateCompounds()
    {
        List<string> elementSymbols = new List<string>();

        for (int i = 0; i < snappedObjects.Count; i++)
        {
            if (snappedObjects[i] != null)
            {
                elementSymbols.Add(snappedObjects[i].name);
            }
        }

        elementCompond.ShowCompoundsBetweenElements(elementSymbols.ToArray());
    }
}
