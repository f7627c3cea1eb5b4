/*
 * Lists the compounds shared by a set of element symbols as pooled text rows.
 * ShowCompoundsBetweenElements looks each symbol up in the ElementsCompoundsData asset and
 * intersects their compound lists. It then returns the previous rows to the pool and fetches one
 * row per compound that remains. Each compound string is split at its first space into a formula,
 * whose digits become subscripts, and a description. Start must run before any call, because it
 * creates the pool that both clearing and showing use.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;

public class ElementCompond : MonoBehaviour
{
    public ElementsCompoundsData elementCompoundData;  // ลักษณะข้อมูลธาตุและสารประกอบ
    public List<GameObject> showCompoundData;  // พื้นที่แสดงข้อความ

    // Prefab สำหรับแสดงข้อความ
    public GameObject compoundTextPrefab;  // Prefab ของข้อความ หรือ TextMeshPro Prefab
    public Transform compoundParent;  // พื้นที่สำหรับแสดงข้อความ

    private ObjectPool compoundTextPool;  // Pool สำหรับการจัดการ TextMeshPro instances

    private void Start()
    {

        // Creates 100 inactive rows under compoundParent up front. More are instantiated on demand
        // when the pool runs out.
        compoundTextPool = new ObjectPool(compoundTextPrefab, compoundParent, 100);  // สร้าง Pool ใหม่สำหรับ TextMeshPro
        ClearCompoundData();


    }

    public void ShowCompoundsBetweenElements(params string[] elements)
    {
        if (elements.Length == 0)
        {
            Debug.Log("No elements provided.");
            return;
        }

        // ลบข้อความเดิมออก
        ClearCompoundData();

        // ดึงข้อมูลของธาตุแต่ละธาตุ
        List<ElementsData> foundElements = new List<ElementsData>();
        // Stays null until a known symbol is found, so unknown symbols are skipped rather than
        // emptying the intersection.
        List<string> commonCompounds = null;

        foreach (var elementSymbol in elements)
        {
            // Symbols are matched exactly, case included. If the asset lists a symbol twice, the
            // first matching entry wins.
            ElementsData elementData = elementCompoundData.elements.FirstOrDefault(e => e.elementSymbol == elementSymbol);
            if (elementData != null)
            {
                foundElements.Add(elementData);

                // Example: if H lists {H2O, HCl} and O lists {H2O, CO2}, the list after both is
                // {H2O}. Each further symbol can only shrink it.
                if (commonCompounds == null)
                {
                    commonCompounds = new List<string>(elementData.compounds);
                }
                else
                {
                    // หาสารประกอบที่ร่วมกันระหว่างธาตุที่พบก่อนหน้า และ ธาตุใหม่
                    commonCompounds = commonCompounds.Intersect(elementData.compounds).ToList();
                }
            }
            else
            {
                Debug.LogWarning(elementSymbol + " not found in the data.");
            }
        }

        // Reached with null when no symbol matched, and with an empty list when the matches share
        // nothing. Both cases show the fallback row.
        if (commonCompounds != null && commonCompounds.Count > 0)
        {
            foreach (var compound in commonCompounds)
            {
                InstantiateCompoundText(compound);
            }
        }
        else
        {
            // The leading space makes the split give an empty formula and the message as the
            // description, so it is laid out like a regular row.
            InstantiateCompoundText(" No compounds found.");
        }
    }

    private void InstantiateCompoundText(string compoundData)
    {
        // แยกข้อมูลที่เป็นสารประกอบกับคำอธิบาย
        string[] parts = compoundData.Split(new char[] { ' ' }, 2);
        GameObject compoundTextInstance = compoundTextPool.GetObject();
        TextMeshProUGUI textComponent = compoundTextInstance.GetComponentInChildren<TextMeshProUGUI>();

        // Strings without a space are shown as they are.
        if (parts.Length >= 2)
        {
            string compoundName = parts[0];
            string description = parts[1];

           
            // Each run of digits is wrapped. For example, C6H12O6 becomes
            // C<sub>6</sub>H<sub>12</sub>O<sub>6</sub> in TextMeshPro rich text.
            string compoundWithSubscripts = Regex.Replace(compoundName, @"(\d+)", "<sub>$1</sub>"); //เพิ่มsubcript


            // The non-breaking spaces keep the gap between formula and description from
            // collapsing.
            textComponent.text = compoundWithSubscripts + "  \u00A0\u00A0\u00A0\u00A0\u00A0 " + description;
        }
        else
        {
            textComponent.text = compoundData;
        }
        compoundTextInstance.SetActive(true);
        showCompoundData.Add( compoundTextInstance );
    }
   

   
    /// <summary>
    /// Deactivates and re-queues every row shown last time, skipping rows that were destroyed. The
    /// list is then emptied so rows are not returned twice.
    /// </summary>
    private void ClearCompoundData()
    {
        // ลบ TextMeshPro ที่ถูกสร้างขึ้น
        foreach (var obj in showCompoundData)
        {
            if (obj != null)
            {
                compoundTextPool.ReturnObject(obj);
            }
        }
        showCompoundData.Clear();
     

    }
}
