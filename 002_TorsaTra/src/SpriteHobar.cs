using DG.Tweening;
using UnityEngine;

/// <summary>
/// Hover grows the sprite and draws it, with its children, above others. Only one sprite is tracked
/// as hovered at a time.
/// </summary>
public class SpriteHobar : MonoBehaviour
{
    public Vector3 scaleUp = new Vector3(1.2f, 1.2f, 1.2f); // สเกลเมื่อขยาย
    public Vector3 scaleDown = new Vector3(1f, 1f, 1f); // สเกลเมื่อย่อ
    public float scaleDuration = 0.3f; // ระยะเวลาในการเปลี่ยนแปลงสเกล

    /// <summary>
    /// Static so that a newly hovered sprite can shrink the one hovered before it.
    /// </summary>
    private static GameObject currentlyHoveredSprite; // สถานะเก็บว่า GameObject ไหนถูกชี้เมาส์อยู่
    private SpriteRenderer spriteRenderer; // SpriteRenderer ของวัตถุ

    // ใช้สำหรับเก็บค่า Sorting Order ของวัตถุที่เคยถูกชี้เมาส์
    private static SpriteRenderer previousSpriteRenderer;

    void Start()
    {
        // เก็บ SpriteRenderer ของวัตถุนี้
        spriteRenderer = GetComponent<SpriteRenderer>();
    }

    void OnMouseEnter()
    {
        // ถ้ามี GameObject อื่นที่ถูกชี้เมาส์อยู่ก่อนหน้า ให้เปลี่ยนสเกลของมันกลับและเปลี่ยน Sorting Order กลับ
        if (currentlyHoveredSprite != null && currentlyHoveredSprite != this.gameObject)
        {
            // ลดสเกลของวัตถุก่อนหน้า
            if (currentlyHoveredSprite != null)
            {
                // A new tween on the same transform is started without killing the one already
                // running on it.
                currentlyHoveredSprite.transform.DOScale(scaleDown, scaleDuration).SetEase(Ease.InOutSine);
            }

            // เปลี่ยน Sorting Order ของวัตถุที่เคยถูกชี้เมาส์กลับ
            if (previousSpriteRenderer != null)
            {
                // Only the previous parent renderer is reset here. Its children keep order 1 until
                // its own OnMouseExit runs.
                previousSpriteRenderer.sortingOrder = 0;
            }
        }

        // ตั้งค่า GameObject ใหม่ที่ถูกชี้เมาส์
        currentlyHoveredSprite = this.gameObject;

        // ขยายสเกล
        transform.DOScale(scaleUp, scaleDuration).SetEase(Ease.InOutSine);

        // เปลี่ยน Sorting Order ของวัตถุนี้
        spriteRenderer.sortingOrder = 1;
        // GetComponentsInChildren includes the object itself, so this also sets its own order
        // again.
        SetChildSortingOrder(this.gameObject, 1); // เปลี่ยน Sorting Order ของลูกทั้งหมด

        // เก็บวัตถุนี้เป็น previous เมื่อเราชี้เมาส์เข้า
        previousSpriteRenderer = spriteRenderer;
    }

    void OnMouseExit()
    {
        // เมื่อเมาส์ออกจากวัตถุนี้ ลดขนาดกลับ
        transform.DOScale(scaleDown, scaleDuration).SetEase(Ease.InOutSine);

        // คืนค่า Sorting Order ของ SpriteRenderer กลับเป็นค่าเริ่มต้น
        spriteRenderer.sortingOrder = 0;
        // Order 0 is treated as the base value. Any order set in the editor is lost after the
        // first hover.
        ResetChildSortingOrder(this.gameObject); // คืนค่า Sorting Order ของลูกทั้งหมด

        // คืนสถานะ (ถ้าต้องการ)
        if (currentlyHoveredSprite == this.gameObject)
        {
            currentlyHoveredSprite = null;
        }
    }

    // ฟังก์ชันเปลี่ยน Sorting Order ให้ลูกทั้งหมด
    private void SetChildSortingOrder(GameObject parent, int order)
    {
        SpriteRenderer[] childRenderers = parent.GetComponentsInChildren<SpriteRenderer>();
        foreach (SpriteRenderer childRenderer in childRenderers)
        {
            childRenderer.sortingOrder = order; // เปลี่ยน Sorting Order ของลูก
        }
    }

    private void ResetChildSortingOrder(GameObject parent)
    {
        SpriteRenderer[] childRenderers = parent.GetComponentsInChildren<SpriteRenderer>();
        foreach (SpriteRenderer childRenderer in childRenderers)
        {
            childRenderer.sortingOrder = 0; // ตั้งค่ากลับเป็นลำดับพื้นฐาน
        }
    }
}
