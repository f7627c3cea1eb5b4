/*
 * Shows a titled, scrollable list of Choice values as a modal and reports the tapped one through a
 * callback. Open fills rows cloned from a hidden template, highlights the row whose id matches,
 * hides surplus rows and scrolls the highlighted row into view. Tapping a row closes the list
 * before the callback runs, and tapping the backdrop closes it with no callback.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Profiles
{
    /// <summary>
    /// A reused, scrolling list of choices shown as a modal over a backdrop that closes it.
    ///
    /// Rows are pooled and reused, never destroyed.
    /// </summary>
    public class ProfileOptionList : MonoBehaviour
    {
        [SerializeField] private TMP_Text title;
        [SerializeField] private ScrollRect scroll;
        [SerializeField] private RectTransform content;
        [SerializeField] private Button rowTemplate;
        [SerializeField] private Button backdrop;
        [SerializeField] private Color rowColor = Color.white;
        [SerializeField] private Color selectedRowColor = new Color(0.31f, 0.72f, 0.94f);

        private readonly List<Row> _rows = new List<Row>();
        private Choice[] _choices = Array.Empty<Choice>();
        private Action<Choice> _onPick;

        void Awake()
        {
            backdrop.onClick.AddListener(Close);
            // The template serves only to be cloned, so it must never be visible.
            rowTemplate.gameObject.SetActive(false);
        }

        void OnDestroy() => backdrop.onClick.RemoveListener(Close);

        /// <summary>Opens the modal. A <paramref name="selectedId"/> that matches no choice highlights nothing.</summary>
        public void Open(string heading, Choice[] choices, int selectedId, Action<Choice> onPick)
        {
            _choices = choices;
            _onPick = onPick;
            title.text = heading;

            int selected = -1;
            for (int i = 0; i < choices.Length; i++)
            {
                var row = RowAt(i);
                row.Index = i;
                row.Label.text = Utilities.TextRenderSystem.MultiLangText.Process(choices[i].Label);
                row.Background.color = choices[i].Id == selectedId ? selectedRowColor : rowColor;
                row.Button.gameObject.SetActive(true);
                if (choices[i].Id == selectedId)
                    selected = i;
            }
            // Rows beyond the new count stay in the pool, hidden, ready for a longer list later.
            for (int i = choices.Length; i < _rows.Count; i++)
                _rows[i].Button.gameObject.SetActive(false);

            gameObject.SetActive(true);
            // Forces layout so the content height reflects the new rows before the scroll position
            // is set.
            Canvas.ForceUpdateCanvases();
            // 1 is the top and the selected row maps linearly, e.g. index 2 of 5 gives 1 - 2/4 =
            // 0.5, while no selection, the first row or a single choice keeps the top.
            scroll.verticalNormalizedPosition = selected <= 0 || choices.Length < 2
                ? 1f
                : 1f - (float)selected / (choices.Length - 1);
        }

        public void Close() => gameObject.SetActive(false);

        Row RowAt(int index)
        {
            if (index < _rows.Count)
                return _rows[index];

            var button = Instantiate(rowTemplate, content);
            var row = new Row
            {
                Button = button,
                Background = button.targetGraphic as Image,
                Label = button.GetComponentInChildren<TMP_Text>(true),
            };
            // The listener reads row.Index at click time, so a reused row reports its current
            // index, not the one it had when it was created.
            button.onClick.AddListener(() => Pick(row.Index));
            _rows.Add(row);
            return row;
        }

        void Pick(int index)
        {
            // Ignores an index that falls outside the current choice list.
            if (index < 0 || index >= _choices.Length)
                return;
            var choice = _choices[index];
            // Closing before invoking lets the callback open the list again.
            Close();
            _onPick?.Invoke(choice);
        }

        sealed class Row
        {
            public Button Button;
            public Image Background;
            public TMP_Text Label;
            public int Index;
        }
    }
}
