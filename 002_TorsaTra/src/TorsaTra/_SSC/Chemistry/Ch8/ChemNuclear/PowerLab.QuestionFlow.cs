/*
 * Builds the lab's shared pieces: mesh helpers, UI meters and notes, a guess-then-verify question
 * flow, a pooled puff effect, path sampling, and the galvanic-cell stage with its derived values.
 * In the question flow, NewFlow packs a QFlow. QPick records one guess. QTick runs every frame
 * until the question's check passes, reveals the answer through Note, then waits and moves to the
 * next question. QShow and QGuide redraw the question panel and the tutor steps from the same
 * QFlow fields. The puff effect keeps its state in _puffs and the _puffNext cursor. BuildGvStage
 * fills the _gv fields that the Gv properties at the end read.
 */
namespace TorsaTra._SSC.Chemistry.Ch8.ChemNuclear
{
    public partial class PowerLab : UnityEngine.MonoBehaviour
    {
        /// <summary>
        /// MeshObj returns the renderer, and its transform is set here only when _fresh is true or
        /// keep is false. So with keep left true and _fresh false, an object's existing placement
        /// is left as it is. Box and Cyl pass keep=false, so their transforms are written on every
        /// call.
        /// </summary>
        UnityEngine.MeshRenderer Solid(UnityEngine.Transform parent, string objName, UnityEngine.Mesh mesh, UnityEngine.Material mat, UnityEngine.Vector3 pos, UnityEngine.Vector3 scale, UnityEngine.Quaternion rot, bool keep = true)
        {
            var r = MeshObj(parent, objName, mesh, mat, scale, keep);
            if (_fresh || !keep)
            {
                r.transform.localPosition = pos; r.transform.localRotation = rot; r.transform.localScale = scale;
            }

            return r;
        }

        /// <summary>দুই বিন্দুর মধ্যে একটি দণ্ড বসায়।</summary>
        void Rod(UnityEngine.Transform t, UnityEngine.Vector3 a, UnityEngine.Vector3 b, float thick)
        {
            // The rod sits at the midpoint, its local up axis turns toward b, and its Y scale
            // equals the distance. For a=(0,0,0) and b=(0,2,0) that gives position (0,1,0), no
            // rotation and scale (thick,2,thick).
            var d = b - a;
            t.localPosition = (a + b) * 0.5f;
            // For a near-zero span the direction falls back to up instead of normalizing a zero
            // vector; the Y scale is then about 0.
            t.localRotation = UnityEngine.Quaternion.FromToRotation(UnityEngine.Vector3.up, d.sqrMagnitude > 1e-8f ? d.normalized : UnityEngine.Vector3.up);
            t.localScale = new UnityEngine.Vector3(thick, d.magnitude, thick);
        }

        /// <summary>নোটের কার্ড ও কিনারার রং সুর অনুযায়ী বদলায়।</summary>
        void ToneNote(TMPro.TextMeshProUGUI t, int tone)
        {
            if (!t) return;
            // The card is the Image on the text's parent and the border is a child of that parent
            // named "Stroke". Either one may be absent, and each is tinted only if found.
            var card = t.transform.parent ? t.transform.parent.GetComponent<UnityEngine.UI.Image>() : null;
            // Tone 1 and tone 2 get their own card colours; any other tone value uses CAccentSoft.
            if (card) card.color = tone == 1 ? Hex("17301f", 1.00f) : tone == 2 ? Hex("3a1c1c", 1.00f) : CAccentSoft;
            var stroke = t.transform.parent ? t.transform.parent.Find("Stroke") : null;
            // The border uses CGood or CBad at 0.7 fade for tones 1 and 2, and CRim otherwise.
            if (stroke) stroke.GetComponent<UnityEngine.UI.Image>().color = tone == 1 ? Fade(CGood, 0.7f) : tone == 2 ? Fade(CBad, 0.7f) : CRim;
        }

        /// <summary>ছোট UI নোট দেখায় ও একই ফল 3D মঞ্চের ফলাফল লাইনে পাঠায়।</summary>
        void Note(TMPro.TextMeshProUGUI t, string s, int tone)
        {
            if (!t) return;
            // An empty or null message hides the whole note card. Unlike ToneNote, this reads
            // t.transform.parent without a null check.
            bool on = !string.IsNullOrEmpty(s);
            t.transform.parent.gameObject.SetActive(on);
            SetText(t, s);
            ToneNote(t, tone);
            // Tone 0 is a neutral hint: it sends an empty string, which hides the 3D result line,
            // and it skips ShowResult. Only tones 1 and 2 reach the stage.
            ResultTo3D(on && tone != 0 ? s : "", tone);

            if (on && tone != 0) ShowResult(s, tone);
        }

