using UnityEngine;
using UnityEngine.UI;

namespace Guides
{
    /// <summary>
    /// Puts a help button on anything with a <see cref="Button"/>. Place it on the button in the
    /// inspector and pick the kind. Many buttons can open the same kind of guide.
    ///
    /// Clicking closes the HudPanelKey panel it is on first, so the button can live on a panel and
    /// the cards appear over a closed panel rather than over a doubled-up screen.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Button))]
    public class GuideButton : MonoBehaviour
    {
        [SerializeField] private GuideKind kind;

        private Button _button;
        private GuideHost _host;
        private HudPanelKey _panelKey;

        private void Awake()
        {
            _button = GetComponent<Button>();
            // The true arguments let a button on an inactive panel still find its host and panel.
            _host = GetComponentInParent<GuideHost>(true);
            _panelKey = GetComponentInParent<HudPanelKey>(true);

            if (_host == null)
                Debug.LogWarning($"[GuideButton] '{name}' has no GuideHost above it, so it will do nothing.", this);
        }

        /// <summary>
        /// Listener is tied to enable state, so a disabled button holds no subscription and never
        /// adds it twice.
        /// </summary>
        private void OnEnable() => _button.onClick.AddListener(Open);
        private void OnDisable() => _button.onClick.RemoveListener(Open);

        private void Open()
        {
            if (_host == null) return;
            // The panel closes before the host opens, so the guide lands over a closed panel.
            if (_panelKey != null) _panelKey.Close();
            _host.Open(kind);
        }
    }
}
