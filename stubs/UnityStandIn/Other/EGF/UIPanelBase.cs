// Stand-in for the EGF UI framework (EGF.UI): a panel that shows and hides its GameObject, and pops a
// rect in from a smaller scale.
using DG.Tweening;
using UnityEngine;

namespace EGF.UI
{
    public class UIPanelBase : MonoBehaviour
    {
        [SerializeField] protected GameObject m_Panel;

        public virtual void Show() => gameObject.SetActive(true);
        public virtual void Hide() => gameObject.SetActive(false);

        /// <summary>Scales the rect from startScale up to its full size over duration seconds.</summary>
        protected void RectPopIn(RectTransform rect, float startScale, float duration)
        {
            if (rect == null) return;
            rect.localScale = Vector3.one * startScale;
            rect.DOScale(1f, duration);
        }
    }
}
