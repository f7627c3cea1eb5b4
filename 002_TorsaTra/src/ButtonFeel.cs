using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// The shared press-and-release feel for ordinary Unity Buttons: a small lift while hovered,
/// a drop while pressed, and an additive ~HoverLight fill over the button's face image.
///
/// It installs itself once after the first scene loads and reads the pointer each frame. The
/// raycast is the same one the EventSystem would fire itself, so the control that lights up is
/// the one a press actually drives.
/// </summary>
public sealed class ButtonFeel : MonoBehaviour
{
  /// <summary>
  /// Positive values move the button up in anchored units; PressDrop moves it down, so a full press
  /// sits 3 below rest.
  /// </summary>
  private const float HoverLift = 2f;
  private const float PressDrop = 3f;
  private const float HoverLight = 0.12f;
  /// <summary>
  /// Seconds for a blend to go from 0 to 1, since Step advances by dt / Duration; at 60 fps that is
  /// about 0.0167 / 0.08, roughly 0.21 per frame.
  /// </summary>
  private const float Duration = 0.08f;
  /// <summary>
  /// With a still pointer, hover is re-raycast at most this often so a button that moves under the
  /// cursor is still picked up.
  /// </summary>
  private const float HoverPoll = 0.15f;
  private const string LightName = "~HoverLight";

  private static ButtonFeel _instance;

  private readonly List<Fx> _active = new List<Fx>();
  private readonly List<RaycastResult> _hits = new List<RaycastResult>();
  private PointerEventData _eventData;
  private EventSystem _eventSystem;
  private Button _hover;
  private Button _pressed;
  private Vector2 _pressPos;
  private float _pressedAt;
  private float _nextPoll;

