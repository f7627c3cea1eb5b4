/*
 * Implements a tab bar for the stations. Each entry pairs a tab button with a panel and an
 * optional background image. Show activates one panel, recolours every tab and tracks the current
 * index. OnEnable wires each button to Show with its own index, then opens the start station.
 * OnDisable removes the buttons' runtime listeners, so the next OnEnable does not add duplicates.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DalnoTo
{
    /// <summary>
    /// স্টেশন বার — ট্যাব বাটনে ক্লিক করলে সংশ্লিষ্ট প্যানেল দেখায়, বাকিগুলো লুকায়।
    /// প্রতি স্টেশনে ট্যাব বাটন + প্যানেল assign করো।
    /// </summary>
    public class IsotopeStationManager : MonoBehaviour
    {
        [Header("৪টি স্টেশন — HTML ডেমোর ক্রম অনুসারে")]
        [SerializeField] private List<StationEntry> stations = new List<StationEntry>();
        [SerializeField] private int startStationIndex;

        [Header("ট্যাব রং")]
        [SerializeField] private Color activeTabColor = new Color(0.30f, 0.55f, 1.00f);
        [SerializeField] private Color inactiveTabColor = new Color(0.16f, 0.19f, 0.28f);

        /// <summary>
        /// Index of the station last shown. Starting at -1 makes the first Show count as a change,
        /// so it plays the pop sound. The value survives a disable/enable cycle, so showing the
        /// same station again later is silent.
        /// </summary>
        private int _current = -1;

        /// <summary>একটি স্টেশন: ট্যাব বাটন, প্যানেল আর ঐচ্ছিক ট্যাব background।</summary>
        [Serializable]
        public class StationEntry
        {
            [Tooltip("সাব-ট্যাব বাটন, যেমন \"১ · আইসোটোপ কী?\"")]
            public Button tabButton;
            [Tooltip("এই স্টেশনের প্যানেল — বাছাই করলে বাকিগুলো লুকাবে")]
            public GameObject panel;
            [Tooltip("ঐচ্ছিক — ট্যাব বাটনের background Image (active/inactive রং দেখাতে)")]
            public Image tabBackground;
        }

        private void OnEnable()
        {
            for (int i = 0; i < stations.Count; i++)
            {
                // The lambda needs its own copy of i. The for variable is shared across
                // iterations, so capturing i directly would make every button call
                // Show(stations.Count).
                int idx = i;
                if (stations[i].tabButton != null)
                    stations[i].tabButton.onClick.AddListener(() => Show(idx));
            }
            Show(startStationIndex);
        }

        private void OnDisable()
        {
            foreach (var s in stations)
            {
                if (s.tabButton != null)
                    s.tabButton.onClick.RemoveAllListeners();
            }
        }

        /// <summary>একটি স্টেশন দেখাও, অন্যগুলো লুকাও।</summary>
        public void Show(int index)
        {
            // Out-of-range indices return early and leave panels, tab colours and _current
            // untouched. For example, startStationIndex 4 with four stations leaves the scene's
            // initial panel states in place.
            if (index < 0 || index >= stations.Count) return;
            bool changed = index != _current;
            _current = index;
            for (int i = 0; i < stations.Count; i++)
            {
                var s = stations[i];
                bool on = i == index;
                if (s.panel != null) s.panel.SetActive(on);
                if (s.tabBackground != null)
                    s.tabBackground.color = on ? activeTabColor : inactiveTabColor;
            }
            if (changed) AudioManager.Pop();
        }
    }
}
