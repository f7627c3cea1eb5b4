using TMPro;
using UnityEngine;

/// <summary>
/// A dropdown of a chapter's maths panel.
/// </summary>
public class UIDropdowns : MonoBehaviour
{
    [SerializeField] private TMP_Dropdown dropdown;

    public TMP_Dropdown GetTMP_Dropdown() => dropdown;
}
