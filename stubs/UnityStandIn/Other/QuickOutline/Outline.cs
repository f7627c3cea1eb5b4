// Stand-in for the Quick Outline asset (namespace QuickOutline): the outline component keeps its
// settings; nothing is drawn.
namespace QuickOutline
{
    public class Outline : UnityEngine.MonoBehaviour
    {
        [UnityEngine.SerializeField] private float outlineWidth = 2f;
        public float OutlineWidth { get => outlineWidth; set => outlineWidth = value; }
    }
}