        /// <summary>3D মঞ্চের ফলাফল লেখা।</summary>
        TMPro.TextMeshPro ResultLabel(UnityEngine.Transform parent, float y, float width)
        {
            // The label starts empty and hidden, wraps within the given width and is 1.20 tall;
            // ResultTo3D does not use it.
            var r = Label(parent, "", CGood, 2.3f, "Result Label", false);
            r.transform.localPosition = new UnityEngine.Vector3(0f, y, 0f); r.textWrappingMode = TMPro.TextWrappingModes.Normal;
            r.rectTransform.sizeDelta = new UnityEngine.Vector2(width, 1.20f); r.alignment = TMPro.TextAlignmentOptions.Center;
            r.gameObject.SetActive(false);
            return r;
        }

        void ResultTo3D(string s, int tone)
        {
            // _result3D is hidden on every call, even when _resultLine is missing.
            if (_result3D) _result3D.gameObject.SetActive(false);
            if (!_resultLine) return;
            // স্থায়ী লাইনে শুধু প্রথম বাক্য বসে
            var one = s;
            // The text is cut after the first '।' or '!' only when that mark is neither the first
            // nor the last character. For "A! B" stop is 1 and "A!" is kept; for "AB!" the whole
            // string stays.
            int stop = one.IndexOfAny(new[] { '।', '!' });
            if (stop > 0 && stop < one.Length - 1) one = one.Substring(0, stop + 1);
            _resultLine.gameObject.SetActive(!string.IsNullOrEmpty(one));
            if (string.IsNullOrEmpty(one)) return;
            SetText(_resultLine, one);
            // Tone 1 gets one colour, and every other tone, including 2, gets the other.
            _resultLine.color = tone == 1 ? Hex("8ce99a", 1.00f) : Hex("ff8a80", 1.00f);
        }

        /// <summary>বামে লেবেল, মাঝে বার, ডানে মান।</summary>
        Meter MakeMeter(UnityEngine.Transform parent, string label, UnityEngine.Color fill)
        {
            var head = HBox(parent, 10f, UnityEngine.TextAnchor.MiddleLeft, "Meter");
            var l = Txt(head, label, 15f, CMuted, TMPro.FontStyles.Normal, TMPro.TextAlignmentOptions.Left, "Label");
            // Layout values for the label are written only when _fresh is true. The fixed 122
            // width keeps the bars of stacked meters lined up.
            if (_fresh) { var le = Get<UnityEngine.UI.LayoutElement>(l.gameObject); le.minWidth = le.preferredWidth = 122; l.textWrappingMode = TMPro.TextWrappingModes.Normal; }
            var track = Plain(head, "Bar", new UnityEngine.Color(1, 1, 1, 0.12f), 0f, 14, 7);
            // The track flexes to take the space left between the label and the value.
            if (_fresh) Flex(track.gameObject, 1);
            var fillRt = UiRect("Fill", track.transform, true);
            bool nf = _fresh; var fi = Get<UnityEngine.UI.Image>(fillRt.gameObject);
            if (nf)
            {
                // The fill starts stretched over the whole track. SetMeter then moves only
                // anchorMax.x to show the fraction.
                fillRt.anchorMin = UnityEngine.Vector2.zero; fillRt.anchorMax = new UnityEngine.Vector2(1f, 1f);
                fillRt.offsetMin = fillRt.offsetMax = UnityEngine.Vector2.zero;
                fi.sprite = Round; fi.type = UnityEngine.UI.Image.Type.Sliced; fi.pixelsPerUnitMultiplier = 4.571429f;
                fi.color = fill;
                fi.raycastTarget = false;
            }

            var val = Txt(head, "", 15f, CInk, TMPro.FontStyles.Bold, TMPro.TextAlignmentOptions.Right, "Value");
            if (_fresh) { var lv = Get<UnityEngine.UI.LayoutElement>(val.gameObject); lv.minWidth = lv.preferredWidth = 54; val.textWrappingMode = TMPro.TextWrappingModes.NoWrap; }
            return new Meter { fill = fillRt, fillImg = fi, value = val };
        }

        /// <summary>
        /// The fraction is clamped to 0..1 and becomes the fill's right anchor, so 0.4 fills 40% of
        /// the track width. At or below 0.005 the fill is hidden, so near-zero values draw nothing.
        /// </summary>
        static void SetMeter(Meter m, float f, string text)
        {
            if (m == null || !m.fill) return;
            f = UnityEngine.Mathf.Clamp01(f);
            m.fill.anchorMax = new UnityEngine.Vector2(f, 1f);
            m.fill.gameObject.SetActive(f > 0.005f);
            if (m.value) m.value.text = P(text);
        }

        /// <summary>
        /// The fraction is clamped, scaled to a percent, rounded and put into Bengali digits by
        /// PowerContent.Bn: 0.456 gives 46%, and 1.3 gives 100%.
        /// </summary>
        static string BnPct(float f) => PowerContent.Bn(UnityEngine.Mathf.RoundToInt(UnityEngine.Mathf.Clamp01(f) * 100f)) + "%";

