/*
 * Extends the bottom tab bar with Inspector settings for a free button count and a locked color.
 */
using TMPro;
using DG.Tweening;
using Unity.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class BottomTabWithLock : BottomTabController
{
    [Header("Free Button Count (Only this project)")]
    [SerializeField] private int freeButtonCount = 3;
    [SerializeField] private Color lockedColor = Color.gray;
}
