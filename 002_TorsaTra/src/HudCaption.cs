using TMPro;
using UnityEngine;
using Utilities.TextRenderSystem;

/// <summary>
/// Gives one piece of HUD copy a Bangla source and a translation: the translation is looked
/// up by key, and the Bangla source still runs through the same MultiLangText pipeline as
/// every untranslated caption.
///
/// The Awake here makes this component the adapter's Owner, so the adapter's renders go
/// through Render().
///
/// Latin font: set here rather than on the TextMeshPro. It is a real dependency of the
/// prefab, and it is registered with TMP's MaterialReferenceManager at Awake so the font tag
/// the translations rely on resolves without a Resources lookup.
/// </summary>
[DisallowMultipleComponent]
[RequireComponent(typeof(TMP_Text), typeof(MultiLangTextAdapterAttachment))]
public class HudCaption : MonoBehaviour, IMultiLangTextOwner
{
  private const string SharedLatinFont = "\"LiberationSans SDF\"";

  [Tooltip("Key in the HudTexts table. Empty = always show the Bangla source on the adapter.")]
  [SerializeField] private string key;

  [Tooltip("HUD copy of the Latin body font (the outline lives in its material). Assigned here so it is a real dependency of the prefab, and registered with TMP so the <font> tag resolves without a Resources lookup.")]
  [SerializeField] private TMP_FontAsset latinFont;

  private MultiLangTextAdapterAttachment _adapter;

  public string Key => key;

  private void Awake()
  {
    _adapter = GetComponent<MultiLangTextAdapterAttachment>();
    // Taking ownership in Awake ensures that OnEnable's Refresh already renders through Render().
    _adapter.Owner = this;
    RegisterLatinFont();
  }

  private void OnEnable()
  {
    _adapter.Refresh();
  }

  private void OnDestroy()
  {
    // Ownership is only released if no other component has taken it over since.
    if (_adapter != null && _adapter.Owner == this)
    {
      _adapter.Owner = null;
    }
  }

  /// <summary>
  /// The Owner render contract: Bangla source in, fully rendered text out. The shared Latin
  /// font name in the result is swapped for this caption's own Latin font.
  /// </summary>
  public string Render(string authoredUnicode)
  {
    string translated = Loc.Resolve(key, MultiLangText.Process(authoredUnicode));
    if (string.IsNullOrEmpty(translated) || latinFont == null)
    {
      return translated;
    }
    // The name includes its quotes, so only the quoted font reference gets swapped, not bare
    // occurrences of the name.
    return translated.Replace(SharedLatinFont, "\"" + latinFont.name + "\"");
  }

  private void RegisterLatinFont()
  {
    if (latinFont == null)
    {
      Debug.LogWarning($"[{nameof(HudCaption)}] '{name}' has no Latin font assigned; English captions will use the shared font without the outline.", this);
      return;
    }
    // Registering an asset that is already known is harmless, so sharing it with other HUD
    // components is fine.
    MaterialReferenceManager.AddFontAsset(latinFont);
  }
}