        /// <summary>
        /// This returns the value text, which the caller fills in, and hands out the slider through
        /// s. The slider is added to parent below the head row, not inside it.
        /// </summary>
        TMPro.TextMeshProUGUI SliderRow(UnityEngine.Transform parent, string label, out UnityEngine.UI.Slider s, float min, float max, UnityEngine.Color fill, UnityEngine.Events.UnityAction<float> change)
        {
            var head = HBox(parent, 8f, UnityEngine.TextAnchor.MiddleLeft, "Slider Head");
            var l = Txt(head, label, 16, CMuted, TMPro.FontStyles.Normal, TMPro.TextAlignmentOptions.Left, "Label"); if (_fresh) Flex(l.gameObject, 1);
            var v = Txt(head, "", 18, CInk, TMPro.FontStyles.Bold, TMPro.TextAlignmentOptions.Right, "Value"); if (_fresh) v.textWrappingMode = TMPro.TextWrappingModes.NoWrap;
            s = MakeSlider(parent, "Slider", min, max, fill, change);
            return v;
        }

        /// <summary>ডানের তথ্য প্যানেলের একটি খণ্ড।</summary>
        UnityEngine.RectTransform Block(UnityEngine.Transform parent, string objName, string title)
        {
            var box = InfoBlock(parent, objName);
            if (!string.IsNullOrEmpty(title)) SectionHeader(box, title, "");
            return box;
        }

        void ButtonState(Pill p, bool on, bool disabled)
        {
            SetPillOn(p, on);
            SetPillDisabled(p, disabled);
        }

        // ================= প্রশ্ন প্রবাহ: উত্তর নিন → ল্যাবে যাচাই =====================

        QFlow NewFlow(Ask ask, TMPro.TextMeshProUGUI msg, string fin, System.Action changed,
            params Qs[] list) { return new QFlow { ask = ask, msg = msg, fin = fin, changed = changed, list = list }; }

        /// <summary>প্রবাহ প্রথম প্রশ্ন থেকে আবার শুরু করে।</summary>
        void QRestart(QFlow f)
        {
            if (f == null) return;
            // pick -1 means no guess yet and rev false means not revealed. Both timers restart at
            // zero before the first question is drawn.
            f.i = 0; f.pick = -1; f.rev = false; f.tA = f.tWait = 0f;
            QShow(f);
        }

        /// <summary>বর্তমান প্রশ্ন ও তার অবস্থা প্রশ্ন খণ্ডে দেখায়।</summary>
        void QShow(QFlow f)
        {
            if (f == null || f.ask == null) return;
            if (f.Over)
            {
                // Once the flow is over, only the closing heading and the fin text are shown.
                ShowAsk(f.ask, "সব অনুমান যাচাই শেষ!", f.fin);
                return;
            }

            var q = f.Cur;
            // The heading counts from 1: with i=0 and three questions it shows 1/3 in Bengali
            // digits.
            var head = "আগে অনুমান করুন · " + PowerContent.Bn(f.i + 1) + "/" + PowerContent.Bn(f.list.Length);
            // After the reveal, this overload also receives the correct index q.c and the guess,
            // and the method returns early.
            if (f.rev) { ShowAsk(f.ask, head, q.q, q.o, q.c, f.pick); return; }
            ShowAsk(f.ask, head, q.q, q.o);

            if (f.pick < 0) return;
            // After a guess but before the reveal, only the picked option stays highlighted and
            // every option button is disabled, so the guess cannot be changed.
            for (int k = 0; k < f.ask.opts.Count; k++)
            {
                SetPillOn(f.ask.opts[k], k == f.pick);
                if (f.ask.opts[k].button) f.ask.opts[k].button.interactable = false;
            }
        }

        /// <summary>শিক্ষার্থীর অনুমান জমা নেয়।</summary>
        void QPick(QFlow f, int k)
        {
            // Only one guess per question is accepted; later taps, and taps after the flow ends,
            // are ignored.
            if (f == null || f.Over || f.pick >= 0) return;
            f.pick = k;
            f.tA = 0f;
            QShow(f);
            // Tone 0 keeps this prompt neutral: the card shows it, but the 3D result line stays
            // hidden. The prompt tells the student which lab action (Cur.how) will check the
            // guess.
            Note(f.msg, "অনুমান জমা হলো। এবার যাচাই করুন: " + f.Cur.how, 0);
            f.changed?.Invoke();
        }

