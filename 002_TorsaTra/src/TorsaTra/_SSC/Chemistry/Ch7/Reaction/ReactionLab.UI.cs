/*
 * Drives the reaction-types section across three modes chosen by _tyMode: 0 runs a
 * predict-run-classify quiz through a reactor, 1 runs a drop-by-drop neutralisation, and 2 runs a
 * precipitation with falling flakes. TypesUI picks the action buttons and the guide step from the
 * quiz and drop state, and UpdateTypes animates per frame only the objects of the current mode.
 * BuildTypesControls and BuildTypesInfo create the left controls and the right info pane once, and
 * register them in slot 3 of _ctrlRoots and _panes.
 */
using Newtonsoft.Json;
using TorsaTra._SSC.Chemistry.Ch3;
using TorsaTra._SSC.Chemistry.Ch3.Radioactive;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch7.Reaction
{
    // UI layer.
    public partial class ReactionLab
    {
        // ---- types of reaction ----

        void TypesUI() {
            string[] steps = {
                "অনুমান করুন কী উৎপন্ন হবে", "\"বিক্রিয়া চালান\" চাপুন",
                "বিক্রিয়ার ধরন বলুন", "\"পরের বিক্রিয়া\" চাপুন" };
            // Guide steps follow the quiz progress for the current reaction. With no prediction,
            // step 0 points at the answer options. Once a prediction exists but the reactor has
            // not finished and no answer exists, step 1 points at Play, or at nothing while the
            // reactor runs. When it has finished but is unanswered, step 2 points at the options,
            // and after an answer step 3 points at Next.
            if (_tyMode == 0) {
                ShowActions(_tyPlay, _tyNext);
                SetPillText(_tyPlay, _tyR != null && _tyR.done ? "আবার চালান" : "বিক্রিয়া চালান");
                if (!_tyPred.ContainsKey(_tyRi)) { Guide(steps, 0); PointPanel(AskTargets(_tyAsk, 3)); }
                else if (!_tyR.done && !_tyAns.ContainsKey(_tyRi)) { Guide(steps, 1);
                    if (_tyR.Running) PointAll(null, null);
                    else Point(_tyPlay); }
                else if (!_tyAns.ContainsKey(_tyRi)) { Guide(steps, 2); PointPanel(AskTargets(_tyAsk, 4)); }
                else { Guide(steps, 3); Point(_tyNext); }
            } else if (_tyMode == 1) {
                ShowActions(_tyDrop1, _tyDrop5, _tyTReset);
                string[] s2 = {
                    "ওপরের প্রশ্নের উত্তর দিন", "ফোঁটা দিয়ে রং বদল দেখুন",
                    "\"অধঃক্ষেপণ\" কার্ডে যান" };
                if (!_tyPickQ.ContainsKey(1)) { Guide(s2, 0); PointPanel(AskTargets(_tyAsk, 3)); }
                else if (_tyNd < 20) { Guide(s2, 1);
                    // Bulk drops are suggested until 15 drops, then single drops. At 14 the
                    // pointer is on the ×5 button and at 15 on the ×1 button, so the last few
                    // drops before the colour change can be counted one at a time.
                    Point(_tyNd < 15 ? _tyDrop5 : _tyDrop1); }
                else { Guide(s2, 2); PointPanel(_tyModes != null && _tyModes.Count > 2 ? _tyModes[2].button.transform as RectTransform : null); }
            } else {
                ShowActions(_tyPDrop1, _tyPReset);
                string[] s3 = {
                    "ওপরের প্রশ্নের উত্তর দিন", "\"এক ফোঁটা\" কয়েকবার চাপুন", "অন্য জোড়া বাছুন" };
                if (!_tyPickQ.ContainsKey(2)) { Guide(s3, 0); PointPanel(AskTargets(_tyAsk, 3)); }
                else if (_tyPd < 3) { Guide(s3, 1); Point(_tyPDrop1); }
                else { Guide(s3, 2); PointPanel(ChoiceAt(_tyPptPills, (_tyPk + 1) % PP.Length)); }
            }
            UpdateBadge();
        }

        void UpdateTypes(float dt) {
            float t = _clock;
            if (_tyMode == 0) {
                ReactorUpdate(_tyR, dt);
                StepFlame(_tyFlame, dt, t);
                return;
            }
            if (_tyMode == 1) {
                // HCl falls
                for (int i = _tyFallD.Count - 1; i >= 0; i--) {
                    Transform d = _tyFallD[i];
                    if (!d) { _tyFallD.RemoveAt(i); continue; }
                    d.localPosition += Vector3.down * (dt * 3f);
                    // A drop falls 3 units a second, and once it passes y −0.38 it is destroyed
                    // and counted through TLanded.
                    if (d.localPosition.y < -0.38f) {
                        Zap(d.gameObject);
                        _tyFallD.RemoveAt(i);
                        TLanded();
                    }
                }
                // NaOH ions drift about, stand bounds
                foreach (FloatIon f in _tyIons) {
                    // The random jitter is added each frame and the speed capped at 0.5, so ions
                    // wander without accelerating.
                    f.v += RndV(-1f, 1f) * (dt * 2f);
                    f.v = Vector3.ClampMagnitude(f.v, 0.5f);
                    Vector3 p = f.m.transform.localPosition + f.v * dt;
                    float hh = Mathf.Sqrt(p.x * p.x + p.z * p.z);
                    // The horizontal position is scaled back onto the radius-1 circle and the
                    // horizontal velocity reversed. For example, (1.2, 0.9) has radius 1.5 and
                    // becomes (0.8, 0.6).
                    if (hh > 1.0f) {
                        p.x *= 1f / hh;
                        p.z *= 1f / hh;
                        f.v.x *= -1f;
                        f.v.z *= -1f;
                    }
                    // Vertical bounces keep ions between y −1.62 and −0.5.
                    if (p.y < -1.62f) {
                        p.y = -1.62f;
                        f.v.y *= -1f;
                    }
                    if (p.y > -0.5f) {
                        p.y = -0.5f;
                        f.v.y *= -1f;
                    }
                    f.m.transform.localPosition = p;
                }
                return;
            }
            // precipitation
            for (int i = _tyFallP.Count - 1; i >= 0; i--) {
                Transform d = _tyFallP[i];
                if (!d) { _tyFallP.RemoveAt(i); continue; }
                d.localPosition += Vector3.down * (dt * 3f);
                // Precipitation drops stop higher, at y 0.20, and are counted through PLand.
                if (d.localPosition.y < 0.20f) {
                    Zap(d.gameObject);
                    _tyFallP.RemoveAt(i);
                    PLand();
                }
            }
            int settled = 0;
            foreach (Flake f in _tyFlakes) {
                if (!f.t) continue;
                // A flake sinks at its own speed f.v and sways sideways, with the sway phase
                // offset by f.v so flakes move out of step. Below y −1.9 it counts as settled and
                // is hidden.
                if (f.t.localPosition.y > -1.9f) {
                    f.t.localPosition +=
                        new Vector3(Mathf.Sin(t * 2f + f.v * 30f) * dt * 0.05f, -f.v * dt, 0f);
                    f.t.Rotate(0f, dt * 57f, 0f, Space.Self);
                } else {
                    settled++;
                    if (f.t.gameObject.activeSelf) f.t.gameObject.SetActive(false);
                }
            }
            // Each settled flake adds 0.0045 to the bed height, capped at 0.9 (reached at 200
            // flakes). With 100 flakes the height is 0.45 and the centre sits at −1.725, so the
            // base stays at −1.95. The 0.001 minimum scale avoids a zero-height scale.
            float height = Mathf.Min(0.9f, settled * 0.0045f);
            _tyBed.transform.localScale = new Vector3(0.7f, Mathf.Max(0.001f, height), 0.7f);
            _tyBed.transform.localPosition = new Vector3(0f, -1.95f + height * 0.5f, 0f);
        }

        string TypesBadge() {
            // Shows the one-based position in TyList, so index 0 of N reads as 1/N.
            if (_tyMode == 0) return "বিক্রিয়া চিনে নিন · " + ReactionContent.Bn(_tyRi + 1)
                + "/" + ReactionContent.Bn(TyList.Length);
            if (_tyMode == 1) return "পরীক্ষণ: প্রশমন";
            return "পরীক্ষণ: অধঃক্ষেপণ";
        }

        void BuildTypesControls(Transform content) {
            RectTransform box = VBox(content, 10f, "Types Panel");
            // The three mode labels line up with _tyMode values 0, 1 and 2, and TypesUI reaches
            // the third card through _tyModes[2].
            _tyModes = Modes(box, new[] { "বিক্রিয়া চিনে নিন", "পরীক্ষণ: প্রশমন",
                "পরীক্ষণ: অধঃক্ষেপণ" }, SetTyMode);
            string[] salts = new string[PP.Length];
            for (int i = 0; i < PP.Length; i++) salts[i] = PP[i].n;
            _tyPptPills = Choices(box, "জোড়া বাছুন", salts, 17f, PLoad, out _tyPptBox);
            _tyAsk = MakeAsk(box, "Ask Card", 4, TyPick);
            NoteCard(box, out _tyMsg);
            Pause(box);
            // All action buttons are created here, and TypesUI shows only the ones belonging to
            // the current mode through ShowActions.
            _tyPlay = ActionButton("বিক্রিয়া চালান", TyPlay);
            _tyNext = ActionButton("পরের বিক্রিয়া", () => TyLoad(_tyRi + 1));
            _tyDrop1 = ActionButton("এক ফোঁটা HCl", () => TDrop(1));
            _tyDrop5 = ActionButton("৫ ফোঁটা", () => TDrop(5));
            // Both reset buttons rerun TypesUI after resetting, so the guide step and pointer go
            // back to the start of their mode.
            _tyTReset = ActionButton("আবার শুরু", () => { TReset();
                Note(_tyMsg, "আবার শুরু। ফোঁটা গুনে দেখুন কখন রং বদলায়।", 0);
                TypesUI(); });
            _tyPDrop1 = ActionButton("এক ফোঁটা", PDrop);
            _tyPReset = ActionButton("আবার শুরু", () => { PReset(); TypesUI(); });
            _ctrlRoots[3] = box.gameObject;
        }

        void BuildTypesInfo(Transform content) {
            RectTransform box = VBox(content, 12f, "Types Info");
            InfoHeader(box, "৭.২.৩ – ৭.৩ · বিক্রিয়ার প্রকারভেদ", ReactionContent.PartTags[3],
                "পরমাণুরা কীভাবে নতুন করে জোড়া বাঁধে");
            RectTransform intro = InfoBlock(box, "Intro");
            _tyBody = InfoText(intro,
                "প্রতিটি বিক্রিয়ায় আগে অনুমান করুন কী উৎপন্ন হবে। তারপর বিক্রিয়া চালিয়ে দেখুন"
                + " পরমাণুগুলো কীভাবে নতুন অণু বানায়, শেষে ধরন বলুন।", 18f, CInk, "Body");
            _tyEqBox = Block(box, "Equation", "বিক্রিয়া");
            _tyEq = Big(_tyEqBox, "", 22f, Color.white, "Equation");
            _tyScoreBox = Block(box, "Score", "স্কোর · কোন ধরনে কয়টা চিনলেন");
            RectTransform chips = Flow(_tyScoreBox, 6f, 6f, "Chips");
            // The lists are cleared before refilling so a rebuild does not append stale entries.
            // Index i of each list matches TyNames[i].
            _tyChipBg.Clear();
            _tyChipText.Clear();
            for (int i = 0; i < TyNames.Length; i++) {
                RectTransform tag = SmallTag(chips, TyNames[i], CMuted, new Color(1f, 1f, 1f, 0.06f));
                _tyChipBg.Add(tag.GetComponent<Image>());
                _tyChipText.Add(tag.GetComponentInChildren<TextMeshProUGUI>());
            }
            _tyTotal = InfoText(_tyScoreBox, "", 16f, CMuted, "Total");
            RectTransform q = Block(box, "Next Question", "পরের প্রশ্ন");
            InfoText(q, "এই বিক্রিয়াগুলোর কোনটা আমাদের চারপাশে প্রতিদিন ঘটছে?"
                + " \"বাস্তব জীবন\" অংশে দেখুন।", 17f, CMuted, "Body");
            _panes[3] = box.gameObject;
        }
    }
}
