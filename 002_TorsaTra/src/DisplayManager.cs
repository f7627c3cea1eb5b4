/*
 * Keeps one persistent instance that swaps which group of shell, electron, arrow and text objects
 * is visible, tints the electrons and writes numbers and a name into fixed TextMeshPro fields.
 * ShowObject first hides the group it recorded last time, then activates the new arrays and
 * remembers them. HideObject hides the arrays it is given and forgets any that match the
 * remembered ones by reference. Both paths end by updating the label fields, so callers pass the
 * same number array and name to each. Other scripts reach it through the static Instance set in
 * Awake.
 */
using System.Collections.Generic; // Namespace สำหรับการใช้งาน List และ Dictionary
using TMPro; // เพิ่มการใช้งาน TextMeshPro
using UnityEngine;

public class DisplayManager : MonoBehaviour
{
    /// <summary>
    /// Arrays last activated by ShowObject. ShowObject deactivates them before showing a new group,
    /// and HideObject sets them to null when it hides that same array reference.
    /// </summary>
    private GameObject[] currentShellDisplayedObject;
    private GameObject[] currentElectronDisplay;

    /// <summary>
    /// Filled in index order from the number array. When the two lengths differ, only the shorter
    /// count of fields is written.
    /// </summary>
    [SerializeField] private TextMeshProUGUI[] shownumber; // TMP_Text สำหรับแสดงค่าตัวเลข
    [SerializeField] private TextMeshProUGUI nameShow;   // TMP_Text สำหรับแสดงชื่อ

    private GameObject[] currentArrowDisplayObject;
    private GameObject currentTextDisplayObject;

    /// <summary>
    /// Set by the first instance to wake. Later copies destroy themselves, so every caller reaches
    /// the same object.
    /// </summary>
    public static DisplayManager Instance { get; private set; }



    private void Awake()
    {
        // สร้าง Singleton
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject); // ทำให้ DisplayManager อยู่ข้ามฉาก
        }
        else
        {
            Destroy(gameObject); // ถ้ามีอยู่แล้ว ให้ทำลาย Object นี้
        }
    }

    // ฟังก์ชันแสดง Object 3D และข้อความ 2D
    public void ShowObject(GameObject[] shell, GameObject[] electron, Color color, int[] number, string name, GameObject[] arrow,GameObject textObject)
    {
       


        // ลบ 3D Object เดิม
        if (currentShellDisplayedObject != null)
        {
            // Everything from the previous call is hidden first. Showing the same arrays again
            // therefore deactivates them and then reactivates them in the same call.
            foreach (GameObject item in currentShellDisplayedObject)
            {
                item.SetActive(false);
            }
        }
        // ลบ Text เดิม
        currentTextDisplayObject?.SetActive(false);


        // ลบ electron เดิม
        if (currentElectronDisplay != null)
        {
            foreach (GameObject item in currentElectronDisplay)
            {
                item.SetActive(false);
            }
        }

        // ลบ arrow เดิม
        if (currentArrowDisplayObject != null) 
        {
            foreach (GameObject item in currentArrowDisplayObject)
            {
                item.SetActive(false);
            }
        }
        
        // แสดง 3D Object ใหม่

        if (shell != null) //button
        {
            foreach (GameObject item in shell)
            {
                item.SetActive(true);
            }
            // Recorded only when a new array is given. With a null shell the old reference stays
            // even though its objects are now hidden, and the next call hides them again.
            currentShellDisplayedObject = shell;
        }
        
        if (electron != null) //button
        {
            foreach (GameObject item in electron)
            {
               
                item.SetActive(true);
            }
            currentElectronDisplay = electron;
        }

        if (arrow!=null)
        {
            foreach(GameObject item in arrow)
            {
                item.SetActive(true);
            }
            currentArrowDisplayObject = arrow;
        }
        // แสดง Text ใหม่
        textObject?.SetActive(true);
        // Unlike the arrays, the text reference is overwritten even with null. A call without a
        // text object leaves nothing for the next call to hide.
        currentTextDisplayObject = textObject;
        // Colouring runs after activation. The electron array may be null, which ElectronMatColor
        // skips.
        ElectronMatColor(electron, color);
        ShowText(number, name,color);

       
    }

    // ฟังก์ชันซ่อน Object 3D และข้อความ 2D
    public void HideObject(GameObject[] shellObjectToShow, GameObject[] electornObjectChange, int[] number, string name, GameObject[] arrow,GameObject textObject)
    {
        if(shellObjectToShow != null)
        {
            foreach (GameObject item in shellObjectToShow)
            {
                item.SetActive(false);
            }
            
        }

        if(electornObjectChange != null)
        {
            foreach(GameObject item in electornObjectChange)
            {
                item.SetActive(false);
            }
        }

        if(arrow != null)
        {
            foreach (GameObject item in arrow)
            {
                item.SetActive(false);
            }
        }

        // This is a reference comparison. The stored array is forgotten only if the caller passed
        // that very array, so hiding a different group leaves the record of the shown one intact.
        if (shellObjectToShow == currentShellDisplayedObject)
            currentShellDisplayedObject = null;

        if (electornObjectChange == currentElectronDisplay)
            currentElectronDisplay = null;

        if (arrow == currentArrowDisplayObject)
            currentArrowDisplayObject = null;

        // ซ่อน Text
        textObject?.SetActive(false);
        NullValueText(number, name);
    }


    /// <summary>
    /// Every material on each electron's Renderer gets the same colour. Electrons without a
    /// Renderer are skipped.
    /// </summary>
    private void ElectronMatColor(GameObject[] electron,Color color)
    {
        if(electron != null)
        {
            foreach(GameObject item in electron)
            {
                Renderer renderer = item.GetComponent<Renderer>();
                if(renderer != null)
                {
                    foreach (var mat in renderer.materials)
                    {
                        mat.color = color;
                    }

                }
            }
        }
    }

    // ฟังก์ชันแสดงข้อความ
    private void ShowText(int[] number,string name, Color color)
    {
        // อัปเดตค่าใน TMP_Text
        for (int i = 0; i < shownumber.Length &&  i < number.Length; i++)
        {
            // Example: with three fields and number {2, 8}, fields 0 and 1 show 2 and 8 in the
            // given colour, and field 2 keeps its previous text and colour.
            shownumber[i].text = number[i].ToString();
            shownumber[i].color = color;
        }
        nameShow.text = name;
        nameShow.color = color;
    }

    /// <summary>
    /// Clears the same fields ShowText would have written for this number array, plus the name.
    /// Colours are left as they were.
    /// </summary>
    private void NullValueText(int[] number, string name)
    {
        for(int  i = 0; i < shownumber.Length && i < number.Length; i++)
        {
            shownumber[i].text = "";
        }
        nameShow.text = "";
    }
}