        /// <summary>প্রতি ফ্রেমে যাচাইয়ের শর্ত দেখে ফল জানায় ও অপেক্ষার পর পরের প্রশ্নে যায়।</summary>
        void QTick(QFlow f, float dt)
        {
            if (f == null || f.Over) return;
            // A positive tWait means the answer is already revealed. The countdown runs and the
            // method returns until the countdown passes zero. With dt 0.2 and tWait 0.5 the values
            // are 0.3, then 0.1, then -0.1, and the third tick moves to the next question.
            if (f.tWait > 0f)
            {
                f.tWait -= dt;
                if (f.tWait > 0f) return;
                // Moving on clears the guess and the reveal flag for the new question index.
                f.i++; f.pick = -1; f.rev = false;
                QShow(f);
                f.changed?.Invoke();
                return;
            }

            // Without a guess, or while a reveal is pending its wait, nothing is checked. tA keeps
            // counting the time since the guess.
            if (f.pick < 0 || f.rev) return;
            f.tA += dt;
            var q = f.Cur;
            // A question with no chk reveals on the first tick after the guess. Otherwise the
            // reveal waits until chk returns true.
            if (q.chk != null && !q.chk()) return;
            f.rev = true;
            bool ok = f.pick == q.c;
            QShow(f);
            Note(f.msg, (ok ? "<b>ঠিক অনুমান!</b> " : "<b>অনুমান মেলেনি।</b> ") + q.ex, ok ? 1 : 2);
            // The celebration effect plays only for a correct guess, at a fixed spot above the
            // stage origin.
            if (ok) Celebrate(new UnityEngine.Vector3(0f, 1.2f, 0f));
            q.after?.Invoke();
            // q.after runs once per reveal. The wait before the next question is never under half
            // a second, so a q.wait of 0 still gives 0.5 s.
            f.tWait = UnityEngine.Mathf.Max(0.5f, q.wait);
            f.changed?.Invoke();
        }

        /// <summary>প্রবাহের অবস্থা অনুযায়ী টিউটরের ধাপ ও নির্দেশক বসায়।</summary>
        void QGuide(QFlow f)
        {
            if (f == null) return;
            if (f.Over)
            {
                Guide(new[] { "সব অনুমান যাচাই শেষ" }, 1);
                PointAll(null, null);
                return;
            }

            var q = f.Cur;
            // Step 0 asks for a guess, step 1 is the question's own lab action (how), and step 2
            // is reading the result. The active index follows pick and rev.
            var steps = new[] { "ওপরের প্রশ্নের উত্তর দিন", q.how, "ফলাফল পড়ুন" };
            if (f.pick < 0)
            {
                Guide(steps, 0);
                // Before a guess, the pointer targets the visible option buttons.
                PointPanel(AskTargets(f.ask, q.o.Length));
                return;
            }

            // While waiting for the check, the pointer targets the question's own dock and panel
            // targets. Either delegate may be null, and null is then passed on.
            if (!f.rev) { Guide(steps, 1); PointAll(q.dock != null ? q.dock() : null, q.panel != null ? q.panel() : null); return; }
            Guide(steps, 2);
            PointAll(null, null);
        }

        static UnityEngine.RectTransform[] AskTargets(Ask a, int n)
        {
            var list = new System.Collections.Generic.List<UnityEngine.RectTransform>();
            // At most n options are returned, capped by the option count, and options whose button
            // is missing or inactive are skipped.
            if (a != null) for (int k = 0; k < n && k < a.opts.Count; k++)
                    if (a.opts[k].button && a.opts[k].button.gameObject.activeSelf)
                        list.Add(a.opts[k].button.transform as UnityEngine.RectTransform);
            return list.ToArray();
        }

        /// <summary>ধোঁয়ার কণার একটি পুল বানায়।</summary>
        void BuildPuffs(UnityEngine.Transform parent, int n)
        {
            var node = Node("Puffs", parent, false).transform;
            // Every puff shares this one material; TintColor gives each puff its own colour.
            var mat = Unlit("puff", UnityEngine.Color.white, false, null, true);
            for (int k = 0; k < n; k++)
            {
                var r = Ball(node, "Puff", 0.5f, () => mat);
                var f = r.GetComponent<UnityEngine.MeshFilter>();
                // The mesh from Ball is replaced with AtomMesh when a MeshFilter is present.
                if (f) f.sharedMesh = AtomMesh;
                r.gameObject.SetActive(false);
                _puffs.Add(new Puff { r = r });
            }
        }

        void PuffAt(UnityEngine.Vector3 p, UnityEngine.Vector3 v, UnityEngine.Color c, float size, float life,
            float drag = 0.99f, float grow = 1.6f)
        {
            if (_puffs.Count == 0) return;
            Puff slot = null;
            // The search for an inactive puff starts at the cursor and wraps around. If every puff
            // is active, the puff at the cursor is reused.
            for (int k = 0; k < _puffs.Count && slot == null; k++)
            { var t = _puffs[(_puffNext + k) % _puffs.Count]; if (!t.on) slot = t; }
            if (slot == null) slot = _puffs[_puffNext % _puffs.Count];
            // The cursor moves by one on each call, whichever slot was taken. With 4 puffs and the
            // cursor at 2, a call where slot 2 is busy and slot 3 is free uses slot 3 and leaves
            // the cursor at 3.
            _puffNext = (_puffNext + 1) % _puffs.Count;
            if (!slot.r) return;
            slot.on = true; slot.v = v; slot.c = c; slot.size = size; slot.life = slot.max = life; slot.drag = drag; slot.grow = grow;
            slot.r.transform.localPosition = p;
            slot.r.transform.localScale = UnityEngine.Vector3.one * size;
            slot.r.gameObject.SetActive(true);
            TintColor(slot.r, c);
        }

