// Stand-in for the EGF UI framework (EGF.UI): a panel that shows and hides its GameObject.
namespace EGF.UI
{
    public class UIPanelBase : UnityEngine.MonoBehaviour
    {
        public virtual void Show() => gameObject.SetActive(true);
        public virtual void Hide() => gameObject.SetActive(false);
    }
}
