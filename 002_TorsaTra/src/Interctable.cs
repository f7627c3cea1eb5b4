/*
 * Connects a Clickable to the shared DisplayManager. Each click shows this object's shells,
 * electrons, arrows, numbers and name, tinted with its own SpriteRenderer colour. A static
 * activeObject remembers which instance was clicked last. Clicking another instance shows its
 * group, which makes DisplayManager hide the previous one. Start hides this object's shells,
 * electrons and text so nothing is visible before the first click.
 */
using UnityEngine;

public class Interctable : MonoBehaviour
{
    [SerializeField] protected Clickable m_clickable;
    [SerializeField] protected GameObject[] shellDisplay; // 3D Object ที่ต้องการนำมาแสดง
    [SerializeField] protected GameObject[] electronDisplay; // 3D Object ที่ต้องการนำมาแสดง

    [SerializeField] protected int[] number;
    [SerializeField] protected string name;

    [SerializeField] protected GameObject[] arrow;

    [SerializeField] protected GameObject textObject; // Object ข้อความที่ต้องการแสดง

    /// <summary>
    /// Shared across all instances, so it holds at most one clicked object at a time.
    /// </summary>
    static Interctable activeObject;


    private void Start()
    {
        

        if (shellDisplay !=null)
        {
            foreach (GameObject item in shellDisplay)
            {
                item.SetActive(false);
            }
        }
        if (electronDisplay != null) 
        {
            foreach (GameObject item in electronDisplay)
            {
                item.SetActive(false);
            }
        
        }
        if (textObject != null)
            textObject.SetActive(false);


    }
    


    private void OnEnable()
    {
        // Subscribing here and unsubscribing in OnDisable stops a disabled object from reacting to
        // clicks. m_clickable must be assigned in the Inspector.
        m_clickable.OnClickedEvent += OnClickEvent;

    }

    private void OnDisable()
    {
        m_clickable.OnClickedEvent -= OnClickEvent; 
    }

    private void OnClickEvent()
    {
        // On a second click on the same object the record is cleared but nothing is hidden, so the
        // next click shows the group again.
        if(activeObject == this)
        {
            activeObject = null;
            return;
        }

        Activate();
        activeObject = this;

    }

   

    private void Activate()
    {
        Debug.Log($"DisplayManager.Instance: {DisplayManager.Instance}");
        Debug.Log($"textObjectDisplay: {shellDisplay}");
        Debug.Log($"objectToChange: {electronDisplay}");
        if (DisplayManager.Instance == null)
        {
            Debug.LogError("DisplayManager.Instance is null.");
            return;
        }

        // Both arrays are required here, although DisplayManager itself accepts null for either.
        if (shellDisplay == null || electronDisplay == null)
        {
            Debug.LogError("textObjectDisplay or objectToChange is not assigned.");
            return;
        }
        // Requires a SpriteRenderer on this object; its colour tints both the electrons and the
        // labels.
        Color color =transform.GetComponent<SpriteRenderer>().color;
        

        // เรียกใช้ DisplayManager สำหรับแสดง 3D Object และ Text
        DisplayManager.Instance.ShowObject(shellDisplay, electronDisplay, color, number, name, arrow, textObject);
       
    }

    private void Deactivate()
    {
        // ซ่อน Object และ Text
        DisplayManager.Instance.HideObject(shellDisplay,electronDisplay, number, name, arrow, textObject);
    }
}
