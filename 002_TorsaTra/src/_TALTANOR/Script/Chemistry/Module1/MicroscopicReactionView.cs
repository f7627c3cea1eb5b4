/*
 * Plays a step-by-step animation of an antacid reacting with HCl. Every atom and bond is a runtime
 * UI child of reactionStage, with no 3D objects. PlayReaction starts the RunReaction coroutine.
 * That coroutine clears the stage, builds the molecules and brings them together, fades and
 * destroys their bonds, and jitters the atoms. It then regroups the atoms into product molecules
 * by matching symbols, fades in new bonds, writes captions and labels, and floats gaseous products
 * away. Coroutines only move atoms, while Update redraws each bond in liveBonds from its two
 * atoms' current positions every frame, so bonds follow moving atoms. allChips and liveBonds are
 * reset only by ClearStage, which each run calls first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utilities.TextRenderSystem;
using _SSC.Script.Chemistry.Module1;

namespace _TALTANOR.Script.Chemistry.Module1
{
    /// <summary>
    /// কাগজে-আঁকা অ্যানিমেশনের বদলে— সত্যিকারের পরমাণু (Image circle)
    /// runtime-এ instantiate হয়ে এক জায়গায় আসে, তাদের মধ্যে আসল বন্ধন-রেখা (UI Image)
    /// ফুটে ওঠে, ভাঙে, এলোমেলো নড়ে, আবার নতুন জোড়ায় জুড়ে যায়।
    ///
    /// শুধু UI (RectTransform / Image / TextMeshProUGUI) — কিছুই 3D নয়, তাই
    /// panel-এ পুরোপুরি ফিট করে এবং যেকোনো Canvas render mode-এ কাজ করে।
    ///
    /// Setup (একবার করতে হবে Inspector-এ):
    ///  1. SimulationPanel-এর নিচেই একটা খালি RectTransform (যেমন "ReactionStage") বানান।
    ///     এর ভেতরেই সব দেখানো হবে; এর bounds HCl/পরমাণু তৈরি-করার এলাকা নির্ধারণ করে।
    ///  2. এই script টা সেই GameObject-এ লাগান, reactionStage-এ সেই RectTransform দিন।
    ///  3. (ঐচ্ছিক) equationLabel / saltNameLabel দিন — না দিলে শুধু দৃশ্যে দেখাবে।
    ///  4. (ঐচ্ছিক) atomSprite দিন — একটা গোলাকার white Sprite; না দিলে Unity-র
    ///     ডিফল্ট বৃত্তাকার-নয় বর্গাকার স্প্রাইট ব্যবহার হবে (তখনও কাজ করবে, শুধু
    ///     পরমাণুকে ঠিক বৃত্তের মতো দেখাবে না)।
    ///  5. আপনার বাটন/Controller থেকে PlayReaction(AntacidType) call করুন।
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class MicroscopicReactionView : MonoBehaviour
    {
        /// <summary>
        /// reactionStage is the parent of every runtime atom, bond and caption. Its local rect
        /// supplies the xMin/xMax range that the layout fractions interpolate over.
        /// </summary>
        [Header("--- References (একবার Inspector-এ বসিয়ে দিন) ---")]
        [Tooltip("খালি একটা RectTransform — এর ভেতরেই সব পরমাণু তৈরি ও অ্যানিমেট হবে। যত বড় এরিয়া, তত পরিষ্কার দেখাবে।")]
        public RectTransform reactionStage;
        [Tooltip("পুরো মাইক্রোস্কোপিক প্যানেল ফেড ইন/আউট করার জন্য (ঐচ্ছিক)। না থাকলে GameObject সরাসরি Active/Inactive হবে।")]
        public CanvasGroup panelCanvasGroup;
        [Tooltip("নিচে পূর্ণ সমীকরণ দেখানোর জন্য (ঐচ্ছিক)")]
        public TMP_Text equationLabel;
        [Tooltip("লবণের নাম দেখানোর জন্য (ঐচ্ছিক)")]
        public TMP_Text saltNameLabel;

        [Header("--- ভিজ্যুয়াল স্টাইল (ঐচ্ছিক) ---")]
        [Tooltip("পরমাণুর বৃত্তের জন্য গোলাকার Sprite — না দিলে ডিফল্ট Unity স্প্রাইট (বর্গাকার) ব্যবহার হবে")]
        public Sprite atomSprite;
        [Tooltip("পরমাণু/ক্যাপশনের ফন্ট — না দিলে TMP-এর ডিফল্ট ফন্ট ব্যবহার হবে")]
        public TMP_FontAsset atomFont;
        /// <summary>
        /// A single size unit that scales the whole scene: chip size, ring radius (1.15×), HCl
        /// spacing, caption size and offset, label font cap and gas rise distance all multiply it.
        /// </summary>
        public float atomDiameter = 46f;
        /// <summary>
        /// Becomes the height of each bond's RectTransform, whose width is the distance between the
        /// two atoms.
        /// </summary>
        public float bondThickness = 6f;
        /// <summary>
        /// Its alpha is the full-opacity ceiling, because every fade multiplies this alpha by a 0–1
        /// factor rather than replacing it.
        /// </summary>
        public Color bondColor = new Color(0.85f, 0.87f, 0.92f, 0.95f);

        [Header("--- অডিও (ঐচ্ছিক) ---")]
        public AudioSource audioSource;
        public AudioClip collideSound;
        public AudioClip bondFormSound;
        public AudioClip gasEscapeSound;

        /// <summary>
        /// Durations are in seconds and are driven by Time.deltaTime, so they follow scaled game
        /// time.
        /// </summary>
        [Header("--- টাইমিং ---")]
        public float approachDuration = 0.8f;
        public float breakDuration = 0.45f;
        public float jitterDuration = 0.35f;
        public float reformDuration = 0.9f;
        public float gasFloatDuration = 1f;
        public float holdDuration = 1.8f;
        public float fadeDuration = 0.3f;

        // --- runtime ---
        private readonly List<AtomChip> allChips = new List<AtomChip>();
        /// <summary>
        /// Bonds enter this list only through AddLiveBond and leave only when FadeBonds destroys
        /// them or ClearStage resets the list.
        /// </summary>
        private readonly List<LiveBond> liveBonds = new List<LiveBond>();
        /// <summary>
        /// Handle to the running RunReaction coroutine, kept so that a new PlayReaction can stop
        /// it. The coroutine sets it back to null when it finishes.
        /// </summary>
        private Coroutine activeRoutine;

        /// <summary>
        /// One atom on the stage. Its anchoredPosition is the atom's center, and its symbol is the
        /// key AssignProductSlots matches against product atoms.
        /// </summary>
        private class AtomChip
        {
            public RectTransform rect;
            public Image image;
            public TMP_Text label;
            public string symbol;
        }

        /// <summary>
        /// A bond drawn between atoms a and b, with a as the fixed left end of the line rect.
        /// </summary>
        private class LiveBond
        {
            public RectTransform line;
            public Image image;
            public AtomChip a;
            public AtomChip b;
        }

        private void Update()
        {
            // প্রতি ফ্রেমে — অ্যানিমেশন চলাকালীন চলন্ত পরমাণুর
            // সাথে সাথে সংযুক্ত রেখাও আপডেট হয় (approach/jitter/reform সব সময়েই)।
            for (int i = 0; i < liveBonds.Count; i++)
            {
                LiveBond b = liveBonds[i];
                // Unity objects compare equal to null after Destroy, so bonds whose line or atoms
                // have been destroyed are skipped instead of throwing.
                if (b.line == null || b.a == null || b.b == null) continue;
                UpdateBondLine(b.line, b.a.rect.anchoredPosition, b.b.rect.anchoredPosition);
            }
        }

        /// <summary>আপনার বাটন-ক্লিকের call করার entry point।</summary>
        public void PlayReaction(AntacidType type)
        {
            // Without a stage there is nothing to parent objects to, so the call does nothing.
            if (reactionStage == null) return;
            // Stopping the previous run keeps two coroutines from moving the same chips. The
            // stopped run's objects are then removed by ClearStage at the start of the new run.
            if (activeRoutine != null) StopCoroutine(activeRoutine);
            activeRoutine = StartCoroutine(RunReaction(type));
        }

        // -------------------------------------------------------------
        // মূল অ্যানিমেশন সিকোয়েন্স
        // -------------------------------------------------------------
        private void ClearStage()
        {
            // Destroys every child of the stage, which covers atoms, bonds and captions together.
            // Clearing both lists afterwards stops Update and the helpers from reaching the
            // destroyed objects.
            for (int i = reactionStage.childCount - 1; i >= 0; i--)
            {
                Destroy(reactionStage.GetChild(i).gameObject);
            }
            allChips.Clear();
            liveBonds.Clear();
        }

        private IEnumerator RunReaction(AntacidType type)
        {
            ClearStage();
            ShowPanel();
            // Blanks both labels so the previous reaction's equation and salt name are not shown
            // while the new one animates.
            SetLabelText(equationLabel, "");
            SetLabelText(saltNameLabel, "");

            ReactionSpec spec = AntacidChemistry.Get(type);
            // Horizontal positions below are fractions of this rect. For example, with xMin = -500
            // and xMax = 500, a fraction of 0.22 gives x = -280 and 0.80 gives x = 300.
            Rect stage = reactionStage.rect;

            // --- anchor points in reactionStage-local space ---
            float antacidX = Mathf.Lerp(stage.xMin, stage.xMax, 0.22f);
            Vector2 antacidCenter = new Vector2(antacidX, 0f);

            // প্রতিটা HCl ইউনিট একটা স্বতন্ত্র মলিকিউল হিসেবে দেখায় (কাগজের ডায়াগ্রামের মতোই)
            List<AtomChip> antacidChips = BuildMolecule(spec.antacidMolecule, antacidCenter);
            List<List<AtomChip>> hclGroups = new List<List<AtomChip>>();
            float hclX = Mathf.Lerp(stage.xMin, stage.xMax, 0.80f);
            for (int i = 0; i < spec.hclCount; i++)
            {
                // Centers the HCl column on y = 0 with a spacing of 2.4 diameters. With
                // atomDiameter 46 and hclCount 2, the offsets are -55.2 and +55.2; with 3 they are
                // -110.4, 0 and +110.4.
                float yOff = (i - (spec.hclCount - 1) / 2f) * (atomDiameter * 2.4f);
                // H is the first atom, so it sits at the group position, and Cl is the single
                // outer atom, placed at angle π/2 (straight up) and 52.9 units away when the
                // diameter is 46.
                MoleculeSpec hclSpec = new MoleculeSpec("HCl", new[] { new AtomSpec("H"), new AtomSpec("Cl") }, false);
                List<AtomChip> g = BuildMolecule(hclSpec, new Vector2(hclX, yOff));
                hclGroups.Add(g);
            }

            // A short pause so the freshly built molecules are visible before they start moving.
            yield return new WaitForSeconds(0.45f); // সবাই আসার আগে একটু দৃশ্যমান হোক

            // --- ১. কাছাকাছি আসা: HCl গ্রুপগুলো এগিয়ে আসে, পুরো মলিকিউল হিসেবে ---
            Dictionary<AtomChip, Vector2> approachTargets = new Dictionary<AtomChip, Vector2>();
            // inner অংশ আগে থেকেই bond line দিয়ে জোড়া থাকায় centroid-ই চলছে —
            // এতে bond line এবং সব পরমাণু একসাথে (rigid unit হিসেবে) সরছে, আলাদা হচ্ছে না
            AddRigidGroupMove(antacidChips, new Vector2(Mathf.Lerp(stage.xMin, stage.xMax, 0.40f), 0f), approachTargets);
            // Each HCl group's centroid moves to x at 0.58 of the stage, just right of the antacid
            // at 0.40.
            for (int i = 0; i < hclGroups.Count; i++)
            {
                // Tighter spacing than at build time (1.7 diameters), so the acids bunch up
                // against the antacid: for 2 groups the offsets are ±39.1 with diameter 46.
                float yOff = (i - (hclGroups.Count - 1) / 2f) * (atomDiameter * 1.7f);
                Vector2 target = new Vector2(Mathf.Lerp(stage.xMin, stage.xMax, 0.58f), yOff);
                AddRigidGroupMove(hclGroups[i], target, approachTargets);
            }
            // Yielding an IEnumerator inside a Unity coroutine runs it as a nested coroutine to
            // completion before the next step continues.
            yield return AnimateChipsTo(approachTargets, approachDuration);

            PlaySfx(collideSound);

            // --- ২. ভাঙা: live bond গুলো ফেড আউট তারপর সরিয়ে ফেলা, পরমাণুগুলো এলোমেলো নড়বে ---
            yield return FadeBonds(1f, 0f, breakDuration, destroyAfter: true);
            // The jitter leaves atoms at their displaced positions, and the reform move starts
            // from there.
            yield return ScatterJitter(allChips, jitterDuration);

            // --- ৩. পুনর্গঠন: পুরনো পরমাণুগুলো নতুন জোড়ায় আসে, নতুন বন্ধন ফুটে ওঠে ---
            List<List<AtomChip>> slots = AssignProductSlots(spec, allChips);
            // slots has exactly one entry per product, in the same order as spec.products, so
            // index p lines up in both.
            int productCount = spec.products.Length;

            Dictionary<AtomChip, Vector2> reformTargets = new Dictionary<AtomChip, Vector2>();
            List<AtomChip> reformA = new List<AtomChip>();
            List<AtomChip> reformB = new List<AtomChip>();
            for (int p = 0; p < productCount; p++)
            {
                List<AtomChip> slot = slots[p];
                // A slot is empty when no remaining atom matched any of that product's symbols.
                // Its x position is still reserved, so the spacing stays even.
                if (slot.Count == 0) continue;
                // Spreads the products evenly across the stage: with 3 products they sit at 1/4,
                // 2/4 and 3/4 of the width.
                float px = Mathf.Lerp(stage.xMin, stage.xMax, (p + 1f) / (productCount + 1f));
                Vector2 slotCenter = new Vector2(px, 0f);

                // প্রথম পরমাণুটা slotCenter-এই থাকবে,
                // বাকিগুলো তার চারপাশে বৃত্তাকারে সাজানো যাতে দৃশ্যমান গোছানো দেখায়
                reformTargets[slot[0]] = slotCenter;
                int outerCount = slot.Count - 1;
                for (int i = 1; i < slot.Count; i++)
                {
                    // Outer atoms are spread evenly around the first atom, starting straight up.
                    // With 3 outer atoms the angles are 90°, 210° and 330°; Max(1, …) keeps the
                    // divisor from being zero.
                    float angle = Mathf.PI / 2f + (i - 1) * (2 * Mathf.PI / Mathf.Max(1, outerCount));
                    Vector2 offset = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * (atomDiameter * 1.15f);
                    reformTargets[slot[i]] = slotCenter + offset;
                    // Each new bond joins the slot's first atom to one other atom, so every
                    // product is drawn as a star around its first atom.
                    reformA.Add(slot[0]);
                    reformB.Add(slot[i]);
                }
            }

            // নতুন bond গুলো রিফর্ম অ্যানিমেশনের শেষে ফেড-ইন হয়
            for (int i = 0; i < reformA.Count; i++)
            {
                // The bonds are created fully transparent before the move, so Update keeps them
                // attached while the atoms travel, and they are faded in only afterwards.
                AddLiveBond(reformA[i], reformB[i], startAlpha: 0f);
            }
            yield return AnimateChipsTo(reformTargets, reformDuration);
            // By now the break phase has destroyed and cleared the old bonds, so this fade reaches
            // only the new product bonds, and it keeps them.
            yield return FadeBonds(0f, 1f, 0.3f, destroyAfter: false);
            PlaySfx(bondFormSound);

            // উৎপাদনের নামের ছোট caption — প্রতিটা মলিকিউলের নিচে
            for (int p = 0; p < productCount; p++)
            {
                if (slots[p].Count == 0) continue;
                // The caption hangs below the product's first atom. With diameter 46 it sits 87.4
                // units down, and the caption's top-edge pivot makes this its top edge.
                Vector2 captionPos = reformTargets[slots[p][0]] + new Vector2(0f, -(atomDiameter * 1.9f));
                CreateCaption(spec.products[p].label, captionPos);
            }
            SetLabelText(equationLabel, spec.equationBn);
            SetLabelText(saltNameLabel, spec.saltNameBn);

            // --- ৪. গ্যাস: গ্যাসীয় উৎপাদ আলাদা হয়ে ভেসে যায় ও ফেড হয় ---
            for (int p = 0; p < productCount; p++)
            {
                MoleculeSpec prod = spec.products[p];
                // Only gaseous products float away, one after another; each waits for the previous
                // one to finish and plays its own sound.
                if (!prod.isGas) continue;
                if (slots[p].Count <= 0) continue;
                PlaySfx(gasEscapeSound);
                yield return FloatAwayAndFade(slots[p], gasFloatDuration);
            }

            // Marks the run as finished. Atoms, bonds and captions stay on the stage until the
            // next ClearStage.
            activeRoutine = null;
        }

        // -------------------------------------------------------------
        // Atom / Bond builders
        // -------------------------------------------------------------
        private List<AtomChip> BuildMolecule(MoleculeSpec spec, Vector2 centerPos)
        {
            // The first atom is placed at centerPos, and each other atom goes on a ring of radius
            // 1.15 diameters around it, joined to it by a fully opaque bond.
            List<AtomChip> chips = new List<AtomChip>();
            // An empty molecule yields an empty list, which AddRigidGroupMove later ignores.
            if (spec.atoms == null || spec.atoms.Length == 0) return chips;

            AtomChip center = CreateAtomChip(spec.atoms[0].symbol, centerPos);
            chips.Add(center);

            int outerCount = spec.atoms.Length - 1;
            for (int i = 1; i < spec.atoms.Length; i++)
            {
                // Same ring layout as the product slots in RunReaction: a single outer atom goes
                // straight up, and two outer atoms go up and down.
                float angle = Mathf.PI / 2f + (i - 1) * (2 * Mathf.PI / Mathf.Max(1, outerCount));
                Vector2 offset = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * (atomDiameter * 1.15f);
                AtomChip chip = CreateAtomChip(spec.atoms[i].symbol, centerPos + offset);
                chips.Add(chip);
                AddLiveBond(center, chip, startAlpha: 1f);
            }
            return chips;
        }

        private AtomChip CreateAtomChip(string symbol, Vector2 pos)
        {
            GameObject go = new GameObject("Atom_" + symbol, typeof(RectTransform));
            RectTransform rt = go.transform as RectTransform;
            rt.SetParent(reactionStage, false);
            // Centered anchors make anchoredPosition an offset from the stage's center anchor
            // point, the same space used by every other stage child.
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(atomDiameter, atomDiameter);
            rt.anchoredPosition = pos;

            Image img = go.AddComponent<Image>();
            img.color = AntacidChemistry.ColorFor(symbol);
            // The chips ignore raycasts, so they never block clicks on UI underneath the stage.
            img.raycastTarget = false;
            // Without a sprite the Image draws a plain filled rectangle in the element color.
            if (atomSprite != null) img.sprite = atomSprite;

            // label (MultiLangText.Process দিয়ে পাঠানো হচ্ছে)
            GameObject labelGo = new GameObject("Label", typeof(RectTransform));
            RectTransform lrt = labelGo.transform as RectTransform;
            lrt.SetParent(rt, false);
            // Zero offsets with 0–1 anchors stretch the label to exactly cover the atom's circle.
            lrt.anchorMin = Vector2.zero;
            lrt.anchorMax = Vector2.one;
            lrt.offsetMin = Vector2.zero;
            lrt.offsetMax = Vector2.zero;

            TextMeshProUGUI label = labelGo.AddComponent<TextMeshProUGUI>();
            label.text = MultiLangText.Process(symbol);
            label.alignment = TextAlignmentOptions.Center;
            label.color = AntacidChemistry.LabelColorFor(symbol);    // কালো/সাদা — পরমাণুর বৃত্তের উপর সবসময় স্পষ্ট
            // The font shrinks to fit the symbol, between 8 and 0.45 diameters (20.7 when the
            // diameter is 46).
            label.enableAutoSizing = true;
            label.fontSizeMin = 8;
            label.fontSizeMax = atomDiameter * 0.45f;
            label.raycastTarget = false;
            if (atomFont != null) label.font = atomFont;

            AtomChip chip = new AtomChip { rect = rt, image = img, label = label, symbol = symbol };
            // Registering the chip here is what lets ScatterJitter and AssignProductSlots see it
            // later.
            allChips.Add(chip);
            return chip;
        }

        private LiveBond AddLiveBond(AtomChip a, AtomChip b, float startAlpha)
        {
            GameObject lineGo = new GameObject("Bond_" + a.symbol + "-" + b.symbol, typeof(RectTransform));
            RectTransform lrt = lineGo.transform as RectTransform;
            lrt.SetParent(reactionStage, false);
            lrt.anchorMin = lrt.anchorMax = new Vector2(0.5f, 0.5f);
            // With pivot x = 0, anchoredPosition sits at atom a's center and the line's width
            // extends toward b, with rotation happening around that end.
            lrt.pivot = new Vector2(0f, 0.5f);
            lrt.SetAsFirstSibling(); // পরমাণু(atom ball) সবসময় bond line-এর উপরে আঁকা হবে

            Image img = lineGo.AddComponent<Image>();
            Color c = bondColor;
            // The start alpha scales the color's alpha. For example, 0 makes a bond invisible
            // until FadeBonds raises it.
            c.a = bondColor.a * startAlpha;
            img.color = c;
            img.raycastTarget = false;

            LiveBond lb = new LiveBond { line = lrt, image = img, a = a, b = b };
            liveBonds.Add(lb);
            // Positions the line at once, so it is correct before the next Update runs.
            UpdateBondLine(lrt, a.rect.anchoredPosition, b.rect.anchoredPosition);
            return lb;
        }

        private void UpdateBondLine(RectTransform line, Vector2 a, Vector2 b)
        {
            // Example: a = (0,0) and b = (0,52.9) give a length of 52.9 and an angle of 90°, so
            // the line points straight up from a.
            Vector2 d = b - a;
            float len = d.magnitude;
            line.anchoredPosition = a;
            line.sizeDelta = new Vector2(len, bondThickness);
            float angle = Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg;
            line.localRotation = Quaternion.Euler(0f, 0f, angle);
            // anchoredPosition = অ্যাটম a এর কেন্দ্র; pivot.x=0 মানে এই position-টা bond line-এর বাঁ প্রান্তও
        }

        private TMP_Text CreateCaption(string text, Vector2 pos)
        {
            GameObject go = new GameObject("Caption", typeof(RectTransform));
            RectTransform rt = go.transform as RectTransform;
            rt.SetParent(reactionStage, false);
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
            // With a top-center pivot, pos is the caption's top edge and the text hangs below it.
            rt.pivot = new Vector2(0.5f, 1f);
            // A box about 156 by 32 units when the diameter is 46.
            rt.sizeDelta = new Vector2(atomDiameter * 3.4f, atomDiameter * 0.7f);
            rt.anchoredPosition = pos;

            TextMeshProUGUI tmp = go.AddComponent<TextMeshProUGUI>();
            tmp.text = MultiLangText.Process(text);
            tmp.alignment = TextAlignmentOptions.Center;
            tmp.color = Color.white;
            tmp.fontSize = atomDiameter * 0.34f;
            tmp.raycastTarget = false;
            if (atomFont != null) tmp.font = atomFont;
            return tmp;
        }

        /// <summary>
        /// পুরো group-টাকে একসাথে targetCentroid-এর দিকে সরানোর target তৈরি করে — group-এর
        /// অভ্যন্তরীণ bond-line গুলো তখনও পরমাণুগুলোর সাথে জোড়া থাকে (Update() প্রতি ফ্রেম
        /// রেখা পুনর্হিসাব করে), ফলে অণুটা একটা rigid unit হিসেবে সরে।
        /// </summary>
        private void AddRigidGroupMove(List<AtomChip> group, Vector2 targetCentroid, Dictionary<AtomChip, Vector2> targets)
        {
            if (group.Count == 0) return;
            Vector2 startCentroid = Vector2.zero;
            foreach (var c in group) startCentroid += c.rect.anchoredPosition;
            startCentroid /= group.Count;
            // Example: chips at (0,0) and (0,52.9) have their centroid at (0,26.45); a target of
            // (100,0) gives delta (100,-26.45), applied to every chip.
            Vector2 delta = targetCentroid - startCentroid;
            foreach (var c in group)
            {
                // Writing by key overwrites any target the chip already had in the dictionary.
                targets[c] = c.rect.anchoredPosition + delta;
            }
        }

        // -------------------------------------------------------------
        // Coroutine helpers
        // -------------------------------------------------------------
        private IEnumerator AnimateChipsTo(Dictionary<AtomChip, Vector2> targets, float duration)
        {
            Dictionary<AtomChip, Vector2> starts = new Dictionary<AtomChip, Vector2>();
            // Start positions are taken when the coroutine begins, so each chip moves from
            // wherever it currently is.
            foreach (var kv in targets) starts[kv.Key] = kv.Key.rect.anchoredPosition;

            float elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                float t = Mathf.Clamp01(elapsed / Mathf.Max(0.0001f, duration));
                // The ease-out cubic moves fast at first and then slows: t = 0.5 gives 0.875 of
                // the distance.
                float eased = 1f - Mathf.Pow(1f - t, 3f); // ease-out cubic
                foreach (var kv in targets)
                {
                    kv.Key.rect.anchoredPosition = Vector2.Lerp(starts[kv.Key], kv.Value, eased);
                }
                yield return null;
            }
            // Snaps every chip to its exact target, which also covers a duration of zero or less,
            // where the loop never runs.
            foreach (var kv in targets) kv.Key.rect.anchoredPosition = kv.Value;
        }

        private IEnumerator ScatterJitter(List<AtomChip> chipsList, float duration)
        {
            Dictionary<AtomChip, Vector2> starts = new Dictionary<AtomChip, Vector2>();
            Dictionary<AtomChip, Vector2> jitterTargets = new Dictionary<AtomChip, Vector2>();
            foreach (var c in chipsList)
            {
                starts[c] = c.rect.anchoredPosition;
                // Each chip gets a random offset within 0.6 diameters (27.6 units when the
                // diameter is 46). Unlike AnimateChipsTo, this move is linear.
                jitterTargets[c] = starts[c] + UnityEngine.Random.insideUnitCircle * (atomDiameter * 0.6f);
            }

            float elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                float t = Mathf.Clamp01(elapsed / Mathf.Max(0.0001f, duration));
                foreach (var c in chipsList)
                {
                    c.rect.anchoredPosition = Vector2.Lerp(starts[c], jitterTargets[c], t);
                }
                yield return null;
            }
        }

        private IEnumerator FadeBonds(float from, float to, float duration, bool destroyAfter)
        {
            // Works on the bonds present when it is called.
            List<LiveBond> snapshot = new List<LiveBond>(liveBonds);
            float elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                float a = Mathf.Lerp(from, to, elapsed / Mathf.Max(0.0001f, duration));
                foreach (var b in snapshot) SetBondAlpha(b, a);
                yield return null;
            }
            // Sets the exact final alpha once the time has run out.
            foreach (var b in snapshot) SetBondAlpha(b, to);

            if (destroyAfter)
            {
                foreach (var b in snapshot)
                    if (b.line != null) Destroy(b.line.gameObject);
                // Empties the whole list, including any bond that was not in the snapshot.
                liveBonds.Clear();
            }
        }

        private void SetBondAlpha(LiveBond b, float a)
        {
            if (b.image == null) return;
            // Recomputed from bondColor each time, so a value of 0.5 with the default alpha of
            // 0.95 gives 0.475.
            Color c = bondColor;
            c.a = bondColor.a * a;
            b.image.color = c;
        }

        private List<List<AtomChip>> AssignProductSlots(ReactionSpec spec, List<AtomChip> pool)
        {
            // Works on a copy, so the caller's list is untouched. Each chip can be taken by one
            // product only.
            List<AtomChip> remaining = new List<AtomChip>(pool);
            List<List<AtomChip>> slots = new List<List<AtomChip>>();
            foreach (MoleculeSpec prod in spec.products)
            {
                List<AtomChip> slot = new List<AtomChip>();
                foreach (AtomSpec atom in prod.atoms)
                {
                    AtomChip found = null;
                    for (int i = 0; i < remaining.Count; i++)
                    {
                        // A greedy first match in creation order. When no chip with the symbol is
                        // left, that atom is dropped, and the slot comes out shorter or even
                        // empty.
                        if (remaining[i].symbol == atom.symbol)
                        {
                            found = remaining[i];
                            remaining.RemoveAt(i);
                            break;
                        }
                    }
                    if (found != null) slot.Add(found);
                }
                slots.Add(slot);
            }
            return slots;
        }

        private IEnumerator FloatAwayAndFade(List<AtomChip> moleculeChips, float duration)
        {
            Dictionary<AtomChip, Vector2> starts = new Dictionary<AtomChip, Vector2>();
            foreach (var c in moleculeChips) starts[c] = c.rect.anchoredPosition;

            float elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                float t = Mathf.Clamp01(elapsed / duration);
                foreach (var c in moleculeChips)
                {
                    // Rises linearly, reaching 3.5 diameters above the start (161 units when the
                    // diameter is 46) as the chips fade out.
                    c.rect.anchoredPosition = starts[c] + new Vector2(0f, t * atomDiameter * 3.5f);
                    SetChipAlpha(c, 1f - t);
                }
                yield return null;
            }
            // Leaves the chips fully transparent but does not snap their positions.
            foreach (var c in moleculeChips) SetChipAlpha(c, 0f);
        }

        private void SetChipAlpha(AtomChip c, float a)
        {
            if (c.image != null)
            {
                // Only alpha changes; the element and label colors are kept.
                Color ci = c.image.color;
                ci.a = a;
                c.image.color = ci;
            }
            if (c.label != null)
            {
                Color cl = c.label.color;
                cl.a = a;
                c.label.color = cl;
            }
        }

        // -------------------------------------------------------------
        // Panel / Misc
        // -------------------------------------------------------------
        private void ShowPanel()
        {
            gameObject.SetActive(true);
            // Restores full visibility and input in case the canvas group was left faded or
            // disabled.
            if (panelCanvasGroup != null) { panelCanvasGroup.alpha = 1f; panelCanvasGroup.interactable = true; panelCanvasGroup.blocksRaycasts = true; }
        }

        private IEnumerator FadePanel(float duration)
        {
            if (panelCanvasGroup == null) yield break;
            float start = panelCanvasGroup.alpha;
            float elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                panelCanvasGroup.alpha = Mathf.Lerp(start, 0f, elapsed / Mathf.Max(0.0001f, duration));
                yield return null;
            }
            panelCanvasGroup.alpha = 0f;
            panelCanvasGroup.interactable = false;
            panelCanvasGroup.blocksRaycasts = false;
        }

        // সমীকরণ/নাম MultiLangText.Process দিয়ে পাঠানো হচ্ছে; null হলে খালি লেখা বসে।
        private void SetLabelText(TMP_Text label, string text)
        {
            if (label != null) label.text = MultiLangText.Process(text ?? string.Empty);
        }

        private void PlaySfx(AudioClip clip)
        {
            // PlayOneShot lets clips overlap. Nothing plays if either the source or the clip is
            // missing.
            if (audioSource != null && clip != null) audioSource.PlayOneShot(clip);
        }
    }
}
