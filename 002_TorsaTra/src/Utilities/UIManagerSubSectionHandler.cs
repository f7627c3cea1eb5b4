/*
 * Shows the sub-section buttons and panels configured for whichever section is selected. When
 * UseUIManagerSubSections is set, Start waits one frame, shows section 0, and hooks each section
 * tab button to ShowSubSectionsFor with that button's index; the tab buttons are read by
 * reflection from the button list source. ShowSubSectionsFor reuses pooled button instances,
 * labels them from the section's sub-section names, collects the buttons and panels, and reports
 * them through OnSubSectionAdded and OnButtonsShown. Clicking the section title toggles the
 * sub-section buttons. A context-menu command rebuilds subSectionInfos from the chapter manager's
 * section list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UIInteractions; // Needed for UIInteractionController link

namespace Utilities
{
    public class UIManagerSubSectionHandler : MonoBehaviour, ISubSectionButtonSource
    {
        /// <summary>
        /// Indexed by section position: entry i belongs to the i-th tab button, and to the i-th
        /// name when syncing.
        /// </summary>
        [SerializeField] private List<SubSectionInfo> subSectionInfos = new List<SubSectionInfo>();

        [Header("Reference to your section list source")]
        [SerializeField] private MonoBehaviour sectionButtonListSource;
        [SerializeField] private ChapterInfoManager sectionListSource;

        /// <summary>
        /// subSectionButton is the template that GetPooledButton instantiates when every pooled
        /// button is in use.
        /// </summary>
        [Header("UI References")]
        [SerializeField] private Transform subSectionButton;

        /// <summary>
        /// Holds every button ever created; a button counts as free exactly when its object is
        /// inactive.
        /// </summary>
        private readonly List<Transform> _buttonPool = new List<Transform>();
        /// <summary>
        /// Holds the buttons shown for the current section, so the toggle can show them again.
        /// </summary>
        private readonly List<Transform> _currentlyVisibleButtons = new List<Transform>();

        [Header("Voluntary Subsection Setup")]
        public bool UseUIManagerSubSections = false;

        [Header("Sync Options")]
        [SerializeField] private bool _syncSectionNamesOnly = false;

        private bool _subSectionsVisible = true;
        private UIInteractionController _uiInteractionController;

        public List<Transform> ButtonPool => _buttonPool;

        public event Action<List<Transform>> OnButtonsShown;
        public event Action<List<Transform>> OnButtonsHidden;
        public event Action<List<UnityEngine.UI.Button>, List<GameObject>> OnSubSectionAdded;
        public List<UnityEngine.UI.Button> CurrentActiveSubSectionButtons { get; private set; } = new List<UnityEngine.UI.Button>();
        public List<GameObject> CurrentActiveSubSectionPanels { get; private set; } = new List<GameObject>();
        /// <summary>
        /// Stays -1 until ShowSubSectionsFor first accepts an index.
        /// </summary>
        public int CurrentSectionIndex { get; private set; } = -1;

        // Logic-specific: Retrieves private list to link section clicks to UI Populate
        private List<BottomPanelButton> m_ButtonList => 
            sectionButtonListSource != null ? sectionButtonListSource.GetType().GetField("m_ButtonList", 
            System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)?.GetValue(sectionButtonListSource) 
            as List<BottomPanelButton> : null;

        private void Awake()
        {
            // Listen to the manager that gets your JSON data
            ChapterInfoManager.OnChapterReady += HandleChapterReady;
        }

        private void Start()
        {
            _uiInteractionController = UIInteractionController.Instance ?? FindAnyObjectByType<UIInteractionController>();

            // Safe discovery for TabController
            if (sectionButtonListSource == null)
            {
                sectionButtonListSource = FindAnyObjectByType<BottomTabController>();
            }

            if (sectionListSource == null)
            {
                sectionListSource = FindAnyObjectByType<ChapterInfoManager>();
            }

            // The section title text gets a Button, added if absent, so that clicking the title
            // toggles the sub-section buttons.
            if (_uiInteractionController?.SectionTitleOnSubSection != null)
            {
                var buttonObj = _uiInteractionController.SectionTitleOnSubSection.gameObject;
                if (buttonObj.GetComponent<Button>() == null)
                {
                    buttonObj.AddComponent<Button>();
                }
                buttonObj.GetComponent<Button>().onClick.AddListener(ToggleSubSectionVisibility);
            }

            if (UseUIManagerSubSections)
            {
                StartCoroutine(SetDelayedInitialization());
            }
        }

        private void OnDestroy() => ChapterInfoManager.OnChapterReady -= HandleChapterReady;

        private void HandleChapterReady(ChapterData data) { }

        private IEnumerator SetDelayedInitialization()
        {
            yield return null; // Wait for other components to load data
            InitializeFirstSection();
            HookButtonEvents();
        }

        private void HookButtonEvents()
        {
            var buttons = m_ButtonList;
            if (buttons == null) return;

            for (int i = 0; i < buttons.Count; i++)
            {
                // Copies i so each lambda captures its own index. The for-loop variable is shared,
                // so without the copy every click would see the final value.
                int index = i;
                Button btn = buttons[i].GetComponent<Button>();
                if (btn != null)
                {
                    btn.onClick.AddListener(() => ShowSubSectionsFor(index));
                }
            }
        }

        private void InitializeFirstSection()
        {
            if (subSectionInfos.Count > 0) ShowSubSectionsFor(0);
        }
        /// <summary>
        /// Indexes outside subSectionInfos are ignored, so a tab with no configured entry changes
        /// nothing.
        /// </summary>
        private void ShowSubSectionsFor(int sectionIndex)
        {
            if (sectionIndex < 0 || sectionIndex >= subSectionInfos.Count) return;

            _subSectionsVisible = true;
            var sectionInfo = subSectionInfos[sectionIndex];
            CurrentSectionIndex = sectionIndex;

            // Title logic
            if (_uiInteractionController?.SectionTitleOnSubSection != null)
            {
                _uiInteractionController.SectionTitleOnSubSection.text = sectionInfo.sectionName;
            }

            // Clear using foreach
            foreach (var t in _buttonPool)
            {
                // Deactivating every pooled button first marks them all free, so the loop below
                // reuses them before it instantiates new ones.
                t.gameObject.SetActive(false);
            }
            CurrentActiveSubSectionButtons.Clear();
            CurrentActiveSubSectionPanels.Clear();
            _currentlyVisibleButtons.Clear();

            var targetParent = _uiInteractionController?.SubsectionButtonParent ?? transform;

            // Instantiation
            for (int i = 0; i < sectionInfo.subSectionNames.Count; i++)
            {
                var buttonTransform = GetPooledButton(targetParent);
                buttonTransform.SetParent(targetParent, false);
                // Activating the button right away takes it out of the free set; otherwise the
                // next GetPooledButton call would return the same button.
                buttonTransform.gameObject.SetActive(true);

                var tmpText = buttonTransform.GetComponentInChildren<TextMeshProUGUI>();
                if (tmpText != null) tmpText.text = sectionInfo.subSectionNames[i];

                var button = buttonTransform.GetComponent<Button>();
                if (button != null) CurrentActiveSubSectionButtons.Add(button);

                _currentlyVisibleButtons.Add(buttonTransform);
            }

            var parentObj = _uiInteractionController?.SubsectionButtonParent?.gameObject;
            // The button container is shown only for sections with at least one sub-section.
            if (parentObj != null) parentObj.SetActive(sectionInfo.subSectionNames.Count > 0);

            foreach (var panel in sectionInfo.subSectionPanels)
            {
                CurrentActiveSubSectionPanels.Add(panel);
            }

            // OnSubSectionAdded receives the live lists, which are cleared and refilled on the
            // next call; OnButtonsShown gets a copy.
            OnSubSectionAdded?.Invoke(CurrentActiveSubSectionButtons, CurrentActiveSubSectionPanels);
            OnButtonsShown?.Invoke(new List<Transform>(_currentlyVisibleButtons));
        }

        /// <summary>
        /// Showing reactivates the remembered buttons. The hide branch leaves them active and only
        /// raises OnButtonsHidden with a copy of the list.
        /// </summary>
        public void ToggleSubSectionVisibility()
        {
            _subSectionsVisible = !_subSectionsVisible;
            if (_subSectionsVisible)
            {
                foreach (var buttonTransform in _currentlyVisibleButtons)
                    buttonTransform.gameObject.SetActive(true);

                OnButtonsShown?.Invoke(new List<Transform>(_currentlyVisibleButtons));
            }
            else
            {
                OnButtonsHidden?.Invoke(new List<Transform>(_currentlyVisibleButtons));
            }
        }

        /// <summary>
        /// Returns the first inactive pooled button, or creates an inactive one from the template
        /// under parent. The pool only grows: showing 4 sub-sections after a section with 2 reuses
        /// 2 buttons and creates 2, leaving 4 pooled.
        /// </summary>
        private Transform GetPooledButton(Transform parent)
        {
            foreach (var button in _buttonPool)
            {
                if (!button.gameObject.activeSelf)
                    return button;
            }
            var newButton = Instantiate(subSectionButton, parent);
            newButton.gameObject.SetActive(false);
            _buttonPool.Add(newButton);
            return newButton;
        }

        // Synchronization logic
        private void SyncSectionsWithManager()
        {
            List<string> managerNames = null;

            if (sectionListSource != null)
            {
                // Reads the manager's m_SectionList field by reflection, whether public or not. A
                // missing field, or a field of another type, yields null.
                managerNames = sectionListSource.GetType()
                    .GetField("m_SectionList",
                        System.Reflection.BindingFlags.Instance |
                        System.Reflection.BindingFlags.NonPublic |
                        System.Reflection.BindingFlags.Public)
                    ?.GetValue(sectionListSource) as List<string>;
            }

            if (managerNames == null || managerNames.Count == 0 || sectionListSource == null)
            {
                Debug.LogError("[UIManagerSubSectionHandler] No Section List Source was found. Assign ChapterInfoManager in Inspector.", this);
                return;
            }

            if (_syncSectionNamesOnly)
            {
                // Names-only mode renames entries by position, up to the shorter list. With 5
                // manager names and 3 entries, the first 3 entries are renamed and the other 2
                // names are ignored.
                int count = Mathf.Min(managerNames.Count, subSectionInfos.Count);
                for (int i = 0; i < count; i++)
                {
                    subSectionInfos[i].sectionName = managerNames[i];
                }
                return;
            }

            // Full mode rebuilds the list in the manager's order, keyed by name. Null or unnamed
            // entries are left out of the lookup, and for repeated names the first entry wins.
            var oldLookup = new Dictionary<string, SubSectionInfo>();

            foreach (var entry in subSectionInfos)
            {
                if (entry != null && !string.IsNullOrEmpty(entry.sectionName) && !oldLookup.ContainsKey(entry.sectionName))
                {
                    oldLookup.Add(entry.sectionName, entry);
                }
            }

            var rebuilt = new List<SubSectionInfo>();

            // For example, old [A, B, C] and manager [B, D, A] give [B, D, A]: B and A are reused,
            // D is created with only its name, and C is dropped. A name repeated in the manager
            // list adds the same entry object twice.
            foreach (var sectionName in managerNames)
            {
                if (oldLookup.TryGetValue(sectionName, out var existingEntry))
                {
                    rebuilt.Add(existingEntry);
                }
                else
                {
                    rebuilt.Add(new SubSectionInfo
                    {
                        sectionName = sectionName,
                    });
                }
            }

            subSectionInfos = rebuilt;

            Debug.Log($"[UIManagerSubSectionHandler] Synced {rebuilt.Count} sections.");
        }

        // Context menu for manual trigger
        [ContextMenu("Sync With UI Manager")]
        public void RefreshManually() => SyncSectionsWithManager();
    }
}
