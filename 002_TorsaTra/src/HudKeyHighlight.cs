using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lights a HUD key's border - the Background child's Outline effect(s) - for "this is the
/// option currently in effect", such as the language the game is playing in.
///
/// Every Outline on the Background object is toggled together. Callers set the state with
/// SetActive.
/// </summary>
[DisallowMultipleComponent]
public class HudKeyHighlight : MonoBehaviour
{
  [Tooltip("Object that carries the Outline effect(s). Empty = the child named 'Background'.")]
  [SerializeField] private Transform background;

  private Outline[] _outlines;
  private bool _active;

  public bool IsActive => _active;

  private void Awake()
  {
    Apply();
  }

  public void SetActive(bool active)
  {
    _active = active;
    Apply();
  }

  private void Apply()
  {
    // Outlines are looked up once and cached; outlines added later are not seen.
    _outlines ??= ResolveOutlines();
    foreach (Outline outline in _outlines)
    {
      if (outline != null)
      {
        outline.enabled = _active;
      }
    }
  }

  private Outline[] ResolveOutlines()
  {
    Transform target = background != null ? background : transform.Find("Background");
    // With no target, an empty array makes Apply a no-op instead of failing on null.
    return target != null ? target.GetComponents<Outline>() : Array.Empty<Outline>();
  }
}