  [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
  private static void Install()
  {
    // Guards against a second host if the install runs again, for example when domain reload is
    // disabled.
    if (_instance != null)
    {
      return;
    }
    var host = new GameObject("ButtonFeel") { hideFlags = HideFlags.HideInHierarchy };
    DontDestroyOnLoad(host);
    _instance = host.AddComponent<ButtonFeel>();
  }

  private void OnDisable()
  {
    foreach (var fx in _active)
    {
      Restore(fx);
    }
    _active.Clear();
  }

  private void LateUpdate()
  {
    var pointer = Pointer.current;
    var eventSystem = EventSystem.current;
    if (pointer != null && eventSystem != null)
    {
      ReadPointer(pointer, eventSystem);
    }
    else
    {
      // With no pointer or EventSystem, everything blends back to rest instead of freezing
      // mid-effect.
      _hover = _pressed = null;
    }
    // Unscaled time keeps the feel working while the game is paused with timeScale at 0.
    Step(_hover, _pressed, Time.unscaledDeltaTime);
  }

  private void ReadPointer(Pointer pointer, EventSystem eventSystem)
  {
    var position = pointer.position.ReadValue();
    var pressedNow = pointer.press.wasPressedThisFrame;
    if (pressedNow)
    {
      _pressed = Pick(position, eventSystem);
      _pressPos = position;
      _pressedAt = Time.unscaledTime;
    }
    else if (_pressed != null)
    {
      // A press that turned into a drag, or one already released, stops showing as pressed.
      if (_pressed.TryGetComponent(out CardTapGate gate) ? gate.PressDropped : (position - _pressPos).sqrMagnitude > eventSystem.pixelDragThreshold * eventSystem.pixelDragThreshold)
      {
        _pressed = null;
      }
      else if (!pointer.press.isPressed && Time.unscaledTime - _pressedAt >= Duration)
      {
        _pressed = null;
      }
    }

    // A touch has no hover between presses, so a finger that lifts leaves no lit button behind.
    if (pointer is Touchscreen)
    {
      _hover = null;
      return;
    }
    if (pressedNow || pointer.delta.ReadValue() != Vector2.zero || Time.unscaledTime >= _nextPoll)
    {
      _hover = Pick(position, eventSystem);
      _nextPoll = Time.unscaledTime + HoverPoll;
    }
  }

  private Button Pick(Vector2 position, EventSystem eventSystem)
  {
    // The event data is tied to one EventSystem, so it is rebuilt when the current one changes.
    if (_eventData == null || _eventSystem != eventSystem)
    {
      _eventData = new PointerEventData(eventSystem);
      _eventSystem = eventSystem;
    }
    _eventData.position = position;
    _hits.Clear();
    eventSystem.RaycastAll(_eventData, _hits);
    // Only the first hit with a live object counts, because that is the object the EventSystem
    // would send the press to.
    foreach (var hit in _hits)
    {
      if (hit.gameObject != null)
      {
        return ResolveButton(hit.gameObject);
      }
    }
    return null;
  }

  /// <summary>
  /// The button the hit would press for real: the nearest PointerDown handler, an interactable
  /// Button, and never a control that owns its own feel (HudKeyFace, HudSkinKey) or that opted
  /// out with NoButtonFeel.
  /// </summary>
  public static Button ResolveButton(GameObject hit)
  {
    var handler = ExecuteEvents.GetEventHandler<IPointerDownHandler>(hit);
    if (handler == null || !handler.TryGetComponent(out Button button) || !button.IsInteractable())
    {
      return null;
    }
    // These controls draw their own hover and press states.
    if (button.TryGetComponent(out HudKeyFace _) || button.TryGetComponent(out HudSkinKey _))
    {
      return null;
    }
    return button.GetComponentInParent<NoButtonFeel>() != null ? null : button;
  }

  internal void Step(Button hover, Button press, float dt)
  {
    if (hover != null) { Acquire(hover); }
    if (press != null) { Acquire(press); }

    // The loop runs backwards so RemoveAt does not skip the next entry.
    for (int i = _active.Count - 1; i >= 0; i--)
    {
      var fx = _active[i];
      if (fx.Button == null || !fx.Rect.gameObject.activeInHierarchy)
      {
        Restore(fx);
        _active.RemoveAt(i);
        continue;
      }
      // A button that stops being interactable fades out even while it is still hovered.
      bool interactable = fx.Button.IsInteractable() && (fx.Button == hover || fx.Button == press);
      fx.Hover = Mathf.MoveTowards(fx.Hover, interactable ? 1f : 0f, dt / Duration);
      fx.Press = Mathf.MoveTowards(fx.Press, interactable && fx.Button == press ? 1f : 0f, dt / Duration);
      Apply(fx);
      // Entries that are fully at rest are dropped, and Apply has already written the resting
      // position back.
      if (fx.Hover == 0f && fx.Press == 0f)
      {
        _active.RemoveAt(i);
      }
    }
  }

  private void Acquire(Button button)
  {
    foreach (var fx in _active)
    {
      if (fx.Button == button)
      {
        return;
      }
    }
    if (!(button.transform is RectTransform rect))
    {
      return;
    }
    var face = FindFace(button);
    _active.Add(new Fx
    {
      Button = button,
      Rect = rect,
      Face = face,
      Light = face != null ? GetLight(face) : null,
      Base = rect.anchoredPosition,
      Written = rect.anchoredPosition,
    });
  }

  private static void Apply(Fx fx)
  {
    var anchored = fx.Rect.anchoredPosition;
    // If a layout or other code moved the rect since the last write, that position becomes the new
    // rest, so the lift stacks on top of it instead of fighting it.
    if (anchored != fx.Written)
    {
      fx.Base = anchored;
    }
    // Hovered is +2. Pressed is -3, because the hover term falls to 0 as Press reaches 1.
    float lift = HoverLift * fx.Hover * (1f - fx.Press) - PressDrop * fx.Press;
    fx.Written = fx.Base + Vector2.up * lift;
    fx.Rect.anchoredPosition = fx.Written;

    if (fx.Light == null)
    {
      return;
    }
    // The glow scales with the face's own alpha, so a half-transparent face gets half the light.
    float alpha = HoverLight * fx.Hover * fx.Face.color.a;
    fx.Light.color = new Color(1f, 1f, 1f, alpha);
    fx.Light.enabled = alpha > 0.001f;
  }

  private static void Restore(Fx fx)
  {
    // The rest position is only restored if nothing else has moved the rect since it was last
    // written.
    if (fx.Rect != null && fx.Rect.anchoredPosition == fx.Written)
    {
      fx.Rect.anchoredPosition = fx.Base;
    }
    if (fx.Light != null)
    {
      fx.Light.enabled = false;
    }
  }

  /// <summary>
  /// The image that hosts the light: the first enabled, visible, non-filled Image under the
  /// Button whose nearest Button is this one.
  /// </summary>
  private static Image FindFace(Button button)
  {
    foreach (var image in button.GetComponentsInChildren<Image>(false))
    {
      // The existing light is skipped, and so are images that belong to a nested Button.
      if (!image.enabled || image.color.a < 0.05f || image.type == Image.Type.Filled || image.name == LightName
          || image.GetComponentInParent<Button>() != button)
      {
        continue;
      }
      return image;
    }
    return null;
  }

  private static Image GetLight(Image face)
  {
    // An existing child light is reused so that repeated acquires never stack duplicates.
    var existing = face.transform.Find(LightName);
    Image light;
    if (existing != null)
    {
      light = existing.GetComponent<Image>();
    }
    else
    {
      var go = new GameObject(LightName, typeof(RectTransform), typeof(CanvasRenderer), typeof(Image), typeof(LayoutElement))
      {
        layer = face.gameObject.layer,
      };
      var rect = (RectTransform)go.transform;
      rect.SetParent(face.transform, false);
      rect.anchorMin = Vector2.zero;
      rect.anchorMax = Vector2.one;
      rect.offsetMin = rect.offsetMax = Vector2.zero;
      // Ignoring layout keeps a layout group on the face from moving or sizing the overlay.
      go.GetComponent<LayoutElement>().ignoreLayout = true;
      light = go.GetComponent<Image>();
      light.raycastTarget = false;
      // Apply turns it on once there is a hover to show.
      light.enabled = false;
    }
    // Copying the face's sprite settings makes the overlay follow the face's exact shape,
    // including nine-slice borders.
    light.sprite = face.sprite;
    light.type = face.type;
    light.pixelsPerUnitMultiplier = face.pixelsPerUnitMultiplier;
    light.preserveAspect = face.preserveAspect;
    light.fillCenter = face.fillCenter;
    light.maskable = face.maskable;
    return light;
  }

  private sealed class Fx
  {
    public Button Button;
    public RectTransform Rect;
    public Image Face;     // hosts the light
    public Image Light;    // the ~HoverLight child
    public Vector2 Base;
    public Vector2 Written;
    public float Hover;
    public float Press;
  }
}
