/*
 * Shows or hides a set of label objects together. Two buttons flip the same shared state. Labels
 * start visible; Start applies that state, colors the indicator text and subscribes ToggleLabels
 * to each assigned button, and OnDestroy removes those subscriptions.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LabelButtonController : MonoBehaviour
{
    [SerializeField] private GameObject[] labels;
    [SerializeField] private float fadeDuration = 0.2f; 
    [SerializeField] private TextMeshProUGUI labelBtnImage;
    [SerializeField] private Button labelButton;
    [SerializeField] private Button subMenuLabelBtn;
    [SerializeField] private Color selectedColor;
    [SerializeField] private Color defaultColor;

    private bool _isActive = true;
    
    private void Start()
    {
        SetLabelsActive(_isActive); 
        UpdateUI();
        
        if (labelButton != null)
        {
            labelButton.onClick.AddListener(ToggleLabels);
        }
        if (subMenuLabelBtn != null)
        {
            subMenuLabelBtn.onClick.AddListener(ToggleLabels);
        }
    }

    private void OnDestroy()
    {
        if (labelButton!=null)
        {
            labelButton.onClick.RemoveListener(ToggleLabels);
        }

        if (subMenuLabelBtn!=null)
        {
            subMenuLabelBtn.onClick.RemoveListener(ToggleLabels);
        }
    }

    private void ToggleLabels()
    {
            // Both buttons land here, so a press on either flips the one shared state.
            _isActive = !_isActive;
            SetLabelsActive(_isActive);
            UpdateUI();
    }

    private void SetLabelsActive(bool state)
    {
        // A missing array and null entries are skipped.
        if (labels == null) return;
        foreach (var label in labels)
        {
            if (label != null)
            {
                label.SetActive(state);
            }
        }
    }


    private void UpdateUI()
    {
        if (labelBtnImage != null)
        {
            // The text shows selectedColor while the labels are visible and defaultColor while
            // they are hidden.
            labelBtnImage.color = _isActive ? selectedColor : defaultColor;
        }
    }
}
