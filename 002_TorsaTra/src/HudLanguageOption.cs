using UnityEngine;
using UnityEngine.UI;
using Utilities.Localization;

/// <summary>
/// One entry of the language grid: its native name, click-to-switch, a lit border when it is
/// the language the game is playing in, and - because the grid is a HUD dropdown - closing
/// the dropdown once the pick has been made.
/// </summary>
[DisallowMultipleComponent]
[RequireComponent(typeof(Button))]
public class HudLanguageOption : MonoBehaviour
{
  private Button _button;
  private HudKeyHighlight _highlight;
  private HudPanelKey _dropdown;
  private string _language;

  private void Awake()
  {
    _button = GetComponent<Button>();
    TryGetComponent(out _highlight);
    // Passing true finds the dropdown even while a parent is inactive during generation.
    _dropdown = GetComponentInParent<HudPanelKey>(true);
  }

  private void OnEnable()
  {
    // Listeners are paired with OnDisable so repeated enables never add a handler twice.
    _button.onClick.AddListener(Pick);
    Loc.OnTextChanged += Refresh;
    Refresh();
  }

  private void OnDisable()
  {
    _button.onClick.RemoveListener(Pick);
    Loc.OnTextChanged -= Refresh;
  }

  /// <summary>Set by the generating panel, which knows the table's codes and native names.</summary>
  public void Bind(string code, string nativeName)
  {
    _language = code;
    name = "LanguageOption_" + code;
    var caption = GetComponentInChildren<Utilities.TextRenderSystem.MultiLangTextAdapterAttachment>(true);
    if (caption != null)
    {
      caption.SetText(nativeName);
      caption.Refresh();
    }
    else
    {
      Debug.LogWarning($"[HudLanguageOption] '{name}' has no caption to show '{nativeName}'.", this);
    }
    // Bind can run after OnEnable has refreshed with a null code, so the highlight is refreshed
    // again here.
    Refresh();
  }

  private void Pick()
  {
    // The language code is used as given; Choose receives null if Bind never ran.
    LanguageSwitcherController.Choose(_language);
    if (_dropdown != null)
    {
      _dropdown.Close();
    }
  }

  private void Refresh()
  {
    if (_highlight != null)
    {
      _highlight.SetActive(_language == Loc.CurrentLanguage);
    }
  }
}
