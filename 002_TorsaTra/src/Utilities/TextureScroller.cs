/*
 * Scrolls a texture across a renderer by moving its material's main texture offset every frame.
 * When an overlay material is set, a copy of it is added as an extra material slot. Its index is
 * stored so the slot can be swapped by SetMaterial or removed on disable. Without an overlay, the
 * renderer's first existing material is scrolled instead. Tiling is stored separately and written
 * to the material only while isTitlingAvailable is true.
 */
using UnityEngine;

namespace Utilities
{
    [RequireComponent(typeof(Renderer))]
    public class TextureScroller : MonoBehaviour
    {
        [Header("Scroll Settings")]
        public float scrollSpeedX = 0.5f;
        public float scrollSpeedY = 0.0f;

        [Header("Overlay Material")]
        public Material overlayMaterial;

        private Renderer rend;
        private Material scrollingInstance;

        private Vector2 currentOffset;
        [SerializeField]
        private Vector2 currentTiling;

        public bool isTitlingAvailable = false;

        [Header("Disable Behaviour")]
        public bool removeOverlayOnDisable = false;

        /// <summary>
        /// −1 means no slot is owned; InitializeMaterials and OnDisable only remove a slot at an
        /// index inside the current materials array.
        /// </summary>
        private int overlayIndex = -1; // index ของ material layer ที่เราเพิ่ม

        void Start()
        {
            InitializeMaterials();
        }

        void OnEnable()
        {
            // Re-adds the overlay after OnDisable removed it. On the first enable, which runs
            // before Start, this can add the slot and Start then replaces it through overlayIndex
            // rather than adding a second one.
            if (removeOverlayOnDisable && scrollingInstance == null && overlayMaterial != null)
            {
                InitializeMaterials();
            }
        }

        void OnDisable()
        {
            if (!removeOverlayOnDisable) return;

            if (rend == null)
                rend = GetComponent<Renderer>();

            // ลบเฉพาะ material ที่เราเพิ่ม
            var materials = new System.Collections.Generic.List<Material>(rend.sharedMaterials);

            if (overlayIndex >= 0 && overlayIndex < materials.Count)
            {
                materials.RemoveAt(overlayIndex);
                // Only the slot this component added is removed; the object's other materials keep
                // their order.
                rend.sharedMaterials = materials.ToArray();
            }

            // release instance reference
            if (scrollingInstance != null)
            {
                scrollingInstance = null;
            }

            overlayIndex = -1;
        }

        private void InitializeMaterials()
        {
            rend = GetComponent<Renderer>();

            // ดึง material ทั้งหมด
            var materials = new System.Collections.Generic.List<Material>(rend.sharedMaterials);

            // ลบโอเวอร์เลย์เก่า ถ้ามี
            if (overlayIndex >= 0 && overlayIndex < materials.Count)
            {
                // Dropping the old slot first keeps repeated calls, such as SetMaterial or Start
                // after OnEnable, from stacking overlay copies.
                materials.RemoveAt(overlayIndex);
            }

            if (overlayMaterial != null)
            {
                // ใหม่ instance แล้ว add เข้า array
                scrollingInstance = new Material(overlayMaterial);
                materials.Add(scrollingInstance);
                overlayIndex = materials.Count - 1;
            }
            else
            {
                // ถ้าไม่ใช้ overlay material ใช้ material[0] เดิม
                overlayIndex = -1;
                scrollingInstance = materials[0];
            }

            rend.sharedMaterials = materials.ToArray();
            // Scrolling continues from the material's existing offset rather than from zero.
            currentOffset = scrollingInstance.mainTextureOffset;
        }

        void Update()
        {
            if (scrollingInstance == null) return;

            currentOffset.x += scrollSpeedX * Time.deltaTime;
            currentOffset.y += scrollSpeedY * Time.deltaTime;

            // Repeat wraps into 0 to 1; for example, 0.95 + 0.1 becomes 0.05, so the offset never
            // grows without bound.
            currentOffset.x = Mathf.Repeat(currentOffset.x, 1f);
            currentOffset.y = Mathf.Repeat(currentOffset.y, 1f);

            scrollingInstance.mainTextureOffset = currentOffset;

            if (isTitlingAvailable)
                scrollingInstance.mainTextureScale = currentTiling;
        }

        public void SetMaterial(Material currentScrollMaterial)
        {
            overlayMaterial = currentScrollMaterial;
            InitializeMaterials();
        }

        public void SetTilingValue(float resistivity)
        {
            // Y tiling is always twice X; for example, 3 gives (3, 6).
            currentTiling = new Vector2(resistivity, resistivity * 2);
        }

        /// <summary>
        /// Either axis can be set alone; a call with neither value leaves the tiling unchanged.
        /// </summary>
        public void SetTilingValue(float? x = null, float? y = null)
        {
            // ถ้าทั้ง x และ y ไม่เป็น null → ตั้งค่าทั้งคู่
            if (x.HasValue && y.HasValue)
            {
                currentTiling = new Vector2(x.Value, y.Value);
            }
            // ถ้าเฉพาะ x ไม่ null
            else if (x.HasValue)
            {
                currentTiling.x = x.Value;
            }
            // ถ้าเฉพาะ y ไม่ null
            else if (y.HasValue)
            {
                currentTiling.y = y.Value;
            }
            // ถ้าทั้ง x และ y เป็น null → ไม่ทำอะไร ยังคงรักษา currentTiling ปัจจุบัน
        }


        public void IsTiling()
        {
            // Flips the flag rather than setting it, so two calls restore the previous state.
            isTitlingAvailable = !isTitlingAvailable;
        }
    }
}
