using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Utilities.UI
{
    /// Remembers a ScrollRect's normalized position and glides back to it. A scroll the
    /// player starts (pointer down) cancels any restore that is still playing.
    ///
    /// Remembers a ROLE per scene, not one object: put the same component on each
    /// carousel under a role (e.g. "course-row"). The position saved when the scene
    /// unloads is restored on the object with the same role when that scene is entered
    /// again.
    /// The remembered spot is static, so it survives scene loads but not an app restart.
    [UnityEngine.RequireComponent(typeof(ScrollRect))]
    public class ScrollerValuePreferences : MonoBehaviour, IPointerDownHandler
    {
        Coroutine restoreRoutine;
        static readonly Dictionary<string, Vector2> SavedPositions = new();

        [UnityEngine.SerializeField]
        string role = "";

        [UnityEngine.SerializeField]
        float restoreDuration = 0.3f;

        /// Off when something else owns this object's position and asks for the
        /// restore itself.
        [UnityEngine.Tooltip("Glide back to the remembered position whenever this object is enabled. Turn off when an owner asks for the restore itself.")]
        [UnityEngine.SerializeField]
        bool restoreOnEnable = true;

        /// Remember the position when DESTROYED (the scene is unloading). Off when an
        /// owner decides what to remember.
        [UnityEngine.Tooltip("Remember the scroll position when this object is destroyed (the scene unloads). Turn off when an owner decides what to remember and hands it back through RestoreHorizontalTo.")]
        [UnityEngine.SerializeField]
        bool saveOnDestroy = true;

        string _key;                                  // scene-qualified, computed once in Awake
        ScrollRect _scrollRect;

        void Awake()
        {
            _scrollRect = GetComponent<ScrollRect>();

            // Scene-qualified so two scenes both having a role like "phase-bar" can't
            // swap saved positions. Resolved once, not on every OnDestroy.
            _key = SceneManager.GetActiveScene().name + "_" + role;
        }

        void OnEnable()
        {
            if (!restoreOnEnable)
                return;
            // Nothing is restored on the first visit to a scene, because there is no entry yet.
            if (SavedPositions.TryGetValue(_key, out var position))
                restoreRoutine = StartCoroutine(RestoreScrollPosition(position, false));
        }

        void OnDestroy()
        {
            if (!saveOnDestroy || _scrollRect == null)
                return;

            // Runs when the scene unloads. Store per scene so entering the same scene
            // later restores this position.
            SavedPositions[_key] = _scrollRect.normalizedPosition;
        }


        /// Whatever restore is playing is superseded. No-op when nothing is playing.
        public void OnPointerDown(PointerEventData eventData)
        {
            if (restoreRoutine == null)
                return;

            StopCoroutine(restoreRoutine);
            restoreRoutine = null;
        }

        // Lets an owner push a position onto this rect. Only the axes the rect scrolls
        // are set, and any restore in flight is replaced.
        public void RestoreTo(Vector2 normalizedPosition)
        {
            // StartCoroutine throws on an inactive object, so a push onto a disabled rect is
            // ignored instead.
            if (!isActiveAndEnabled)
                return;

            if (restoreRoutine != null)
                StopCoroutine(restoreRoutine);
            restoreRoutine = StartCoroutine(RestoreScrollPosition(normalizedPosition, true));
        }


        /// <summary>
        /// Sets both axes, or just the axes this rect actually scrolls when
        /// <paramref name="scrolledAxesOnly"/> is set, so a rect that only scrolls
        /// vertically leaves the horizontal value alone.
        /// </summary>
        void SetPosition(Vector2 position, bool scrolledAxesOnly)
        {
            if (!scrolledAxesOnly)
            {
                _scrollRect.normalizedPosition = position;
                return;
            }

            if (_scrollRect.horizontal)
                _scrollRect.horizontalNormalizedPosition = position.x;
            if (_scrollRect.vertical)
                _scrollRect.verticalNormalizedPosition = position.y;
        }


        /// <summary>
        /// Exits without clearing restoreRoutine on the early breaks; OnPointerDown and RestoreTo
        /// then stop a finished coroutine, which is harmless.
        /// </summary>
        IEnumerator RestoreScrollPosition(Vector2 target, bool scrolledAxesOnly)
        {
            var content = _scrollRect.content;
            if (content == null)
                yield break;

            // Poll up to 120 frames for content to appear, since items are often spawned a few
            // frames after enabling. If none ever appear, the restore is dropped.
            var waited = 0;
            while (content.childCount == 0 && waited < 120)
            {
                waited++;
                yield return null;
            }

            if (content.childCount == 0)
                yield break;

            // Forces layout now so the content size is final. Otherwise the normalized position
            // maps onto the wrong extent and the glide lands short.
            LayoutRebuilder.ForceRebuildLayoutImmediate(content);
            yield return null;

            // Starts from wherever the rect sits now, so a restore that replaces another one
            // continues smoothly instead of jumping.
            var start = _scrollRect.normalizedPosition;

            var t = 0f;
            while (t < 1f)
            {
                // Frame time is capped at 1/30 s, so a hitch after a scene load can't skip most of
                // the glide. Unscaled time keeps it moving while the game is paused.
                var dt = Mathf.Min(Time.unscaledDeltaTime, 1f / 30f);
                t += dt / restoreDuration;

                var rawT = Mathf.Clamp01(t);
                // Ease-out quad, 1-(1-t)^2. For example, t=0.5 gives 0.75, so the glide moves fast
                // at first and settles at the end.
                var easedT = 1f - (1f - rawT) * (1f - rawT);
                SetPosition(Vector2.Lerp(start, target, easedT), scrolledAxesOnly);

                yield return null;
            }

            // Snaps exactly to the target in case the last eased step fell short.
            SetPosition(target, scrolledAxesOnly);
            restoreRoutine = null;
        }
    }
}
