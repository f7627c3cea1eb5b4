/*
 * Raises OnClick on a mouse press, which needs a collider on this object, and lets callers swap
 * the displayed sprite.
 */
using UnityEngine;

public class WorldIconButton : MonoBehaviour
{
    public SpriteRenderer iconRenederer;

    public event System.Action OnClick;

    private void OnMouseDown()
    {
        OnClick?.Invoke();
    }

    public void SetIcon(Sprite icon)
    {
        iconRenederer.sprite = icon;
    }
}
