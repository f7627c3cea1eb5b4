/*
 * Builds and drives two 3D stages plus their side panels. The matter stage shows a chosen
 * substance inside a glass box and lets the user guess whether it is an element or a compound. The
 * substance is drawn as a packed solid or as scattered molecules, and "breaking" regroups its
 * atoms into one cloud per element. Layout (MatterLayout) computes target positions into a shared
 * particle pool. MatterRender then syncs every pill, message and count row from the shared fields
 * _si, _k, _bGuess, _bAsked, _broken and _waterSrc. The particle stage prebuilds hidden protons,
 * neutrons and electrons, a proton-versus-1840-electrons mass comparison, and a helper that
 * switches nucleons on and off by count.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch3.ElementSymbols
{
    public partial class ElementsLab : MonoBehaviour
    {
        static List<Vector3> Pack(int n, float r)
        {
            // vg grows with the cube root of the count, so the volume per atom stays about the
            // same: with n = 8 and r = 1, vg = 1.18 · 2 = 2.36.
            var p = new List<Vector3>(); var vg = r * 1.18f * Mathf.Pow(n, 1f / 3f);
            for (int i = 0; i < n; i++)
            {
                // th spaces the points evenly in height from pole to pole via acos, and ph turns
                // by a golden-ratio angle each step, giving a Fibonacci-sphere spread of
                // directions.
                float th = Mathf.Acos(1 - 2f * (i + .5f) / n), ph = Mathf.PI * (1 + Mathf.Sqrt(5)) * i;
                // Taking the cube root of a golden-ratio step of i fills the ball by volume rather than by
                // radius; a single atom stays at the centre because the formula would place it at
                // 0.79 of the radius.
                float rm = n == 1 ? 0 : vg * Mathf.Pow(Mathf.Repeat((i + .5f) * (Mathf.Sqrt(5f) - 1f) * 0.5f, 1f), 1f / 3f);
                // Unit direction from th and ph, scaled by the packed radius rm.
                p.Add(rm * new Vector3(Mathf.Sin(th) * Mathf.Cos(ph), Mathf.Cos(th), Mathf.Sin(th) * Mathf.Sin(ph)));
            }
            // Returns exactly n offsets around the origin; n = 0 gives an empty list.
            return p;
        }

        void BuildMatterStage()
        {
            // Container positions are assigned only when _fresh is true; otherwise the built
            // transforms are left as they are.
            _matRoot = Node("Matter Model", _view, true).transform;
            _matGroup = Node("Container", _matRoot, true).transform;
            var glass = Glass("glass_container", Hex("9fb3ff", .07f), .96f, Hex("1c2a50", 1f) * .2f);
            var box = MeshObj(_matGroup, "Glass Box", BoxMesh, glass, new Vector3(15f, 7.6f, 3.4f), true);
            if (_fresh) box.transform.localPosition = new Vector3(0, -.2f, 0);
            var floor = MeshObj(_matGroup, "Glass Floor", BoxMesh, Glass("glass_floor", Hex("4dabf7", .12f), .9f, Hex("1c7ed6", 1f) * .15f), new Vector3(15.2f, .22f, 3.6f), true);
            if (_fresh) floor.transform.localPosition = new Vector3(0, -4.05f, 0);
            _matPool = MakePool(_matGroup, "Particles", 20, 16);
            _matPool.gate = 0.08f; _matPool.speed = 3.2f;
            _matTitle = Label(_matRoot, "", Hex("ffd6e2", 1f), 6f, "Title", true);
            if (_fresh) _matTitle.transform.localPosition = new Vector3(0, 4.4f, 0);
            // Exactly three group labels exist, so at most three element clouds get a caption in
            // MatterLayout.
            for (int i = 0; i < 3; i++)
            {
                var lb = Label(_matGroup, "", Color.white, 4.4f, $"Group Label {i + 1}", true);
                _grpLabels.Add(lb);
            }
        }

        /// <summary>
        /// Current substance; _si must be a valid index into Subs, which PickSubstance keeps by
        /// clamping.
        /// </summary>
        ElementsContent.Substance Sub => ElementsContent.Subs[_si];

        void MatterLayout(bool snap)
        {
            // list, dest and bonds are parallel: atom i has symbol list[i] and assembled position
            // dest[i], and bonds hold pool indices plus a bond order.
            var s = Sub;
            var list = new List<string>(); var dest = new List<Vector3>(); var bonds = new List<int[]>();
            // A single-unit substance is drawn as a packed solid rather than as separate
            // molecules.
            if (s.units.Length == 1)
            {
                float rad = ElementsContent.Rad[s.units[0].sym] * ElementsContent.Px, step = rad * 2.04f;
                for (int i = 0; i < _k; i++)
                {
                    // Four columns, two rows, then a new depth layer every eight atoms: i = 9
                    // gives col 1, row 0, dep 1.
                    int col = i % 4, row = (i / 4) % 2, dep = i / 8;
                    list.Add(s.units[0].sym);
                    // step = 2.04 radii keeps neighbours just apart, and rows where row + dep is
                    // odd shift half a radius along x so layers interlock; y sits around -3.15,
                    // near the floor.
                    dest.Add(new Vector3((col - 1.5f) * step, (row - .5f) * step - 3.15f, (dep - .5f) * step) + new Vector3((row + dep) % 2 * rad * .5f, 0, 0));
                }
            }
            else
            {
                // Near-square grid of molecules, wider than tall: k = 6 gives cols =
                // ceil(sqrt(9.6)) = 4 and rows = ceil(6 / 4) = 2.
                int cols = Mathf.CeilToInt(Mathf.Sqrt(_k * 1.6f)), rows = Mathf.CeilToInt((float)_k / cols);
                // Cells share a 340 × 150 area in Svg coordinates, offset by margins of 40 and 60
                // in the next step.
                float sx = 340f / cols, sy = 150f / rows;
                // Seeded from substance and count, so breaking and rejoining rebuilds the same
                // positions and tilts instead of reshuffling the molecules.
                var rng = new System.Random(_si * 17 + _k);
                for (int m = 0; m < _k; m++)
                {
                    float px = 40 + sx * (m % cols) + sx / 2, py = 60 + sy * (m / cols) + sy / 2;
                    // Depth jitter lies within ±0.8.
                    var c = Svg(px, py); c.z = ((float)rng.NextDouble() - .5f) * 1.6f;
                    // Tilt is up to ±20° about x and ±25° about z, with any yaw.
                    var rot = Quaternion.Euler(((float)rng.NextDouble() - .5f) * 40, (float)rng.NextDouble() * 360, ((float)rng.NextDouble() - .5f) * 50);
                    // @base is the pool index of this molecule's first atom; the substance's bond
                    // pairs are local to one molecule and are offset by it below.
                    int @base = list.Count;
                    foreach (var u in s.units)
                    {
                        list.Add(u.sym);
                        dest.Add(c + rot * new Vector3(u.dx * ElementsContent.Px * 1.15f, -u.dy * ElementsContent.Px * 1.15f, 0));
                    }
                    // The third entry is the bond order, 2 for CO₂ and O₂ and 1 for everything
                    // else.
                    foreach (var b in s.bonds) bonds.Add(new[] { @base + b[0], @base + b[1], s.formula == "CO₂" ? 2 : s.formula == "O₂" ? 2 : 1 });
                }
            }
            _matEls.Clear();
            // Distinct element symbols in first-appearance order, so _matEls[0] is the first
            // unit's element.
            foreach (var s2 in list) if (!_matEls.Contains(s2)) _matEls.Add(s2);
            // The broken state: every element becomes its own cloud. Each element's own atoms pack together
            // the way they do, so coming apart shows both what the pieces are and what they are each made of.
            var gd = new Vector3[list.Count];
            // The 360-wide band is split into one slot per element: with two elements, slice = 180
            // and the centres fall at Svg x = 120 and 300.
            float slice = 360f / _matEls.Count;
            for (int gi = 0; gi < _matEls.Count; gi++)
            {
                string g = _matEls[gi];
                var ids = new List<int>();
                for (int i = 0; i < list.Count; i++) if (list[i] == g) ids.Add(i);
                var center = Svg(30f + slice * gi + slice / 2, 150f);
                // The Svg y is overridden so every cloud sits at the same height.
                center.y = -1.6f;
                // Each cloud is packed with 1.05 × the element's display radius, so its atoms sit
                // slightly apart.
                var off = Pack(ids.Count, ElementsContent.Rad[g] * ElementsContent.Px * 1.05f);
                float cap = 0;
                // cap keeps the highest offset, so the label below clears the top of the cloud.
                for (int j = 0; j < ids.Count; j++) { gd[ids[j]] = center + off[j]; cap = Mathf.Max(cap, off[j].y); }
                // Elements beyond the third still get a cloud but no label.
                if (gi < _grpLabels.Count)
                {
                    _grpLabels[gi].transform.localPosition = center + new Vector3(0, cap + 1.25f, 0);
                    SetLabel(_grpLabels[gi], $"{g} · {ElementsContent.Bn(ids.Count)}টি", Color.white);
                }
            }
            // Labels show only in the broken state, and only those matched to an element.
            for (int g = 0; g < _grpLabels.Count; g++) _grpLabels[g].gameObject.SetActive(_broken && g < _matEls.Count);
            for (int i = 0; i < list.Count; i++)
            {
                // Each atom's target is its cloud position when broken and its assembled position
                // otherwise, with its size from the element's radius.
                PoolSet(_matPool, i, list[i], _broken ? gd[i] : dest[i], ElementsContent.Rad[list[i]] * ElementsContent.Px, snap);
                // Atoms set off in a staggered wave, every 0.025 s, with the pattern repeating
                // every 12 atoms; snap moves them all at once.
                _matPool.delay[i] = snap ? 0 : (i % 12) * .025f;
            }
            // Tells the pool how many entries are live, so entries left from a larger earlier
            // layout stop counting.
            PoolCount(_matPool, list.Count);
            // Bonds are dropped while broken, because atoms of one molecule now sit in different
            // clouds.
            if (_broken)
            {
                _matPool.links.Clear();
            }
            else PoolLinks(_matPool, bonds.ToArray());
            PlacePoolBonds(_matPool);
            // The formula is appended only when the substance has one.
            SetLabel(_matTitle, s.name + (string.IsNullOrEmpty(s.formula) ? "" : " · " + s.formula), Hex("ffd6e2", 1f));
        }

        /// <summary>
        /// Switching substance resets the count to the substance's own k, clears the guess and the
        /// water sample, and snaps the layout; these fields must be set before MatterLayout, which
        /// reads _k and _broken.
        /// </summary>
        void PickSubstance(int i)
        {
            _si = Mathf.Clamp(i, 0, ElementsContent.Subs.Length - 1);
            _k = ElementsContent.Subs[_si].k; _bGuess = -1; _bAsked = false; _broken = false; _waterSrc = -1;
            MatterLayout(true);
            MatterRender();
        }

        /// <summary>
        /// g = 0 means element, 1 compound and -1 the skip pill; all mark the question as asked,
        /// but -1 gives no verdict and no celebration.
        /// </summary>
        void MatterGuess(int g) { _bGuess = g; _bAsked = true; MatterRender(); }

        /// <summary>
        /// Breaking needs a prior guess or skip and is ignored when already broken; rejoining is
        /// ignored unless broken. Passing layout an unsnapped state lets atoms animate with the
        /// staggered delays.
        /// </summary>
        void AnimBreak(bool v)
        {
            if (v && (!_bAsked || _broken)) return;
            if (!v && !_broken) return;
            _broken = v; MatterLayout(false); MatterRender();
            // A celebration plays only for a real guess whose type matches the substance's type
            // string.
            if (v && _bGuess >= 0) if ((_bGuess == 0 ? "el" : "cmp") == Sub.type) Celebrate(new Vector3(0, 1.5f, 0));
        }

        /// <summary>
        /// Loads substance 3 with a random count of 3 to 6 (the upper bound of the integer
        /// Random.Range is exclusive) and marks the question as asked, so the break button is
        /// usable at once.
        /// </summary>
        void Sample(int i)
        {
            _si = 3; _waterSrc = i; _k = 3 + UnityEngine.Random.Range(0, 4); _bGuess = -1; _bAsked = true; _broken = false;
            MatterLayout(true); MatterRender();
        }

        /// <summary>
        /// Rebuilds all matter UI from the current state and must run after any state change; it
        /// reads _matEls and the pool, so MatterLayout has to run first.
        /// </summary>
        void MatterRender()
        {
            var s = Sub;
            for (int i = 0; i < _subPills.Count; i++) SetPillOn(_subPills[i], i == _si);
            for (int i = 0; i < _waterPills.Count; i++) SetPillOn(_waterPills[i], i == _waterSrc);
            SetText(_bq, $"<b>আগে অনুমান করুন:</b> {s.name} কি মৌলিক পদার্থ, নাকি যৌগিক?");
            SetPillOn(_gEl, _bGuess == 0); SetPillOn(_gCmp, _bGuess == 1);
            // Guess pills lock once a guess or skip has been made.
            SetPillDisabled(_gEl, _bAsked); SetPillDisabled(_gCmp, _bAsked);
            if (_gSkip != null) _gSkip.button.gameObject.SetActive(!_bAsked);
            // Break is enabled only after asking and before breaking; rejoin is enabled only while
            // broken.
            SetPillDisabled(_bGo, !_bAsked || _broken); SetPillDisabled(_bBack, !_broken);
            SetPillOn(_bGo, true);
            // tone is 0 for neutral, 1 for a correct guess and 2 for a wrong one, and ToneNote
            // colours the message frame from it.
            string m; int tone = 0;
            if (!_bAsked) m = "আগে অনুমান করুন, তারপর \"ভেঙে দেখুন\" চাপুন।";
            else if (!_broken) m = "এবার ভেঙে দেখুন, ভেতরে কয়টা আলাদা রকম পরমাণু আছে।";
            else
            {
                // An element yields one distinct symbol, so only _matEls[0] is named; the extra
                // sentence is added when the substance's mol flag is set.
                if (s.type == "el") m = $"ভাঙার পরেও শুধু {ElementsContent.Eln[_matEls[0]]} ({_matEls[0]}) পরমাণু। অন্য কোনো পদার্থ পাওয়া গেল না, তাই {s.name} একটি <b>মৌলিক পদার্থ</b>।" + (s.mol ? " লক্ষ করুন, এর কণা দুটো O মিলে একটি অণু (O₂), তবু একই মৌল।" : "");
                else
                {
                    var las = new List<string>();
                    foreach (var e in _matEls) las.Add(ElementsContent.Eln[e]);
                    m = $"ভাঙার পর {ElementsContent.Bn(_matEls.Count)}টি আলাদা মৌল পাওয়া গেল: {string.Join(", ", las)}। তাই {s.name} একটি <b>যৌগিক পদার্থ</b>। অনুপাত {s.ratio}।";
                }
                // The verdict prefix is added only when a real guess exists, comparing 0/1 against
                // "el"/"cmp" as in AnimBreak.
                if (_bGuess >= 0) { bool ok = (_bGuess == 0 ? "el" : "cmp") == s.type; m = (ok ? "<b>উত্তরটি সঠিক হয়েছে!</b> " : "<b>উত্তরটি সঠিক হয়নি।</b> ") + m; tone = ok ? 1 : 2; }
            }
            SetText(_bmsg, m); ToneNote(_bmsg, tone);
            if (_broken) ShowResult(m, tone); else HideResult();
            if (_matTitle) _matTitle.gameObject.SetActive(!_broken);
            for (int i = 0; i < _countRows.Count; i++)
            {
                var row = _countRows[i]; bool on = i < _matEls.Count;
                row.go.SetActive(on);
                if (!on) continue;
                string e = _matEls[i]; int cnt = 0;
                // Counts come from the pool's live entries, not from _k, so the solid and
                // molecular layouts are both counted atom by atom.
                for (int j = 0; j < _matPool.count; j++) if (_matPool.sym[j] == e) cnt++;
                row.dot.color = BaseColor(e); SetText(row.label, $"{ElementsContent.Eln[e]} ({e})"); SetText(row.value, ElementsContent.Bn(cnt) + "টি");
            }
            // With a sample chosen, the text reports 2k hydrogen and k oxygen, so k = 4 shows 8 :
            // 4.
            SetText(_wres, _waterSrc >= 0 ? $"{ElementsContent.WaterSources[_waterSrc]}: গুনে পেলাম <b>H {ElementsContent.Bn(2 * _k)}টি, O {ElementsContent.Bn(_k)}টি</b> → {ElementsContent.Bn(2 * _k)} : {ElementsContent.Bn(_k)} = <b>২ : ১</b>। অন্য নমুনাতেও চেপে দেখুন, 3D-তেও দেখাবে।" : "একটি উৎসে চাপুন: 3D পাত্রে সেই পানির অণুগুলো আসবে, গুনে দেখুন।");
            // The badge updates only while the first tab is active.
            if (_tab == 0) UpdateBadge();
        }

        string MatterBadge() => $"{Sub.name}{(_broken ? " · ভাঙা অবস্থা" : " · " + ElementsContent.Bn(_k) + "টি কণা")}";

        /// <summary>
        /// Steps the particle pool, then sways the container. When dt is 0, auto zeroes the sway
        /// target, so the box eases back to rest using raw time.
        /// </summary>
        void UpdateMatter(float dt, float raw)
        {
            PoolStep(_matPool, raw, Time.time);
            if (_matGroup)
            {
                float t = Time.time, auto = dt > 0 ? 1 : 0;
                // The blend 1 − e^(−2·raw) is frame-rate independent: raw = 1/60 moves about 3.3%
                // of the way each frame.
                _matGroup.localRotation = Quaternion.Slerp(_matGroup.localRotation,
                    Quaternion.Euler(Mathf.Sin(t * 0.21f) * 6f * auto, Mathf.Sin(t * spinSpeed * 0.6f) * 22f * auto, 0), 1 - Mathf.Exp(-raw * 2f));
            }
        }

        /// <summary>
        /// Clears the sway rotation and returns to substance 3 with all guess state reset.
        /// </summary>
        void ResetMatter() { if (_matGroup) _matGroup.localRotation = Quaternion.identity; PickSubstance(3); }

        /// <summary>
        /// Colours the text's parent Image and its child named Stroke by tone, green for 1, red for
        /// 2 and the accent colours otherwise; missing parts are skipped.
        /// </summary>
        void ToneNote(TextMeshProUGUI t, int tone)
        {
            if (!t) return;
            var frame = t.transform.parent ? t.transform.parent.GetComponent<Image>() : null;
            if (frame) frame.color = tone == 1 ? Hex("17301f", 1f) : tone == 2 ? Hex("3a1c1c", 1f) : CAccentSoft;
            var stroke = t.transform.parent ? t.transform.parent.Find("Stroke") : null;
            if (stroke) stroke.GetComponent<Image>().color = tone == 1 ? Fade(CGood, .7f) : tone == 2 ? Fade(CBad, .7f) : CRim;
        }

        /// <summary>
        /// One legend row of dot, element name and count, used by MatterRender and hidden when it
        /// has no element.
        /// </summary>
        CountRow MakeCountRow(Transform parent)
        {
            var row = HBox(parent, 8f, TextAnchor.MiddleLeft, "Count Row");
            var dot = Plain(row, "Dot", Color.white, 14, 14, 7);
            var lab = Txt(row, "", 18f, CInk, FontStyles.Normal, TextAlignmentOptions.MidlineLeft, "Label"); if (_fresh) Flex(lab.gameObject, 1);
            var val = Txt(row, "", 18f, CAccent, FontStyles.Bold, TextAlignmentOptions.MidlineRight, "Value"); if (_fresh) val.textWrappingMode = TextWrappingModes.NoWrap;
            return new CountRow { go = row.gameObject, dot = dot, label = lab, value = val };
        }

        void BuildMatterControls(Transform content)
        {
            var panel = VBox(content, 10f, "Matter Panel");
            Section(panel, "পদার্থ বাছুন");
            _subPills.Clear();
            // PillFlow passes each pill's index to PickSubstance, so pill i selects Subs[i].
            var subs = PillFlow(panel, "Substances", ElementsContent.Subs.Length, 1, 17f, PickSubstance);
            for (int i = 0; i < subs.Count; i++) { SetPillText(subs[i], ElementsContent.Subs[i].name); _subPills.Add(subs[i]); }
            var g1 = Card(panel, "Guess Card", CPanelCard, 12f, new RectOffset(14, 14, 12, 14), 8f);
            _askCard = g1.gameObject;
            _bq = InfoText(g1, "", 18f, CInk, "Question");
            var gb = Flow(g1, 7, 7, "Guess Buttons");
            _gEl = MakePill(gb, "মৌলিক পদার্থ", 0, () => MatterGuess(0), 17f);
            _gCmp = MakePill(gb, "যৌগিক পদার্থ", 0, () => MatterGuess(1), 17f);
            _gSkip = MakePill(gb, "অনুমান ছাড়াই ভাঙুন", 1, () => MatterGuess(-1), 15f);
            var act = HBox(panel, 8f, TextAnchor.MiddleLeft, "Actions");
            _bGo = MakePill(act, "ভেঙে দেখুন", 0, () => AnimBreak(true), 19f);
            _bBack = MakePill(act, "আবার জোড়া দিন", 1, () => AnimBreak(false), 17f);
            Pause(panel);
            var stat = InfoCard(panel, "ভেতরে কী কী পরমাণু");
            _countRows.Clear();
            // Three rows, matching the three group labels; a fourth element would not be listed.
            for (int i = 0; i < 3; i++) _countRows.Add(MakeCountRow(stat));
            // Registers this panel as the control root for tab 0.
            _ctrlRoots[0] = panel.gameObject;
        }

        void BuildMatterInfo(Transform content)
        {
            var a = VBox(content, 12f, "Matter Info");
            InfoHeader(a, "মৌলিক ও যৌগিক পদার্থ", "মৌল ও যৌগ", "ভেঙে দেখুন: মৌল না যৌগ?");
            NoteCard(a, out _bmsg);
            var w = InfoBlock(a, "Water Card");
            SectionHeader(w, "পানির নমুনা যেখান থেকেই নিন", "3D-তে দেখুন");
            _waterPills.Clear();
            // Pill i calls Sample(i), and i is later used to index WaterSources for the result
            // text.
            var waters = PillFlow(w, "Sources", ElementsContent.WaterSources.Length, 1, 16f, Sample);
            for (int i = 0; i < waters.Count; i++) { SetPillText(waters[i], ElementsContent.WaterSources[i]); _waterPills.Add(waters[i]); }
            _wres = InfoText(w, "", 17f, CInk, "Result");
            InfoText(w, "যৌগে মৌলের পরমাণুর অনুপাত সবসময় একই থাকে। পানিতে H : O = 2 : 1।", 15f, CMuted, "Note");
            var c = InfoBlock(a, "Property Card");
            SectionHeader(c, "যৌগের ধর্ম মৌলের ধর্ম থেকে আলাদা", "");
            var facts = HBox(c, 8f, TextAnchor.UpperLeft, "Properties"); if (_fresh) facts.GetComponent<HorizontalLayoutGroup>().childForceExpandHeight = true;
            var gas = new[] { "H₂", "O₂", "H₂O" };
            var note = new[] { "গ্যাস\nনিজে জ্বলে", "গ্যাস\nজ্বলতে সাহায্য করে", "তরল\nআগুন নেভায়" };
            for (int i = 0; i < 3; i++) SetText(MakeFact(facts, note[i], i == 2 ? CAccent : Color.white, 24f).value, gas[i]);
            InfoText(c, "দুটো গ্যাস মিলে তৈরি পানি তরল, আর দুটো মৌলের কোনোটার মতোই আচরণ করে না।", 15f, CMuted, "Note");
            var n = HBox(a, 8f, TextAnchor.UpperLeft, "Numbers"); if (_fresh) n.GetComponent<HorizontalLayoutGroup>().childForceExpandHeight = true;
            var nv = new[] { "১১৮", "৯৮", "২৬" };
            var nn = new[] { "মৌল আবিষ্কৃত", "প্রকৃতিতে পাওয়া যায়, বাকিগুলো কৃত্রিম", "রকম মৌল মানবদেহে" };
            for (int i = 0; i < 3; i++) SetText(MakeFact(n, nn[i], CAccent, 26f).value, nv[i]);
            PointCards(a, ElementsContent.MatterPoints);
            ExampleCards(a, ElementsContent.MatterExamples);
            // Registers this column as the info pane for tab 0.
            _panes[0] = a.gameObject;
        }

        /// <summary>
        /// Empties every particle-stage list so the stage can be rebuilt without stale references.
        /// </summary>
        void ClearParticleRefs() { _protons.Clear(); _neutrons.Clear(); _elec.Clear(); _pModes.Clear(); _t305.Clear(); _task.Clear(); }

        // Every proton and neutron is made once, hidden, and switched on as the count grows.
        void BuildParticleStage()
        {
            _pRoot = Node("Particle Model", _view, true).transform;
            _atomG = Node("Atom", _pRoot, true).transform;
            _pMat = Lit("proton", CProton, 0.6f, 0.02f, Hex("3a0010", 1f) * glowStrength);
            _nMat = Lit("neutron", CNeutron, 0.55f, 0.05f, Color.black);
            _nucG = Node("Nucleus", _atomG, true).transform;
            // Eleven protons and eleven electrons are prebuilt, and neutrons up to MaxN; Adjust
            // later turns them on by count.
            for (int i = 0; i < 11; i++)
            {
                var ball = Ball(_nucG, $"Proton {i + 1:00}", NR, () => _pMat);
                ball.gameObject.SetActive(false);
                _protons.Add(new Nucleon { r = ball });
            }
            for (int i = 0; i < MaxN; i++)
            {
                var ball = Ball(_nucG, $"Neutron {i + 1:00}", NR, () => _nMat);
                ball.gameObject.SetActive(false);
                _neutrons.Add(new Nucleon { r = ball });
            }
            Glow(_nucG, Hex("ff7a8a", .3f), 3.2f, "Nucleus Glow");
            // Shell rings are stored at indices 1 to 3, matching ShellR.
            for (int i = 1; i <= 3; i++) _rings[i] = Ring(_atomG, "Shell " + i, ShellR[i], .025f, Hex("9fb3ff", .6f));
            var eg = Node("Electrons", _atomG, true).transform;
            for (int i = 0; i < 11; i++)
            {
                var e = Electron(eg, $"Electron {i + 1:00}", 0.17f, CElectron);
                Trail(e.root.gameObject, Hex("74c0fc", 1f), 0.18f);
                e.root.gameObject.SetActive(false);
                _elec.Add(e);
            }
            _atomSym = Label(_atomG, "H", Hex("ffd6e2", 1f), 7f, "Symbol", true);
            _massG = Node("Mass Compare", _pRoot, true).transform;
            _bigP = Ball(_massG, "Proton", 1.35f, () => _pMat).transform;
            if (_fresh) _bigP.localPosition = new Vector3(-3.8f, 0, 0);
            Glow(_bigP, Hex("ff7a8a", .35f), 2.2f, "Glow", true);
            var lp = Label(_massG, "১টি প্রোটন", Hex("ffd6e2", 1f), 4.6f, "Proton Label", true);
            if (_fresh) lp.transform.localPosition = new Vector3(-3.8f, -2.3f, 0);
            var eq = Label(_massG, "≈", Color.white, 9f, "Equals", true);
            if (_fresh) eq.transform.localPosition = new Vector3(-1.2f, 0, 0);
            _eBlock = Node("Electron Block", _massG, true).transform;
            if (_fresh) _eBlock.localPosition = new Vector3(2.6f, 0, 0);
            var mf = Get<MeshFilter>(_eBlock.gameObject); var mr = Get<MeshRenderer>(_eBlock.gameObject);
            // A material is created only when the renderer has none yet.
            if (!mr.sharedMaterial) mr.sharedMaterial = Lit("electron", Hex("4dabf7", 1f), 0.7f, 0.02f, Hex("1c7ed6", 1f) * 0.9f);
            mr.shadowCastingMode = ShadowCastingMode.Off;
            _blockMesh = Own(ElectronBlock()); mf.sharedMesh = _blockMesh;
            var le = Label(_massG, "১৮৪০টি ইলেকট্রন", Hex("8cc8ff", 1f), 4.6f, "Electron Label", true);
            if (_fresh) le.transform.localPosition = new Vector3(2.6f, -2.3f, 0);
        }

        // 1840 small beads stacked into a block, built as one mesh.
        static Mesh ElectronBlock()
        {
            // Each bead is an octahedron: six vertices on the axes and eight triangles, hence the
            // 6 and 24 capacities per bead.
            var v = new List<Vector3>(1840 * 6); var nr = new List<Vector3>(1840 * 6); var t = new List<int>(1840 * 24);
            var dir = new[] { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
            int[] tri = { 0, 2, 4, 0, 4, 3, 0, 3, 5, 0, 5, 2, 1, 4, 2, 1, 3, 4, 1, 5, 3, 1, 2, 5 };
            for (int n = 0; n < 1840; n++)
            {
                // Each layer is 13 × 12 = 156 beads, so 1840 beads fill z = 0 to 10 and a partial
                // twelfth layer of 124.
                int x = n % 13, y = (n / 13) % 12, z = n / 156;
                // Beads sit 0.27 apart and are centred on the origin, with tips 0.085 from each
                // bead centre.
                var c = new Vector3((x - 6f) * .27f, (y - 5.5f) * .27f, (z - 5.5f) * .27f);
                int b = v.Count;
                foreach (var d in dir) { v.Add(c + d * .085f); nr.Add(d); }
                // The table lists three indices per face, all offset by b so every bead uses only
                // its own six vertices.
                for (int k = 0; k < tri.Length; k += 3) { t.Add(b + tri[k]); t.Add(b + tri[k + 1]); t.Add(b + tri[k + 2]); }
            }
            var mh = new Mesh { name = "ElectronBlock", indexFormat = IndexFormat.UInt32 };
            // Normals are recomputed from the triangles, and bounds are refreshed for culling.
            mh.SetVertices(v); mh.SetTriangles(t, 0); mh.RecalculateNormals(); mh.RecalculateBounds();
            return mh;
        }

        // Points packed evenly into a ball whose radius grows with the count.
        static List<Vector3> Slots(int a)
        {
            var r = new List<Vector3>();
            // Same golden-ratio packing as Pack, with radius 0.425 · cbrt(a): a = 8 gives 0.85.
            // Max guards the cube root, and a = 0 returns an empty list.
            float R = 0.425f * Mathf.Pow(Mathf.Max(a, 1), 1f / 3f);
            for (int i = 0; i < a; i++)
            {
                float th = Mathf.Acos(1 - 2f * (i + .5f) / a), ph = Mathf.PI * (1 + Mathf.Sqrt(5)) * i;
                float rr = a == 1 ? 0 : R * Mathf.Pow(Mathf.Repeat((i + .5f) * (Mathf.Sqrt(5f) - 1f) * 0.5f, 1f), 1f / 3f);
                r.Add(rr * new Vector3(Mathf.Sin(th) * Mathf.Cos(ph), Mathf.Cos(th), Mathf.Sin(th) * Mathf.Sin(ph)));
            }
            return r;
        }

        // Nucleons below the count are switched on; those above it are switched off, or marked as dying
        // when animated so they can leave gradually instead of vanishing at once.
        void Adjust(List<Nucleon> pool, int count, bool animate)
        {
            // Walks the whole prebuilt pool, so a count above the pool size simply turns every
            // nucleon on.
            for (int i = 0; i < pool.Count; i++)
            {
                var n = pool[i];
                if (i < count && !n.on)
                {
                    // A newly enabled nucleon starts at scale 0.68.
                    n.on = true; n.dying = false; n.r.gameObject.SetActive(true);
                    n.r.transform.localScale = Vector3.one * 0.68f;
                    // When animated, it starts at a random point 9 units out with flash = 1, so it
                    // can fly in; otherwise it appears at the centre with no flash.
                    n.r.transform.localPosition = animate ? UnityEngine.Random.onUnitSphere * 9f : Vector3.zero;
                    n.flash = animate ? 1f : 0f;
                }
                else if (i >= count && n.on)
                {
                    // Turning off clears on at once; when animated, the object stays active and
                    // dying is set instead.
                    n.on = false; n.dying = animate;
                    if (!animate) n.r.gameObject.SetActive(false);
                }
            }
        }
    }
}