        void StepPuffs(float dt)
        {
            if (dt <= 0f) return;
            foreach (var pf in _puffs)
            {
                if (!pf.on || !pf.r) continue;
                pf.life -= dt;
                if (pf.life <= 0f) { pf.on = false; pf.r.gameObject.SetActive(false); continue; }
                pf.r.transform.localPosition += pf.v * dt;
                // Drag is raised to dt×60, so the slowdown depends on elapsed time, not frame
                // count. At 60 fps each frame multiplies by drag once, and drag 0.99 over one
                // second leaves about 0.55 of the speed.
                pf.v *= UnityEngine.Mathf.Pow(pf.drag, dt * 60f);
                var f = pf.life / pf.max;
                // f runs from 1 at spawn to 0 at death, so the scale grows from size to
                // size×(1+grow). With grow 1.6 it ends at 2.6×.
                pf.r.transform.localScale = UnityEngine.Vector3.one * (pf.size * (1f + pf.grow * (1f - f)));
                // Alpha is min(1, f×1.6). It stays opaque until f falls to 0.625, then fades
                // linearly to zero as life runs out.
                TintColor(pf.r, Fade(pf.c, UnityEngine.Mathf.Min(1f, f * 1.6f)));
            }
        }

        void ClearPuffs()
        {
            foreach (var pf in _puffs) { pf.on = false; if (pf.r) pf.r.gameObject.SetActive(false); }
        }

        UnityEngine.MeshRenderer Box(UnityEngine.Transform parent, string objName, UnityEngine.Material mat, UnityEngine.Vector3 pos, UnityEngine.Vector3 scale)
            => Solid(parent, objName, BoxMesh, mat, pos, scale, UnityEngine.Quaternion.identity, false);

        UnityEngine.MeshRenderer Cyl(UnityEngine.Transform parent, string objName, UnityEngine.Material mat, UnityEngine.Vector3 pos, UnityEngine.Vector3 scale, UnityEngine.Quaternion rot)
            => Solid(parent, objName, CylMesh, mat, pos, scale, rot, false);

        /// <summary>বিন্দুগুলোর মধ্যে পরপর দণ্ড বসায়, মাঝের বিন্দুতে জোড়ার বল দেয়।</summary>
        void Rods(UnityEngine.Transform parent, string objName, UnityEngine.Material mat, float thick, params UnityEngine.Vector3[] pts)
        {
            // Each pair of neighbouring points gets one rod, and fewer than two points builds
            // nothing. Joint balls of size thick×0.5 go only on interior points; the first and
            // last points get none.
            for (int k = 0; k < pts.Length - 1; k++)
            {
                var r = MeshObj(parent, objName, CylMesh, mat, UnityEngine.Vector3.one, false);
                Rod(r.transform, pts[k], pts[k + 1], thick);
                if (k != 0) Ball(parent, objName + " Joint", thick * 0.5f, () => mat).transform.localPosition = pts[k];
            }
        }

        TMPro.TextMeshPro Tag3D(UnityEngine.Transform parent, string text, UnityEngine.Color c, float size,
            UnityEngine.Vector3 pos)
        {
            var l = Label(parent, text, c, size, "Tag", false);
            l.transform.localPosition = pos;
            return l;
        }

        /// <summary>আলো ছড়ানো একটি বল।</summary>
        UnityEngine.MeshRenderer Glowing(UnityEngine.Transform parent, string objName, float r, UnityEngine.Color c, float emission)
        {
            // The material name includes Key(c), so each colour is requested under its own name,
            // and the emission is the colour times emission.
            var m = Ball(parent, objName, r, () => Lit("glowball_" + Key(c), c, 0.6f, 0f, c * emission));
            var f = m.GetComponent<UnityEngine.MeshFilter>();
            if (f) f.sharedMesh = AtomMesh;
            return m;
        }

        /// <summary>
        /// Quadratic ease-in-out that meets at 0.5 from both sides: t=0.25 gives 0.125, and t=0.75
        /// gives 1−0.5²×0.5=0.875.
        /// </summary>
        static float Ease01(float t) => t < 0.5f ? 2f * t * t : 1f - UnityEngine.Mathf.Pow(-2f * t + 2f, 2f) * 0.5f;

