using UnityEngine;

/// <summary>
/// Asset holding a shall array and a neme string, used as they stand.
/// </summary>
public class ElementData : ScriptableObject
{
    // กำหนดตัวแปรต่าง ๆ ที่ต้องการใน Scriptable Object นี้
    public int[] shall; // ข้อมูลของ Z shall
    public string neme; // ชื่อของ circle

}
