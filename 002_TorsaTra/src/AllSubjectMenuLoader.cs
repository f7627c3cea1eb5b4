/*
 * Builds the books grid for one class from a card pool. Each card is labelled and tinted from its
 * purchase and subscription state, and a tap becomes the BookSelected event once the card has
 * turned away plus selectDelay. Populate is the entry point and rebuilds the SubjectId-to-card map
 * that RestoreFlippedBook reads, so the restore calls only work after it. Before the event fires,
 * the class, scroll position and book are saved to AllSubjectMenuState so the menu can reopen
 * there. A pending selection lives in _selectTween, which blocks further taps and is killed on
 * disable or repopulate.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Utilities;
using Utilities.UI;

public class AllSubjectMenuLoader : MonoBehaviour
{
    public event Action<BookSO> BookSelected;

    [SerializeField] Transform cardParent;
    [SerializeField] SubjectCardController subjectCardPrefab;

    [Header("Purchased-state tint (matches CourseManager's activeColor/inactiveColor)")]
    [SerializeField] Color activeColor = Color.white;
    [SerializeField] Color inactiveColor = Color.gray;

    [Tooltip("Pool ceiling: max books any one class is expected to show, plus a small buffer. Grows past this automatically if ever exceeded.")]
    [SerializeField] int poolCeiling = 8;

    [SerializeField, Min(0f), Tooltip("Extra seconds, on top of the card's own turn-away, between tapping a book and BookSelected firing. 0 = fire as soon as the card has turned away.")]
    float selectDelay;

    [Tooltip("On: a book whose plan has ended locks like a book that was never bought (one demo chapter, the purchase page from its locked chapters). Off: it keeps the access it has today and only its card changes. Read once, when this screen loads.")]
    [SerializeField] bool lockExpired = true;

    PooledCardPool<SubjectCardController> _pool;
    ScrollRect _scroll;
    ScrollerValuePreferences _scrollMemory;
    Sprite _defaultCover;
    ClassSO _currentClass;
    Tween _selectTween;
    readonly Dictionary<SubjectId, SubjectCardController> _cardsByBook = new Dictionary<SubjectId, SubjectCardController>();

    void Awake()
    {
        // Written to shared static state before the null check, so it applies even when this
        // loader fails to set up.
        SubscriptionState.LockExpired = lockExpired;
        // Missing references leave _pool null, which makes Populate return at once for the life of
        // this component.
        if (subjectCardPrefab == null || cardParent == null)
        {
            Debug.LogError($"[{nameof(AllSubjectMenuLoader)}] subjectCardPrefab/cardParent not assigned on '{name}'.", this);
            return;
        }

        _pool = new PooledCardPool<SubjectCardController>(subjectCardPrefab, cardParent);
        _pool.Prewarm(poolCeiling);

        // includeInactive is true, so the ScrollRect is found even while the books screen is still
        // switched off.
        _scroll = cardParent.GetComponentInParent<ScrollRect>(true);
        if (_scroll != null)
            _scroll.TryGetComponent(out _scrollMemory);

        // The prefab's own sprite becomes the fallback cover for books that have none.
        if (subjectCardPrefab.coverImage != null)
            _defaultCover = subjectCardPrefab.coverImage.sprite;
    }

    void OnDisable()
    {
        _selectTween?.Kill();
        _selectTween = null;
    }

    public void Populate(ClassSO classData)
    {
        if (classData == null || _pool == null) return;

        // A pending selection from the previous class is dropped so its BookSelected cannot fire
        // over the new grid.
        _selectTween?.Kill();
        _selectTween = null;
        _currentClass = classData;

        // Pooled cards are reused, so a stale entry from the last class could point at a card now
        // showing another book.
        _cardsByBook.Clear();

        HashSet<int> purchased = PurchaseState.ParsePurchasedSubjectIds();

        int index = 0;
        foreach (BookSO entry in classData.books)
        {
            // Skipped books take no pool slot, so index counts only shown cards: with books A,
            // hidden B and C, cards 0 and 1 are used.
            if (entry == null || !entry.isShownOnList) continue;

            SubjectCardController card = _pool.Get(index);
            index++;

            card.name = entry.subjectId.ToString();
            // A reused card may still be turned away from an earlier tap.
            card.ResetFlip();
            _cardsByBook[entry.subjectId] = card;
            card.SetName(entry.DisplayName);
            if (card.coverImage != null)
                card.coverImage.sprite = entry.coverImage != null ? entry.coverImage : _defaultCover;

            bool isPurchased = purchased.Contains((int)entry.subjectId);
            bool hasSubscription = SubscriptionState.TryGetStatus(entry.subjectId, out SubscriptionState.Status subscriptionStatus);
            // A book that was not purchased but whose plan has ended still gets activeColor; one
            // that was not purchased and has a running plan gets inactiveColor.
            bool planEnded = hasSubscription && subscriptionStatus.Expired;
            if (card.coverImage != null)
                card.coverImage.color = isPurchased || planEnded ? activeColor : inactiveColor;

            // Days left is -1 when the book has no subscription record.
            card.SetSubscription(isPurchased, entry.ChapterCount, hasSubscription ? subscriptionStatus.DaysLeft : -1, planEnded);

            // A card without a button is still shown and mapped, just not tappable.
            if (card.button == null) continue;
            CardTapGate.Attach(card.button);
            // Listeners stay on pooled cards, so without this a reused card would also fire its
            // previous book's handler.
            card.button.onClick.RemoveAllListeners();
            card.button.onClick.AddListener(() => OnBookClicked(entry, card));
        }

        // Passes the number of cards actually filled, which can be lower than the number of books
        // in the class.
        _pool.SetActiveCount(index);
        ResetScroll();
    }

    void OnBookClicked(BookSO book, SubjectCardController card)
    {
        // A set _selectTween means a selection is already waiting, so any further tap is dropped.
        if (_selectTween != null || PointerTravelGuard.ShouldIgnoreClick())
            return;

        // Checked before saving state, so nothing is remembered for a tap that leads nowhere.
        if (BookSelected == null)
        {
            Debug.LogWarning($"[{nameof(AllSubjectMenuLoader)}] '{book.name}' was picked but nothing subscribes to {nameof(BookSelected)}.", this);
            return;
        }

        // Vector2.up, the top-left normalized position, is saved when there is no ScrollRect.
        AllSubjectMenuState.SaveBooks(_currentClass, _scroll != null ? _scroll.normalizedPosition : Vector2.up, book.subjectId);

        // FlipAway returns the seconds its turn-away takes. For example, a 0.3 s flip plus a
        // selectDelay of 0.2 waits 0.5 s, while 0 plus 0 fires at once.
        float delay = card.FlipAway() + selectDelay;
        if (delay <= 0f)
        {
            BookSelected(book);
            return;
        }

        _selectTween = DOVirtual.DelayedCall(delay, () =>
        {
            // Cleared before invoking so a later tap is accepted. The ?. covers every subscriber
            // having left during the wait.
            _selectTween = null;
            BookSelected?.Invoke(book);
        });
    }

    /// <summary>
    /// Called by <see cref="ClassMenuLoader"/> right after Populate, on the return trip only:
    /// sets the opened book's card to flipped away and turns it back, so a user who returns from a
    /// book sees which one they just left. Does nothing if that book has no card in this class.
    /// </summary>
    public void RestoreFlippedBook(SubjectId book)
    {
        // Reads the map built by the last Populate, so this must run after it.
        if (!_cardsByBook.TryGetValue(book, out SubjectCardController card))
            return;

        card.SetFlippedAway();
        card.FlipBack();
    }

    /// <summary>
    /// Called by <see cref="ClassMenuLoader"/> right after Populate, on the return trip only:
    /// puts the scroll back where the user had left it, instead of starting at the top.
    /// Has no effect, with a warning, if nothing on the books ScrollRect has ScrollerValuePreferences attached.
    /// </summary>
    public void RestoreScroll(Vector2 normalizedPosition)
    {
        if (_scrollMemory == null)
        {
            Debug.LogWarning($"[{nameof(AllSubjectMenuLoader)}] No {nameof(ScrollerValuePreferences)} on the books ScrollRect, so the scroll position is not restored.", this);
            return;
        }

        _scrollMemory.RestoreTo(normalizedPosition);
    }

    void ResetScroll()
    {
        // Only the horizontal offset returns to 0: content at (-240, 120) ends at (0, 120).
        // StopMovement runs first so inertia does not carry it off again.
        if (_scroll == null || _scroll.content == null) return;

        _scroll.StopMovement();
        Vector2 pos = _scroll.content.anchoredPosition;
        _scroll.content.anchoredPosition = new Vector2(0f, pos.y);
    }
}