        /// <summary>বিন্দুর পথ ধরে s দূরত্বে অবস্থান দেয় (পথের দৈর্ঘ্যে ঘুরে আসে); total পথের মোট দৈর্ঘ্য।</summary>
        static UnityEngine.Vector3 Along(System.Collections.Generic.IList<UnityEngine.Vector3> pts, float s, out float total)
        {
            total = 0f;
            for (int k = 0; k < pts.Count - 1; k++) total += UnityEngine.Vector3.Distance(pts[k], pts[k + 1]);
            // A path with no length returns its first point, so the list needs at least one point.
            if (total <= 0f) return pts[0];
            // s wraps into [0,total) even when it is negative: with total 4, s=-1 becomes 3.
            s = ((s % total) + total) % total;
            // The walk subtracts whole segments until s falls inside one, then interpolates. For
            // (0,0,0),(2,0,0),(2,2,0) and s=3, the first segment takes 2 and the point is halfway
            // along the second segment, at (2,1,0).
            for (int k = 0; k < pts.Count - 1; k++)
            {
                var d = UnityEngine.Vector3.Distance(pts[k], pts[k + 1]);
                if (s <= d) return UnityEngine.Vector3.Lerp(pts[k], pts[k + 1], s / d);
                s -= d;
            }

            return pts[pts.Count - 1];
        }

        // ===================== গ্যালভানিক কোষ ===========================================

        void ClearGvRefs()
        {
            // Every Gv list is emptied, including both entries of each per-side list, and every Gv
            // control and question reference is set to null.
            _gvDots.Clear(); _gvDotS.Clear(); _gvBrPath.Clear(); _gvBrIons.Clear(); _gvBrS.Clear();
            for (int side = 0; side < 2; side++) { _gvSide[side].Clear(); _gvAni[side].Clear(); _gvBrIn[side].Clear(); }
            _gvMv.Clear(); _gvFl.Clear(); _gvDeps.Clear(); _gvPick.Clear(); _gvDone.Clear(); _gvSolved.Clear();
            _gvOrder.Clear(); _gvTried.Clear(); _gvLPills = _gvRPills = null;
            _gvAsk = _gvRxAsk = _gvBrAsk = null; _gvNew = _gvSw = _gvBrBtn = _gvFastBtn = null; _gvBrQ = null;
        }

        /// <summary>
        /// Pb and Fe get 0.45 for this argument and all other metals get 0.72. The material name
        /// includes the metal's k.
        /// </summary>
        UnityEngine.Material GvMetalMat(GvMetal m) => Lit("gv_metal_" + m.k, m.rod,
            m.k == "Pb" || m.k == "Fe" ? 0.45f : 0.72f, 0.85f, UnityEngine.Color.black);

