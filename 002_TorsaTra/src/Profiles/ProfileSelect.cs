using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Profiles
{
    /// <summary>
    /// One of the three Division/District/Thana fields. It reads like the field it stands in
    /// for and opens the shared option list on tap.
    /// </summary>
    public class ProfileSelect : MonoBehaviour
    {
        [SerializeField] Button button;
        [SerializeField] TMP_Text title;
        [SerializeField] TMP_Text value;
        [SerializeField] TMP_Text error;
        [SerializeField] ProfileOptionList optionList;
        [SerializeField] Color valueColor = Color.white;
        [SerializeField] Color placeholderColor = new(1f, 1f, 1f, 0.45f);

        /// <summary>
        /// Empty until a list loads. OpenList refuses to open on an empty list, so a failed or
        /// pending load can't show a blank picker.
        /// </summary>
        Choice[] _options = Array.Empty<Choice>();
        string _selectedLabel = "";

        /// <summary>Fired only when the user actually picks something, so a write-back
        /// to <see cref="Select"/> never echoes into a change of state.</summary>
        public event Action<Choice> Picked;

        public int SelectedId { get; private set; }

        /// <summary>The field's rect, used to scroll it into view.</summary>
        public RectTransform Rect => (RectTransform)transform;

        public bool Interactable
        {
            get => button.interactable;
            set => button.interactable = value;
        }

        void Awake() => button.onClick.AddListener(OpenList);
        void OnDestroy() => button.onClick.RemoveListener(OpenList);

        void OnEnable()
        {
            Loc.OnTextChanged += Render;
            Render();
        }

        void OnDisable() => Loc.OnTextChanged -= Render;

        /// <summary>Installs a freshly loaded list. Null installs an empty list.</summary>
        public void SetOptions(Choice[] options)
        {
            _options = options ?? Array.Empty<Choice>();
            SetError(null);
        }

        /// <summary>
        /// Selects by id and shows <paramref name="label"/>, so the saved value renders
        /// before the list arrives. A stale id with no list behind it still shows its name
        /// rather than going blank.
        /// </summary>
        public void Select(int id, string label)
        {
            SelectedId = id;
            // A saved id shows its stored name until the list confirms or replaces it; id 0 always
            // shows blank.
            _selectedLabel = id > 0 ? (label ?? "") : "";
            // A match in the loaded list takes priority over the label passed in.
            foreach (Choice option in _options)
            {
                if (option.Id != id) continue;
                _selectedLabel = option.Label;
                break;
            }
            Render();
        }

        public void Clear() => Select(0, "");

        /// <summary>Shows the message in the error line; null clears it.</summary>
        public void SetError(string displayReady) => error.text = displayReady ?? "";

        void OpenList()
        {
            if (_options.Length == 0) return;
            optionList.Open(title.text, _options, SelectedId, choice =>
            {
                Select(choice.Id, choice.Label);
                SetError(null);
                Picked?.Invoke(choice);
            });
        }

        void Render()
        {
            // Both a zero id and a missing label fall back to the placeholder.
            bool empty = SelectedId <= 0 || _selectedLabel.Length == 0;
            value.text = empty
                ? ProfileText.Get("profile.select", "Select")
                : Utilities.TextRenderSystem.MultiLangText.Process(_selectedLabel);
            value.color = empty ? placeholderColor : valueColor;
        }
    }
}
