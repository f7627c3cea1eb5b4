/*
 * Runs a two-screen menu: a pooled grid of class cards built once from menuData in Start, and a
 * books screen filled through AllSubjectMenuLoader.Populate when a class opens. _mode records
 * which screen is showing and guards every transition, so repeated taps, Escape or back buttons
 * cannot swap twice. Opening a class flips its card away, optionally waits openDelay on a DOTween
 * delayed call, then swaps screens; going back turns the remembered card in again. When
 * AllSubjectMenuState holds a saved class, Start reopens its books and then restores scroll and
 * the flipped book, an order that needs Populate to have run first.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Utilities;

public class ClassMenuLoader : MonoBehaviour
{
    [SerializeField] AllClassesMenuDataSO menuData;
    [SerializeField] Transform cardParent;
    [SerializeField] ClassCardController classCardPrefab;
    [SerializeField] AllSubjectMenuLoader bookGridLoader;

    [Tooltip("Pool ceiling: max classes expected, plus a small buffer. Grows past this automatically if ever exceeded.")]
    [SerializeField] int poolCeiling = 4;

    [Header("Screens (each its own container; authored Classes on / Books off)")]
    [SerializeField] TMPro.TextMeshProUGUI panelTitle;
    [SerializeField] TMPro.TextMeshProUGUI panelSubTitle;
    [SerializeField] GameObject classesScreen;
    [SerializeField] string classPanelTitle;
    [SerializeField] string classPanelSubTitle;
    [SerializeField] GameObject booksScreen;
    [SerializeField] string bookPanelTitle;
    [SerializeField] string bookPanelSubTitle;

    /// <summary>
    /// Listeners are added in OnEnable and removed in OnDisable, so each button carries exactly one
    /// ShowClasses while enabled.
    /// </summary>
    [SerializeField] Button[] backButtons;

    [Tooltip("Seconds between tapping a class (its flip starts right away) and the Books screen swapping in. 0 = swap immediately.")]
    [SerializeField, Min(0f)] float openDelay;

    PooledCardPool<ClassCardController> _pool;
    ShowHideAnimator _classesAnimator;
    ShowHideAnimator _booksAnimator;
    Sprite _defaultClassImage;
    /// <summary>
    /// Keyed by ClassSO.Key; if two classes share a key, the later card wins the entry.
    /// </summary>
    readonly Dictionary<string, ClassCardController> _cardsByKey = new Dictionary<string, ClassCardController>();
    /// <summary>
    /// Starts as Classes, the enum's default, which matches the screens forced on and off in Start.
    /// </summary>
    Mode _mode;
    /// <summary>
    /// Remembered so ShowClasses can turn that card back in.
    /// </summary>
    ClassCardController _lastOpenedCard;
    /// <summary>
    /// Set only while a delayed open is pending; OpenClass drops taps while it is set.
    /// </summary>
    Tween _openTween;

    enum Mode
    {
        Classes,
        Books
    }

    void Awake()
    {
        // With a missing prefab or parent, _pool stays null and BuildClassCards later does
        // nothing.
        if (classCardPrefab == null || cardParent == null)
        {
            Debug.LogError($"[{nameof(ClassMenuLoader)}] classCardPrefab/cardParent not assigned on '{name}'.", this);
            return;
        }

        _pool = new PooledCardPool<ClassCardController>(classCardPrefab, cardParent);
        _pool.Prewarm(poolCeiling);

        if (classCardPrefab.coverImage != null)
            _defaultClassImage = classCardPrefab.coverImage.sprite;

        // The animators are optional; Swap falls back to SetActive when one is missing.
        if (classesScreen != null)
            classesScreen.TryGetComponent(out _classesAnimator);
        if (booksScreen != null)
            booksScreen.TryGetComponent(out _booksAnimator);
    }

    void OnEnable()
    {
        if (backButtons == null) return;
        foreach (Button button in backButtons)
        {
            if (button != null)
                button.onClick.AddListener(ShowClasses);
        }
    }

    void OnDisable()
    {
        // Killing the pending open means ShowBooks never runs for a class tapped just before
        // disable.
        _openTween?.Kill();
        _openTween = null;

        if (backButtons == null) return;
        foreach (Button button in backButtons)
        {
            if (button != null)
                button.onClick.RemoveListener(ShowClasses);
        }
    }

    void Start()
    {
        if (menuData == null || bookGridLoader == null || classesScreen == null || booksScreen == null)
        {
            Debug.LogError($"[{nameof(ClassMenuLoader)}] menuData/bookGridLoader/classesScreen/booksScreen not all assigned on '{name}'.", this);
            return;
        }

        BuildClassCards();

        // Forces the Classes-on, Books-off state whatever the scene was saved with, before any
        // resume.
        if (!classesScreen.activeSelf)
            classesScreen.SetActive(true);
        if (booksScreen.activeSelf)
            booksScreen.SetActive(false);

        // Coming back from a book: open the class the user was in, at the same scroll position,
        // instead of the default fresh start...see AllSubjectMenuState.
        if (AllSubjectMenuState.TryTakeBooks(menuData, out ClassSO resumedClass, out Vector2 resumedScroll, out SubjectId resumedBook))
        {
            // The card the user had opened is shown flipped away again.
            _cardsByKey.TryGetValue(resumedClass.Key, out _lastOpenedCard);
            // If the saved class has no card, TryGetValue leaves _lastOpenedCard null and this is
            // skipped.
            _lastOpenedCard?.SetFlippedAway();

            // Populate inside ShowBooks rebuilds the book map and resets the horizontal scroll, so
            // both restores must follow it or they would be undone or find no card.
            ShowBooks(resumedClass);
            bookGridLoader.RestoreScroll(resumedScroll);
            bookGridLoader.RestoreFlippedBook(resumedBook);
        }

        ApplyPanelText();
    }

    void Update()
    {
        // Escape is handled only on the books screen.
        if (_mode != Mode.Books)
            return;

        // Keyboard.current is null when no keyboard is present.
        if (Keyboard.current != null && Keyboard.current.escapeKey.wasPressedThisFrame)
        {
            // Another back handler gets the key first; only when none takes it does this go
            // back to the classes screen.
            if (BackMediator.TryHandle())
                return;

            ShowClasses();
        }
    }

    void BuildClassCards()
    {
        if (_pool == null) return;

        int index = 0;
        foreach (ClassSO classData in menuData.classes)
        {
            // Null entries take no pool slot, so the card indices stay contiguous.
            if (classData == null) continue;

            ClassCardController card = _pool.Get(index);
            index++;

            card.name = classData.Key;
            // A fixed suffix is appended to every class's display name.
            card.SetName(classData.DisplayName + " বই দেখুন");
            card.SetCaption(classData.containsCaption);
            if (card.coverImage != null)
                card.coverImage.sprite = classData.classImage != null ? classData.classImage : _defaultClassImage;

            _cardsByKey[classData.Key] = card;

            if (card.button == null) continue;
            CardTapGate.Attach(card.button);
            // Pooled cards keep old listeners, so they are cleared before the handler for this
            // class is added.
            card.button.onClick.RemoveAllListeners();
            card.button.onClick.AddListener(() => OpenClass(classData, card));
        }

        _pool.SetActiveCount(index);
    }

    void OpenClass(ClassSO classData, ClassCardController card)
    {
        // Ignores taps while the books screen is up or an open is already pending.
        if (_mode == Mode.Books || _openTween != null || PointerTravelGuard.ShouldIgnoreClick())
            return;

        _lastOpenedCard = card;
        // The flip starts at once, even when the screen swap is delayed.
        card.FlipAway();

        if (openDelay <= 0f)
        {
            ShowBooks(classData);
            return;
        }

        _openTween = DOVirtual.DelayedCall(openDelay, () =>
        {
            // Cleared first, so once the books are shown, a later open is no longer blocked.
            _openTween = null;
            ShowBooks(classData);
        });
    }

    void ShowBooks(ClassSO classData)
    {
        if (_mode == Mode.Books)
            return;

        _mode = Mode.Books;
        bookGridLoader.Populate(classData);
        Swap(booksScreen, _booksAnimator, classesScreen, _classesAnimator);
        ApplyPanelText();
    }

    void ShowClasses()
    {
        if (_mode == Mode.Classes)
            return;

        _mode = Mode.Classes;
        // Snaps the card to its flipped-away pose so FlipBack always animates from there.
        _lastOpenedCard?.SetFlippedAway();
        Swap(classesScreen, _classesAnimator, booksScreen, _booksAnimator);
        _lastOpenedCard?.FlipBack();
        ApplyPanelText();
    }

    void ApplyPanelText()
    {
        bool isBooks = _mode == Mode.Books;
        // clearWhenEmpty makes an empty title clear the label instead of leaving the other
        // screen's text behind.
        CardText.Set(panelTitle, isBooks ? bookPanelTitle : classPanelTitle, clearWhenEmpty: true);
        CardText.Set(panelSubTitle, isBooks ? bookPanelSubTitle : classPanelSubTitle, clearWhenEmpty: true);
    }

    static void Swap(GameObject incoming, ShowHideAnimator incomingAnimator, GameObject outgoing, ShowHideAnimator outgoingAnimator)
    {
        // Shows the incoming screen before hiding the outgoing one, using each animator when
        // present and SetActive otherwise.
        if (incomingAnimator != null)
            incomingAnimator.Show();
        else
            incoming.SetActive(true);

        if (outgoingAnimator != null)
            outgoingAnimator.Hide();
        else
            outgoing.SetActive(false);
    }
}