        void BuildGvStage()
        {
            // Everything in the cell hangs off _gvRoot, offset by GvOff inside _view.
            _gvRoot = Node("Galvanic Model", _view, false).transform;
            _gvRoot.localPosition = GvOff;
            UnityEngine.Transform parent = _gvRoot;
            Box(parent, "Bench", Bench, new UnityEngine.Vector3(0f, -0.12f, 0f), new UnityEngine.Vector3(9.4f, 0.22f, 3.4f));
            ShadowBlob(parent, new UnityEngine.Vector3(0f, -0.24f, 0f), 10f, 4.2f);
            for (int side = 0; side < 2; side++)
            {
                // The left side sits at x=-2.3 and the right side at GvX. The side labels are
                // mirrored outward by the sign of their x offsets.
                var cx = side == 0 ? -2.3f : GvX;
                _gvBk[side] = MakeBeaker(parent, side == 0 ? "Left Beaker" : "Right Beaker", 0.72f, 0.82f, Hex("f1f3f5", 0.14f));
                _gvBk[side].g.localPosition = new UnityEngine.Vector3(cx, 0f, 0f);
                ShadowBlob(parent, new UnityEngine.Vector3(cx, 0.012f, 0f), 3.0f, 2.4f);
                // The rods start with metal indices 1 (left) and 5 (right).
                _gvRod[side] = Box(parent, "Metal Rod", GvMetalMat(GvMetals[side == 0 ? 1 : 5]),
                    new UnityEngine.Vector3(cx, 1.75f, 0f), new UnityEngine.Vector3(0.42f, 2.9f, 0.16f));
                Clip(parent, new UnityEngine.Vector3(cx, 3.22f, 0f), side == 1);
                _gvSym[side] = Tag3D(parent, "", UnityEngine.Color.white, 5f, new UnityEngine.Vector3(cx + (side == 0 ? -0.6f : 0.6f), 3.05f, 0f));
                _gvSym[side].fontStyle = TMPro.FontStyles.Bold;
                _gvSalt[side] = Tag3D(parent, "", Hex("dee2e6", 1f), 3.4f, new UnityEngine.Vector3(cx, 1.1f, 1.4f));
                _gvPol[side] = Tag3D(parent, "?", Hex("ced4da", 1f), 4.2f, new UnityEngine.Vector3(cx + (side == 0 ? -1.05f : 1.05f), 3.8f, 0f));
                _gvImb[side] = Tag3D(parent, "", side == 0 ? Hex("ff8787", 1f) : Hex("74c0fc", 1f), 3.6f, new UnityEngine.Vector3(cx, 2.2f, 1.3f));
            }

            // তার: বামের ধাতু → বাতি → ডানের ধাতু।
            var wL = Cable(parent, WireBlack, 0.05f, new UnityEngine.Vector3(-2.3f, 3.45f, 0f), new UnityEngine.Vector3(-2.4f, 4.25f, 0.08f), new UnityEngine.Vector3(-1.4f, 4.5f, 0.06f), new UnityEngine.Vector3(-0.42f, 4.42f, 0f));
            var wR = Cable(parent, WireRed, 0.05f, new UnityEngine.Vector3(GvX, 3.45f, 0f), new UnityEngine.Vector3(2.4f, 4.25f, 0.08f), new UnityEngine.Vector3(1.4f, 4.5f, 0.06f), new UnityEngine.Vector3(0.42f, 4.42f, 0f));
            // The electron path joins the left cable in order, then the lamp's centre point, then
            // the right cable reversed. It runs from the left rod over the lamp to the right rod.
            _gvWire = new System.Collections.Generic.List<UnityEngine.Vector3>(wL);
            _gvWire.Add(new UnityEngine.Vector3(0f, 4.45f, 0f));
            for (int k2 = wR.Count - 1; k2 >= 0; k2--) _gvWire.Add(wR[k2]);
            // Along is called at s=0 only to measure the wire length into _gvWireLen.
            Along(_gvWire, 0f, out _gvWireLen);
            for (int k2 = 0; k2 < 14; k2++)
            {
                _gvDots.Add(Glowing(parent, "Electron", 0.060f, Hex("ffd43b", 1f), 1.4f));
                // The 14 electrons start evenly spaced: electron k sits at k/14 of the wire
                // length.
                _gvDotS.Add(k2 / 14f * _gvWireLen);
            }

            // বাতি: ভিত্তি, সকেট, কাচের বাল্ব ও ফিলামেন্ট।
            Box(parent, "Lamp Base", Lit("lamp_base", Hex("343a40", 1f), 0.5f, 0.3f, UnityEngine.Color.black),
                new UnityEngine.Vector3(0f, 4.32f, 0f), new UnityEngine.Vector3(0.9f, 0.22f, 0.6f));
            Cyl(parent, "Socket", Lit("brass", Hex("c9a227", 1f), 0.8f, 0.9f, UnityEngine.Color.black),
                new UnityEngine.Vector3(0f, 4.6f, 0f), new UnityEngine.Vector3(0.36f, 0.34f, 0.36f), UnityEngine.Quaternion.identity);
            var bulbPos = new UnityEngine.Vector3(0f, 5.12f, 0f);
            _gvBulb = Ball(parent, "Bulb", 0.42f, () => Glass("bulb_glass", Hex("fff3bf", 0.35f), 0.95f, UnityEngine.Color.black));
            _gvBulb.transform.localPosition = bulbPos;
            var fil = Ring(parent, "Filament", 0.12f, 0.02f, Hex("ffa94d", 1f), false);
            fil.transform.localPosition = bulbPos; fil.transform.localRotation = UnityEngine.Quaternion.Euler(90f, 0f, 0f);
            _gvFil = fil.GetComponent<UnityEngine.MeshRenderer>();
            _gvGlow = Glow(parent, Hex("ffd43b", 1f), 3.4f, "Bulb Glow", false);
            _gvGlow.localPosition = bulbPos;
            // The light's intensity is 3×_gvI×GvBright while tab 0 is open and 0 on every other
            // tab.
            AddFxLight(parent, bulbPos + new UnityEngine.Vector3(0f, 0f, -0.3f), 7f,
                () => _curTabIs(0) ? 3f * _gvI * GvBright() : 0f, () => Hex("ffd98a", 1f));
            _gvVolt3D = Tag3D(parent, "", Hex("ffe066", 1f),
                4.4f, new UnityEngine.Vector3(0f, 5.9f, 0f)); _gvVolt3D.fontStyle = TMPro.FontStyles.Bold;

            // লবণ সেতু: দুই বিকারের মাঝে বাঁকানো নল, দুই মুখে তুলার ছিপি।
            _gvBrPath.Clear();
            var ctrl = new[] { new UnityEngine.Vector3(-1.75f, 0.85f, -0.55f), new UnityEngine.Vector3(-1.75f, 2.9f, -0.55f),
                new UnityEngine.Vector3(-1.3f, 3.45f, -0.55f), new UnityEngine.Vector3(1.3f, 3.45f, -0.55f),
                new UnityEngine.Vector3(1.75f, 2.9f, -0.55f), new UnityEngine.Vector3(1.75f, 0.85f, -0.55f) };
            // Sampling at k/40 for k from 0 to 40 gives 41 points, including both ends of the
            // curve.
            for (int k2 = 0; k2 <= 40; k2++) _gvBrPath.Add(Spline(ctrl, k2 / 40f, false));
            _gvBridge = Node("Salt Bridge", parent, false).transform;
            Solid(_gvBridge, "Bridge Tube", Own(TubeAlong(ctrl, 0.18f, 0.18f, 90, 14, false)),
                Glass("bridge_glass", Hex("e7f5ff", 0.32f), 0.95f, UnityEngine.Color.black), UnityEngine.Vector3.zero, UnityEngine.Vector3.one, UnityEngine.Quaternion.identity, false);
            Solid(_gvBridge, "Bridge Gel", Own(TubeAlong(ctrl, 0.14f, 0.14f, 90, 12, false)),
                Lit("bridge_gel", Hex("f1f3f5", 1f), 0.55f, 0f, UnityEngine.Color.black), UnityEngine.Vector3.zero, UnityEngine.Vector3.one, UnityEngine.Quaternion.identity, false);
            // The plugs sit at the first and last control points, 0.08 lower, at the tube's two
            // mouths.
            foreach (var cap in new[] { ctrl[0], ctrl[5] })
                Cyl(_gvBridge, "Cotton Plug", Lit("cotton", Hex("fff9db", 1f), 0.15f, 0f, UnityEngine.Color.black),
                    cap + new UnityEngine.Vector3(0f, -0.08f, 0f), new UnityEngine.Vector3(0.30f, 0.18f, 0.30f),
                    UnityEngine.Quaternion.identity);
            _gvBrLabel = Tag3D(_gvBridge, "লবণ সেতু (KCl)", Hex("f1f3f5", 1f),
                3.4f, new UnityEngine.Vector3(0f, 3.95f, -0.55f));
            for (int k2 = 0; k2 < 10; k2++)
            {
                // Even indices are K and odd indices are Cl, giving five of each. Each starts from
                // a random value in [0,1].
                var ion = MakeIon(_gvBridge, k2 % 2 == 1 ? "Cl" : "K", 2.4f);
                ion.t.localScale = UnityEngine.Vector3.one * 0.75f;
                _gvBrIons.Add(ion); _gvBrS.Add(UnityEngine.Random.value);
            }

            _gvIons = Node("Ions", parent, false).transform;
            Realize(parent);
        }

