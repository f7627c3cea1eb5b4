using System.Collections.Generic; 
using TMPro; 
using UnityEngine;

namespace Utilities 
{ 
    /// <summary> 
    /// Progressively reveals the text of a TextMeshPro component by letter 
    /// or by word using maxVisibleCharacters. 
    /// </summary> 

    [RequireComponent(typeof(TextMeshProUGUI))] 
    public class TMPDynamicTextViewing : MonoBehaviour 
    { 
        [Header("Typing Settings")] 
        [Tooltip("What happens on enable. Instant leaves the text alone. The text is read when the object is enabled, so set it before enabling (or re-enable the object after changing it).")] 
        public TypingMode typingMode = TypingMode.LetterByLetter; 
        [Tooltip("Seconds per letter or per word, depending on Typing Mode.")] 
        public float typingSpeed = 0.05f; 
        public bool loop = false; 

        [Header("Reveal / Erase (see Reveal() and Erase())")] 
        [Tooltip("Seconds per letter while Erase() runs. 0 = the same as Typing Speed. Reveal() always uses Typing Speed.")] 
        public float eraseSpeed = 0f;

        /// <summary>
        /// Larger than any text this shows, so setting it lifts the visibility limit.
        /// </summary>
        private const int ShowAll = 99999;

        private TextMeshProUGUI tmpText; 
        private Coroutine routine;

        // letter stops cached per text string 
        private string stopsSource; 
        /// <summary>
        /// The shown text and mode are part of the cache key, so changing either rebuilds the
        /// stops.
        /// </summary>
        private string stopsShown; 
        private bool stopsByWord;

        private void OnEnable() 
        { 
            tmpText = GetComponent<TextMeshProUGUI>(); 
            StartRoutine(TypeRoutine()); 
        } 
        
        /// <summary> 
        /// Clears the visibility limit so the whole text shows again; the next 
        /// reveal (via OnEnable or Reveal/Erase) starts fresh. The cached stops 
        /// are kept. 
        /// </summary> 
        private void OnDisable() 
        { 
            // Unity stops a disabled object's coroutines itself, so the handle is only forgotten
            // here.
            routine = null; 
            if (tmpText != null) 
                tmpText.maxVisibleCharacters = ShowAll; 
        }

        public Coroutine Reveal() 
        { 
            // Coroutines cannot start on an inactive object, so a disabled caller gets null.
            if (!isActiveAndEnabled) return null; 
            return StartRoutine(RevealRoutine(byWord: false)); 
        } 
        
        /// <summary> 
        /// Erases letter by letter at eraseSpeed (or Typing Speed if eraseSpeed is 0), 
        /// forced letter by letter whatever the Typing Mode. Ignored while the object is 
        /// disabled; with it disabled there is nothing on screen to erase. 
        /// </summary> 
        public Coroutine Erase() 
        { 
            if (!isActiveAndEnabled) return null; 
            return StartRoutine(EraseRoutine()); 
        } 
        
        /// <summary> 
        /// Seconds one full Reveal() takes with the object's current text, letter by letter 
        /// whatever the Typing Mode says. Ask before revealing, to size your own beat. 0 while disabled. 
        /// </summary> 
        public float RevealDuration 
        { 
            get 
            { 
                if (!isActiveAndEnabled) return 0f; 
                return StepsDuration(typingSpeed); 
            } 
        }

        /// <summary> 
        /// Seconds one full Erase() takes with the object's current text, letter by letter 
        /// whatever the Typing Mode says. Ask before erasing, to size your own beat. 0 while disabled. 
        /// </summary> 
        public float EraseDuration 
        { 
            get 
            { 
                if (!isActiveAndEnabled) return 0f; 
                return StepsDuration(eraseSpeed > 0f ? eraseSpeed : typingSpeed); 
            } 
        } 
        
        /// <summary> Seconds a one-step-per-frame run takes at perStep seconds per step. </summary> 
        private float StepsDuration(float perStep) 
        { 
            if (tmpText == null) tmpText = GetComponent<TextMeshProUGUI>(); 
            // N stops take N - 1 steps because the first appears at once; e.g. 10 stops at 0.05 s
            // give 0.45 s.
            return Mathf.Max(0, BuildStops(byWord: false) - 1) * perStep; 
        }

        /// <summary> 
        /// For an outside caller that stopped a reveal early: clears the stored 
        /// visibility limit, so the next OnEnable reveal can never start into a 
        /// half-revealed sentence. 
        /// </summary> 
        public void RestoreVisibility() 
        { 
            if (routine != null) StopCoroutine(routine); 
            routine = null; 
            if (tmpText != null) tmpText.maxVisibleCharacters = ShowAll; 
        }

        /// <summary> One reveal at a time — a new one takes over from the last.</summary> 
        private Coroutine StartRoutine(System.Collections.IEnumerator next) 
        { 
            if (routine != null) StopCoroutine(routine); 
            routine = StartCoroutine(next); 
            return routine; 
        }

        private System.Collections.IEnumerator TypeRoutine() 
        { 
            while (typingMode != TypingMode.Instant) 
            { 
                yield return RevealRoutine(byWord: typingMode == TypingMode.WordByWord); 
                if (!loop) yield break; 

                // Waits one second between loops before typing the text again.
                yield return LoopPause; 
            } 
        }

        /// <summary> 
        /// Builds the visible-character counts at which the reveal stops, by 
        /// letter or by word. Stops are cached per source text, shown text 
        /// and mode. 
        /// </summary> 
        private int BuildStops(bool byWord) 
        { 
            string shown = tmpText.text; 

            // Translated text: letter stops follow the source text through the library's parse 
            string source = !byWord && TryGetComponent<TextRenderSystem.MultiLangTextAdapterAttachment>(out var attachment) ? attachment.SourceText : null; 

            // Reuses the cached stops when nothing changed, so the duration properties can be read
            // every frame cheaply.
            if (stopsSource == source && stopsShown == shown && stopsByWord == byWord) 
                return stops.Count;

            stopsSource = source; 
            stopsShown = shown; 
            stopsByWord = byWord; 
            stops.Clear();

            if (byWord) AddWordStops(shown); 
            else AddLetterStops(source, shown);

            return stops.Count; 
        } 
        
        private void AddLetterStops(string source, string shown) 
        { 
            // Source text is followed only when processing it gives exactly the shown text;
            // otherwise the shown text is stepped through directly.
            bool parseIntact = !string.IsNullOrEmpty(source) && TextRenderSystem.MultiLangText.Process(source) == shown; 
            if (!parseIntact) source = shown;

            int lastVisible = 0;

            // Each longer source prefix is processed and matched against the shown text; only
            // counts that grow become stops, so characters the processing merges or drops add no
            // empty step.
            for (int visible = 1; visible < source.Length; visible++) 
            { 
                string candidate = source.Substring(0, visible); 
                int stop = CountVisible(shown, CommonPrefixLength(parseIntact ? TextRenderSystem.MultiLangText.Process(candidate) : candidate, shown));

                if (stop > lastVisible) { stops.Add(stop); lastVisible = stop; } 
            }

            // the full original: the entire rendered text, whatever the parse did with it 
            int total = CountVisible(shown, shown.Length); 
            if (total > lastVisible) stops.Add(total); 
        }

        // a stop before each space or newline; tags count as nothing 
        private void AddWordStops(string shown) 
        { 
            int visible = 0; 
            int lastVisible = 0; 
            
            for (int i = 0; i < shown.Length; i++) 
            { 
                char c = shown[i];

                // A tag is skipped whole and adds no visible count; a '<' with no closing '>'
                // counts as a normal character.
                if (c == '<') 
                { 
                    int close = shown.IndexOf('>', i); 
                    if (close >= 0) { i = close; continue; } 
                }

                // visible > lastVisible keeps repeated spaces or newlines from adding duplicate
                // stops.
                if ((c == ' ' || c == '\n') && visible > lastVisible) 
                { 
                    stops.Add(visible); 
                    lastVisible = visible; 
                } 
                visible++; 
            }

            if (visible > lastVisible) stops.Add(visible); 
        }

        private static int CommonPrefixLength(string a, string b) 
        { 
            int n = Mathf.Min(a.Length, b.Length); 
            int i = 0; 
            while (i < n && a[i] == b[i]) i++; 
            return i; 
        }

        /// <summary> 
        /// Visible (non-tag) characters counted up to text index `length` — one 
        /// pass, so stops build fast even on long messages. 
        /// </summary> 
        private static int CountVisible(string text, int length) 
        { 
            int visible = 0; 
            for (int i = 0; i < length; i++) 
            { 
                if (text[i] == '<') 
                { 
                    // tags render nothing; a tag cut off by the end of the prefix ends the count 
                    int close = text.IndexOf('>', i); 
                    // Counting stops at a tag left unclosed within the prefix, so a half-cut tag
                    // adds nothing.
                    if (close < 0 || close >= length) break; 
                    i = close; 
                } 
                else visible++; 
            } 
            return visible; 
        }

        private System.Collections.IEnumerator RevealRoutine(bool byWord) 
        { 
            int count = BuildStops(byWord); 
            int[] stops = this.stops.ToArray(); 
            tmpText.maxVisibleCharacters = 0; 
            int shown = 0; 
            float elapsed = 0f; 

            // driven by elapsed time, so a busy frame catches up instead of slowing the delivery 
            while (shown < count) 
            { 
                // Step k appears once elapsed reaches (k - 1) * typingSpeed; e.g. at 0.05 s and
                // 0.12 s elapsed, target is 1 + 2 = 3. A speed of 0 or below shows everything at
                // once.
                int target = typingSpeed > 0f ? Mathf.Min(count, 1 + (int)(elapsed / typingSpeed)) : count; 
                if (target != shown) 
                { 
                    shown = target; 
                    // The first stop is shown in the same frame the routine starts.
                    tmpText.maxVisibleCharacters = stops[shown - 1]; 
                } 

                if (shown < count) yield return null; 
                elapsed += Time.deltaTime; 
            } 
            // After the last stop the limit is lifted so later text edits are not cut off.
            tmpText.maxVisibleCharacters = ShowAll; 
        }

        private System.Collections.IEnumerator EraseRoutine() 
        { 
            int count = BuildStops(byWord: false); 
            int[] stops = this.stops.ToArray(); 
            float step = eraseSpeed > 0f ? eraseSpeed : typingSpeed; 
            int erased = 0; 
            float elapsed = 0f; 

            // the mirror of the reveal, from the time the erase started 
            while (erased < count) 
            { 
                int target = step > 0f ? Mathf.Min(count, 1 + (int)(elapsed / step)) : count; 
                if (target != erased) 
                { 
                    erased = target; 
                    // Walks the stops backwards; the final step goes to 0 below instead of reading
                    // stops[-1].
                    if (erased < count) tmpText.maxVisibleCharacters = stops[count - 1 - erased]; 
                } 

                if (erased < count) yield return null; 
                elapsed += Time.deltaTime; 
            } 
            tmpText.maxVisibleCharacters = 0; 
        }

        private readonly List<int> stops = new List<int>(); 
        private static readonly WaitForSeconds LoopPause = new WaitForSeconds(1f);

        public enum TypingMode 
        { 
            LetterByLetter, 
            WordByWord, 
            Instant // show whole text immediately 
        } 
    } 
}