        // ------------- নিয়ন্ত্রণ ও অবস্থা ----------------------------------------------

        bool _curTabIs(int t) { return _tab == t; }

        /// <summary>
        /// The key joins the left and right metal indices, for example "1|5".
        /// </summary>
        string GvKey { get { return _gvL + "|" + _gvR; } }
        GvMetal GvLm { get { return GvMetals[_gvL]; } }
        GvMetal GvRm { get { return GvMetals[_gvR]; } }
        bool GvSame { get { return _gvL == _gvR; } }
        /// <summary>অ্যানোড = কম ইলেকট্রোড বিভবের দিক; দুই দিকে একই ধাতু হলে -1।</summary>
        int GvAn { get { return GvSame ? -1 : (GvLm.e < GvRm.e ? 0 : 1); } }
        /// <summary>
        /// When both sides share a metal, GvAn is -1 and this gives 2, so check GvSame before using
        /// it as a side index. If two different metals have equal e, the anode is the right side.
        /// </summary>
        int GvCa { get { return 1 - GvAn; } }
        GvMetal GvA { get { return GvAn == 0 ? GvLm : GvRm; } }
        GvMetal GvC { get { return GvAn == 0 ? GvRm : GvLm; } }
        /// <summary>
        /// The voltage is the absolute difference of the two e values, and 0 when both sides use
        /// the same metal.
        /// </summary>
        float GvVolt { get { return GvSame ? 0f : UnityEngine.Mathf.Abs(GvRm.e - GvLm.e); } }
        /// <summary>
        /// Brightness is volt/1.10 capped at 1: 0.55 V gives 0.5, and anything at or above 1.10
        /// gives 1.
        /// </summary>
        float GvBright() { return UnityEngine.Mathf.Min(1f, GvVolt / 1.10f); }
        /// <summary>
        /// The result is rich text with a superscript charge: k "X" with z=2 gives
        /// X&lt;sup&gt;2+&lt;/sup&gt;, and z=1 gives a bare "+".
        /// </summary>
        static string GvIon(GvMetal m) { return m.k + "<sup>" + (m.z > 1 ? m.z + "+" : "+") + "</sup>"; }
    }
}
