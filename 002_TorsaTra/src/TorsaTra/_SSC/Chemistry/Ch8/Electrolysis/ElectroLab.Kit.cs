/*
 * Holds the shared state and the helper toolkit for the four-part ElectroLab. Fields are grouped
 * by build, run, guide card and each lab part. A guess-then-check question flow runs through
 * NewFlow, QPick, QTick, QShow and QGuide, which all change one QFlow object. Its verdict goes
 * through Note, which tints the card with ToneNote, sends the first sentence to ResultTo3D and
 * pops ShowResult. MakeCell assembles an electrolytic cell from Solid, Cyl, Box, Cable, Along and
 * Glowing pieces and registers it in _cells. A pool of puffs is filled by BuildPuffs, started by
 * PuffAt and moved each step by StepPuffs.
 */
using System;
using System.Text.RegularExpressions;
using DG.Tweening;
using System.Collections.Generic;
using TMPro;
using Script.NewInputSystem;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace TorsaTra._SSC.Chemistry.Ch8.Electrolysis
{
    // The fields and helpers that the lab's pieces use.
    public partial class ElectroLab
    {
        // Which of the four parts this lab shows (the Electrolysis menu sets it on the component).
        public int part;
        [SerializeField] int buildVersion;
        [SerializeField] TMP_FontAsset banglaFont;

        const string StageName = "Electrolysis Stage", UiName = "Electrolysis UI", SkyName = "Electrolysis Sky";
        const float CaptionY = 124f;
        const int SparkCount = 220;

        // Build state.
        bool _fresh, _upgrade, _sceneChanged, _built;
        int _layer, _fitFrames;
        Vector2 _lastScreen;
        Transform _stage, _view, _sky, _sparkRoot, _confettiRoot;
        RectTransform _uiRoot, _mid, _resultBox, _actionBar, _titleBlock, _gTag;
        ScrollRect _sideScroll, _inputScroll;
        TextMeshProUGUI _badge, _flash, _tip, _hint, _gTagText, _gTitle, _result, _titleLine, _resultLine;
        TextMeshPro _title3D, _result3D;
        Image _resultBg, _resultStroke;
        CanvasGroup _resultGroup;
        MaterialPropertyBlock _mpb;
        Mesh _starMesh;
        Color32[] _starCols;
        float[] _starPhase, _starSpeed, _starBase;
        Material _pMat, _nMat;
        Light _keySpot;
        CameraPanner _pan;
        CinemachinePositionComposer _composer;
        Camera _cam;
        /// <summary>
        /// Static, so one table is shared by every ElectroLab instance.
        /// </summary>
        static Dictionary<string, Sp> _spec;

        // Run state.
        int _tab, _sparkNext;
        bool _paused, _down;
        float _clock, _flashT, _resultT;
        Vector2 _downPos;

        // The guide card.
        GameObject _gCard;
        int _gCur, _gScrollFrames;
        bool _gMute, _gClosed, _gPending;
        Pill[] _gPendDock;
        RectTransform[] _gPendPanel;

        // Conductivity (part 0).
        Transform _cdRoot, _cdSample, _cdGlow;
        MeshRenderer _cdBulb, _cdFil;
        Flame _cdFlame;
        int _cdCur, _cdRowN;
        bool _cdOn, _cdZoom;
        float _cdLc, _cdTOn, _cdAcc;
        Ask _cdAsk, _cdGvAsk;
        Pill _cdTest, _cdZoomBtn;
        List<Pill> _cdSubPills, _cdGvModes;
        RectTransform _cdSubBox;
        TextMeshProUGUI _cdMsg, _cdGvMsg, _cdLeft, _cdGvText;

        // Sodium chloride, molten and in solution (part 1).
        int _saMode;
        float _saAcc;
        Ask _saAsk;
        TextMeshProUGUI _saMsg;
        List<Pill> _saModes, _saSpeed;
        ECell _moC, _brC;
        Transform _moRoot, _brRoot, _brPink, _brPink2;
        MeshRenderer _moLit;
        TextMeshPro _moLitLab;
        Flame _moFlame;
        QFlow _moQ, _brQ;
        Pill _moSw, _moRev, _moLitBtn, _brSw, _brPhBtn, _brHgBtn;
        RectTransform _moInfo, _brInfo, _brInBox;
        TextMeshProUGUI _moRatio, _brAn, _brAnX, _brCa, _brCaX, _brLeftT, _brCvText;
        Slider _brSlider;
        bool _moLitOn, _brHg, _brPh;
        int _moCl2, _moNa, _moNe, _moClP, _moBal, _moNaR, _moClR, _moClAtLit, _moDropNext;
        int _brH2, _brCl2, _brO2, _brNaAm, _brNaoh, _brHP, _brClP, _brOhP, _brBal, _brO2At;
        float _moLitT, _moTOn, _brTOn;

        // Water and the discharge series (part 2).
        ECell _waC;
        Transform _waRoot, _seRoot, _seRaceRoot, _waSpl, _waSplGlow;
        QFlow _waQ;
        Ask _waAsk;
        TextMeshProUGUI _waMsg, _waDropText, _seList;
        TextMeshPro _sePlateLab;
        Slider _waSlider;
        List<Pill> _waModes, _waSpeed, _seChips;
        Pill _waSw, _waTh, _waTo, _waRefill, _seConcBtn, _seClearBtn;
        RectTransform _waInBox, _waInfo, _seInBox, _seInfo;
        SeRace _seRace;
        int _waMode, _waDrops;
        char _waSplK;
        bool _waHTested, _seConc;
        float _waHv, _waOv, _waSplT, _waTOn, _waEAcc, _waAcc;

        // Uses: plating and refining (part 3).
        ECell _usC;
        Transform _usRoot, _usSpoon;
        MeshRenderer _usHandle, _usBowl;
        TextMeshPro _usSpoonLab, _usPlateLab, _usImpLab, _usPureLab;
        QFlow _plQ, _rfQ;
        Ask _usAsk;
        TextMeshProUGUI _usMsg;
        List<Pill> _usModes, _usSpoonPills, _usSpeed;
        Pill _usSw, _usFastBtn;
        RectTransform _usSpoonBox, _plInfo, _plMeterBox, _rfInfo, _rfMeterBox;
        int _usMode, _usMud;
        bool _usFast;
        float _usCoat, _usFe, _usTRev, _usAcc;


        int _puffNext;

        // The note card and its rim take the tone's colour.
        void ToneNote(TextMeshProUGUI t, int tone)
        {
            // The card is the Image on the text's parent, and the rim is that parent's child named
            // "Stroke". A missing parent or rim is skipped. Tone 1 and tone 2 each get their own
            // pair of colours, and every other tone falls back to CAccentSoft and CRim.
            if (!t) return;
            var card = t.transform.parent ? t.transform.parent.GetComponent<Image>() : null;
            if (card) card.color = tone == 1 ? Hex("17301f", 1.00f) : tone == 2 ? Hex("3a1c1c", 1.00f) : CAccentSoft;
            var stroke = t.transform.parent ? t.transform.parent.Find("Stroke") : null;
            if (stroke) stroke.GetComponent<Image>().color = tone == 1 ? Fade(CGood, 0.7f) : tone == 2 ? Fade(CBad, 0.7f) : CRim;
        }

        Material ElMat(string s)
        {
            Color c = ElColor(s);
            // Only Ag, Al, Fe, Cu, Zn and Pb count as metals. They get smoothness 0.84 and
            // metallic 0.85. Every other symbol gets 0.80 and 0.04.
            bool met = s == "Ag" || s == "Al" || s == "Fe" || s == "Cu" || s == "Zn" || s == "Pb";
            // The key includes the symbol, so each element asks Lit for its own material. The
            // extra colour is the base colour scaled by 0.04.
            return Lit("atom_" + s, c, met ? 0.84f : 0.80f, met ? 0.85f : 0.04f, c * 0.04f);
        }

        // The calls that leave out trailing values get the plain defaults.
        void Note(TextMeshProUGUI t, string s) => Note(t, s, 0);
        Material Lit(string key, Color c, float smooth, float metal = 0f) => Lit(key, c, smooth, metal, Color.black);
        Material Glass(string key, Color c, float smooth) => Glass(key, c, smooth, Color.black);
        MeshRenderer MeshObj(Transform parent, string objName, Mesh mesh, Material mat) => MeshObj(parent, objName, mesh, mat, Vector3.one);
        void Guide(string[] steps) => Guide(steps, 0);
        /// <summary>
        /// The cast gives the second null the type RectTransform[], which selects the array
        /// overload.
        /// </summary>
        void PointAll() => PointAll(null, (RectTransform[])null);
        void ShowAsk(Ask a, string eyebrow, string q) => ShowAsk(a, eyebrow, q, null, -1, -1);
        TextMeshProUGUI InfoText(Transform parent, string text) => InfoText(parent, text, 16f, CInk);
        void PuffAt(Vector3 p, Vector3 v, Color c) => PuffAt(p, v, c, 0.3f, 1.2f);
        void ShowAsk(Ask a, string eyebrow, string q, string[] opts) => ShowAsk(a, eyebrow, q, opts, -1, -1);
        /// <summary>
        /// The short Solid forwards with keep at its default of true. Cyl and Box below pass false
        /// instead.
        /// </summary>
        MeshRenderer Solid(Transform parent, string objName, Mesh mesh, Material mat, Vector3 pos, Vector3 scale)
            => Solid(parent, objName, mesh, mat, pos, scale, Quaternion.identity);
        MeshRenderer Cyl(Transform parent, string objName, Material mat, Vector3 pos, Vector3 scale)
            => Cyl(parent, objName, mat, pos, scale, Quaternion.identity);

        // The height of a test tube (the tube mesh, its rim and the vessel record).
        const float WaTT = 3.4f;

        // Keeps the key spotlight's reach and strength in step with the world scale, as the
        // fx lights beside it are.
        void StepKeySpot(float world)
        {
            if (!_keySpot) return;
            _keySpot.range = KeySpotPos.magnitude * 1.6f * world;
            _keySpot.intensity = Application.isPlaying ? 2f * lightIntensity : 0f;
        }

        // Stops the result box's running tweens (its pop-in and fade).
        void KillTextAnim()
        {
            // DOKill(false) stops the tweens without jumping them to their end values, so the box
            // stays wherever the tween left it.
            if (_resultBox) _resultBox.DOKill(false);
            if (_resultGroup) _resultGroup.DOKill(false);
        }

        /// <summary>ছোট UI নোট দেখায় ও একই ফল 3D মঞ্চের ফলাফল লাইনে পাঠায়।</summary>
        void Note(TMPro.TextMeshProUGUI t, string s, int tone)
        {
            if (!t) return;
            // A null or empty string hides the note's whole card (its parent object).
            bool on = !string.IsNullOrEmpty(s);
            t.transform.parent.gameObject.SetActive(on);
            SetText(t, s);
            ToneNote(t, tone);
            // Tone 0 sends "" to ResultTo3D, which hides the stage result line. Only a real
            // verdict (tone 1 or 2) is echoed there.
            ResultTo3D(on && tone != 0 ? s : "", tone);

            // Only a non-empty tone-1 or tone-2 note also pops the result box.
            if (on && tone != 0) ShowResult(s, tone);
        }
        TMPro.TextMeshPro Tag3D(UnityEngine.Transform parent, string text, UnityEngine.Color c, float size,
            UnityEngine.Vector3 pos)
        {
            var l = Label(parent, text, c, size, "Tag", false);
            l.transform.localPosition = pos;
            return l;
        }
        UnityEngine.MeshRenderer Solid(UnityEngine.Transform parent, string objName, UnityEngine.Mesh mesh, UnityEngine.Material mat, UnityEngine.Vector3 pos, UnityEngine.Vector3 scale, UnityEngine.Quaternion rot, bool keep = true, bool shadow = false)
        {
            // The shadow is optional and off by default.
            var r = MeshObj(parent, objName, mesh, mat, scale, keep);
            if (shadow) CastShadow(r);
            // A kept object on a non-fresh build keeps the position, rotation and scale it already
            // has. An object built with keep false is placed every time.
            if (_fresh || !keep)
            {
                r.transform.localPosition = pos; r.transform.localRotation = rot; r.transform.localScale = scale;
            }

            return r;
        }
        UnityEngine.MeshRenderer Cyl(UnityEngine.Transform parent, string objName, UnityEngine.Material mat, UnityEngine.Vector3 pos, UnityEngine.Vector3 scale, UnityEngine.Quaternion rot)
            => Solid(parent, objName, CylMesh, mat, pos, scale, rot, false);
        UnityEngine.MeshRenderer Box(UnityEngine.Transform parent, string objName, UnityEngine.Material mat, UnityEngine.Vector3 pos, UnityEngine.Vector3 scale)
            => Solid(parent, objName, BoxMesh, mat, pos, scale, UnityEngine.Quaternion.identity, false);
        static void SetMeter(Meter m, float f, string text)
        {
            if (m == null || !m.fill) return;
            // The fraction is clamped to 0..1. The fill's anchorMax.x becomes that fraction, and
            // MakeMeter set its anchorMin and offsets to zero. So 0.37 fills 37% of the track's
            // width.
            f = UnityEngine.Mathf.Clamp01(f);
            m.fill.anchorMax = new UnityEngine.Vector2(f, 1f);
            // A fraction of 0.005 or less hides the fill completely instead of drawing a sliver.
            m.fill.gameObject.SetActive(f > 0.005f);
            if (m.value) m.value.text = P(text);
        }
        /// <summary>বামে লেবেল, মাঝে বার, ডানে মান।</summary>
        Meter MakeMeter(UnityEngine.Transform parent, string label, UnityEngine.Color fill)
        {
            // One row holds a label of fixed width 122, a bar that takes the leftover width, and a
            // value of width 54.
            var head = HBox(parent, 10f, UnityEngine.TextAnchor.MiddleLeft, "Meter");
            var l = Txt(head, label, 15f, CMuted, TMPro.FontStyles.Normal, TMPro.TextAlignmentOptions.Left, "Label");
            if (_fresh) { var le = Get<UnityEngine.UI.LayoutElement>(l.gameObject); le.minWidth = le.preferredWidth = 122; l.textWrappingMode = TMPro.TextWrappingModes.Normal; }
            var track = Plain(head, "Bar", new UnityEngine.Color(1, 1, 1, 0.12f), 0f, 14, 7);
            if (_fresh) Flex(track.gameObject, 1);
            var fillRt = UiRect("Fill", track.transform, true);
            // The layout and image settings below are applied only on a fresh build. Otherwise the
            // existing objects keep theirs.
            bool nf = _fresh; var fi = Get<UnityEngine.UI.Image>(fillRt.gameObject);
            if (nf)
            {
                // The fill starts stretched over the whole track until SetMeter narrows it.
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
        /// <summary>ডানের তথ্য প্যানেলের একটি খণ্ড।</summary>
        UnityEngine.RectTransform Block(UnityEngine.Transform parent, string objName, string title)
        {
            var box = InfoBlock(parent, objName);
            // An empty or null title leaves the block without a header.
            if (!string.IsNullOrEmpty(title)) SectionHeader(box, title, "");
            return box;
        }
        /// <summary>প্রতি ফ্রেমে যাচাইয়ের শর্ত দেখে ফল জানায় ও অপেক্ষার পর পরের প্রশ্নে যায়।</summary>
        void QTick(QFlow f, float dt)
        {
            // QTick runs the flow in three phases. While tWait is running it counts down and then
            // moves on. While there is no pick, or the answer is already revealed, it does
            // nothing. After a pick it waits for the question's check and then reveals.
            if (f == null || f.Over) return;
            if (f.tWait > 0f)
            {
                f.tWait -= dt;
                // When the wait runs out, i moves to the next question and the pick and reveal
                // state reset. QShow then shows either that question or the end, whichever f.Over
                // reports.
                if (f.tWait > 0f) return;
                f.i++; f.pick = -1; f.rev = false;
                QShow(f);
                f.changed?.Invoke();
                return;
            }

            // With no guess yet (pick -1) or an answer already shown, there is nothing to check.
            if (f.pick < 0 || f.rev) return;
            f.tA += dt;
            var q = f.Cur;
            // A null check reveals on the first tick after the pick. A non-null one holds the
            // reveal until it returns true.
            if (q.chk != null && !q.chk()) return;
            f.rev = true;
            // The guess is right when the picked option index equals the question's c.
            bool ok = f.pick == q.c;
            QShow(f);
            Note(f.msg, (ok ? "<b>ঠিক অনুমান!</b> " : "<b>অনুমান মেলেনি।</b> ") + q.ex, ok ? 1 : 2);
            if (ok) Celebrate(new UnityEngine.Vector3(0f, 1.2f, 0f));
            q.after?.Invoke();
            // The pause before the next question is never shorter than 0.5. For example, q.wait
            // 0.2 gives 0.5, and at dt 0.1 that ends after about five ticks.
            f.tWait = UnityEngine.Mathf.Max(0.5f, q.wait);
            f.changed?.Invoke();
        }
        /// <summary>বর্তমান প্রশ্ন ও তার অবস্থা প্রশ্ন খণ্ডে দেখায়।</summary>
        void QShow(QFlow f)
        {
            if (f == null || f.ask == null) return;
            // After the last question the ask shows only the closing text f.fin.
            if (f.Over)
            {
                ShowAsk(f.ask, "সব অনুমান যাচাই শেষ!", f.fin);
                return;
            }

            var q = f.Cur;
            // The counter uses Bengali digits: with i 0 and three questions it reads 1/3.
            var head = "আগে অনুমান করুন · " + ElectroContent.Bn(f.i + 1) + "/" + ElectroContent.Bn(f.list.Length);
            // Once revealed, ShowAsk gets both the right index q.c and the pick, so both can be
            // marked.
            if (f.rev) { ShowAsk(f.ask, head, q.q, q.o, q.c, f.pick); return; }
            ShowAsk(f.ask, head, q.q, q.o);

            if (f.pick < 0) return;
            // The picked option is lit and every option button is made non-interactive, so the
            // guess cannot change before the reveal.
            for (int k = 0; k < f.ask.opts.Count; k++)
            {
                SetPillOn(f.ask.opts[k], k == f.pick);
                if (f.ask.opts[k].button) f.ask.opts[k].button.interactable = false;
            }
        }
        /// <summary>প্রবাহ প্রথম প্রশ্ন থেকে আবার শুরু করে।</summary>
        void QRestart(QFlow f)
        {
            if (f == null) return;
            // All progress resets without calling changed, unlike the other flow steps.
            f.i = 0; f.pick = -1; f.rev = false; f.tA = f.tWait = 0f;
            QShow(f);
        }
        QFlow NewFlow(Ask ask, TMPro.TextMeshProUGUI msg, string fin, System.Action changed,
            params Qs[] list) { return new QFlow { ask = ask, msg = msg, fin = fin, changed = changed, list = list }; }
        /// <summary>আলো ছড়ানো একটি বল।</summary>
        UnityEngine.MeshRenderer Glowing(UnityEngine.Transform parent, string objName, float r, UnityEngine.Color c, float emission)
        {
            // The material key comes from the colour, so balls of the same colour ask Lit for the
            // same key. Emission is the colour scaled by the emission argument.
            var m = Ball(parent, objName, r, () => Lit("glowball_" + Key(c), c, 0.6f, 0f, c * emission));
            var f = m.GetComponent<UnityEngine.MeshFilter>();
            // The mesh Ball created is replaced by AtomMesh.
            if (f) f.sharedMesh = AtomMesh;
            return m;
        }
        void ClearPuffs()
        {
            foreach (var pf in _puffs) { pf.on = false; if (pf.r) pf.r.gameObject.SetActive(false); }
        }
        /// <summary>
        /// The fraction is clamped, rounded to a whole percent and written in Bengali digits. 0.456
        /// gives 46, and 1.3 gives 100.
        /// </summary>
        static string BnPct(float f) => ElectroContent.Bn(UnityEngine.Mathf.RoundToInt(UnityEngine.Mathf.Clamp01(f) * 100f)) + "%";
        void ResultTo3D(string s, int tone)
        {
            // The 3D result text is always hidden. Only the UI result line shows verdicts.
            if (_result3D) _result3D.gameObject.SetActive(false);
            if (!_resultLine) return;
            // স্থায়ী লাইনে শুধু প্রথম বাক্য বসে
            var one = s;
            // The text is cut after the first '।' or '!', unless that mark is the first or last
            // character. For example, "A! B" becomes "A!".
            int stop = one.IndexOfAny(new[] { '।', '!' });
            if (stop > 0 && stop < one.Length - 1) one = one.Substring(0, stop + 1);
            _resultLine.gameObject.SetActive(!string.IsNullOrEmpty(one));
            if (string.IsNullOrEmpty(one)) return;
            SetText(_resultLine, one);
            // Tone 1 gets one colour and every other tone gets the second.
            _resultLine.color = tone == 1 ? Hex("8ce99a", 1.00f) : Hex("ff8a80", 1.00f);
        }
        /// <summary>শিক্ষার্থীর অনুমান জমা নেয়।</summary>
        void QPick(QFlow f, int k)
        {
            // One guess per question: any pick after the first is ignored until the flow moves on.
            if (f == null || f.Over || f.pick >= 0) return;
            f.pick = k;
            // tA restarts here, so it measures the time since the guess.
            f.tA = 0f;
            QShow(f);
            // Tone 0 only fills the note card, without a verdict or result popup.
            Note(f.msg, "অনুমান জমা হলো। এবার যাচাই করুন: " + f.Cur.how, 0);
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
            var steps = new[] { "ওপরের প্রশ্নের উত্তর দিন", q.how, "ফলাফল পড়ুন" };
            // Before a guess the tutor is on step 0 and points at the visible option buttons.
            if (f.pick < 0)
            {
                Guide(steps, 0);
                PointPanel(AskTargets(f.ask, q.o.Length));
                return;
            }

            // After a guess but before the reveal it is on step 1. It points at whatever the
            // question's dock and panel callbacks return, or at nothing when they are null.
            if (!f.rev) { Guide(steps, 1); PointAll(q.dock != null ? q.dock() : null, q.panel != null ? q.panel() : null); return; }
            Guide(steps, 2);
            PointAll(null, null);
        }
        void PuffAt(UnityEngine.Vector3 p, UnityEngine.Vector3 v, UnityEngine.Color c, float size, float life,
            float drag = 0.99f, float grow = 1.6f)
        {
            // An empty pool makes this a no-op.
            if (_puffs.Count == 0) return;
            Puff slot = null;
            // The search starts at _puffNext and wraps around for the first idle puff. If all
            // puffs are busy, the one at _puffNext is reused. With 4 puffs, _puffNext 1, and slots
            // 1 and 2 busy, slot 3 is taken.
            for (int k = 0; k < _puffs.Count && slot == null; k++)
            { var t = _puffs[(_puffNext + k) % _puffs.Count]; if (!t.on) slot = t; }
            if (slot == null) slot = _puffs[_puffNext % _puffs.Count];
            // The cursor moves on by one on every call, whichever slot was taken.
            _puffNext = (_puffNext + 1) % _puffs.Count;
            if (!slot.r) return;
            // life and max start equal, so StepPuffs sees the fraction left fall from 1 to 0.
            slot.on = true; slot.v = v; slot.c = c; slot.size = size; slot.life = slot.max = life; slot.drag = drag; slot.grow = grow;
            slot.r.transform.localPosition = p;
            slot.r.transform.localScale = UnityEngine.Vector3.one * size;
            slot.r.gameObject.SetActive(true);
            TintColor(slot.r, c);
        }
        TMPro.TextMeshProUGUI SliderRow(UnityEngine.Transform parent, string label, out UnityEngine.UI.Slider s, float min, float max, UnityEngine.Color fill, UnityEngine.Events.UnityAction<float> change)
        {
            var head = HBox(parent, 8f, UnityEngine.TextAnchor.MiddleLeft, "Slider Head");
            // The label flexes to take the spare width, and the value stays unwrapped at the
            // right.
            var l = Txt(head, label, 16, CMuted, TMPro.FontStyles.Normal, TMPro.TextAlignmentOptions.Left, "Label"); if (_fresh) Flex(l.gameObject, 1);
            var v = Txt(head, "", 18, CInk, TMPro.FontStyles.Bold, TMPro.TextAlignmentOptions.Right, "Value"); if (_fresh) v.textWrappingMode = TMPro.TextWrappingModes.NoWrap;
            // The slider is added to parent as its own row under the label-and-value head.
            s = MakeSlider(parent, "Slider", min, max, fill, change);
            return v;
        }
        static UnityEngine.RectTransform[] AskTargets(Ask a, int n)
        {
            var list = new System.Collections.Generic.List<UnityEngine.RectTransform>();
            // Only the first n options whose buttons are active are returned. A null ask gives an
            // empty array.
            if (a != null) for (int k = 0; k < n && k < a.opts.Count; k++)
                    if (a.opts[k].button && a.opts[k].button.gameObject.activeSelf)
                        list.Add(a.opts[k].button.transform as UnityEngine.RectTransform);
            return list.ToArray();
        }
// MISSING TubeAlong
        void StepPuffs(float dt)
        {
            // With zero or negative dt, such as while paused, nothing moves or expires.
            if (dt <= 0f) return;
            foreach (var pf in _puffs)
            {
                if (!pf.on || !pf.r) continue;
                pf.life -= dt;
                if (pf.life <= 0f) { pf.on = false; pf.r.gameObject.SetActive(false); continue; }
                pf.r.transform.localPosition += pf.v * dt;
                // Drag is given per 60-fps frame and raised to dt × 60, so the slowing does not
                // depend on frame rate. For example, drag 0.99 over dt 0.5 multiplies the speed by
                // 0.99^30 ≈ 0.74.
                pf.v *= UnityEngine.Mathf.Pow(pf.drag, dt * 60f);
                var f = pf.life / pf.max;
                // The scale grows linearly from size to size × (1 + grow) as the life runs out.
                // The default grow of 1.6 ends at 2.6 × size.
                pf.r.transform.localScale = UnityEngine.Vector3.one * (pf.size * (1f + pf.grow * (1f - f)));
                // Alpha stays full while more than 62.5% of the life is left (f × 1.6 ≥ 1), then
                // fades linearly to zero.
                TintColor(pf.r, Fade(pf.c, UnityEngine.Mathf.Min(1f, f * 1.6f)));
            }
        }
// MISSING Spline
        /// <summary>বিন্দুগুলোর মধ্যে পরপর দণ্ড বসায়, মাঝের বিন্দুতে জোড়ার বল দেয়।</summary>
        void Rods(UnityEngine.Transform parent, string objName, UnityEngine.Material mat, float thick, params UnityEngine.Vector3[] pts)
        {
            // n points give n − 1 rods. A joint ball goes on each inner point only, so 4 points
            // make 3 rods and 2 joints.
            for (int k = 0; k < pts.Length - 1; k++)
            {
                var r = MeshObj(parent, objName, CylMesh, mat, UnityEngine.Vector3.one, false);
                Rod(r.transform, pts[k], pts[k + 1], thick);
                if (k != 0) Ball(parent, objName + " Joint", thick * 0.5f, () => mat).transform.localPosition = pts[k];
            }
        }
        /// <summary>দুই বিন্দুর মধ্যে একটি দণ্ড বসায়।</summary>
        void Rod(UnityEngine.Transform t, UnityEngine.Vector3 a, UnityEngine.Vector3 b, float thick)
        {
            var d = b - a;
            t.localPosition = (a + b) * 0.5f;
            // The mesh's up axis is turned onto the segment. Points closer together than 1e-4 keep
            // up as the direction.
            t.localRotation = UnityEngine.Quaternion.FromToRotation(UnityEngine.Vector3.up, d.sqrMagnitude > 1e-8f ? d.normalized : UnityEngine.Vector3.up);
            // Y scale is the segment length, so a mesh one unit tall along Y runs from a to b. X
            // and Z set the thickness.
            t.localScale = new UnityEngine.Vector3(thick, d.magnitude, thick);
        }
        /// <summary>ধোঁয়ার কণার একটি পুল বানায়।</summary>
        void BuildPuffs(UnityEngine.Transform parent, int n)
        {
            var node = Node("Puffs", parent, false).transform;
            // Every puff shares this one white material and gets its own colour later through
            // TintColor.
            var mat = Unlit("puff", UnityEngine.Color.white, false, null, true);
            for (int k = 0; k < n; k++)
            {
                var r = Ball(node, "Puff", 0.5f, () => mat);
                var f = r.GetComponent<UnityEngine.MeshFilter>();
                if (f) f.sharedMesh = AtomMesh;
                // Puffs start inactive, so PuffAt finds them all free.
                r.gameObject.SetActive(false);
                _puffs.Add(new Puff { r = r });
            }
        }
        /// <summary>বিন্দুর পথ ধরে s দূরত্বে অবস্থান দেয় (পথের দৈর্ঘ্যে ঘুরে আসে); total পথের মোট দৈর্ঘ্য।</summary>
        static UnityEngine.Vector3 Along(System.Collections.Generic.IList<UnityEngine.Vector3> pts, float s, out float total)
        {
            total = 0f;
            for (int k = 0; k < pts.Count - 1; k++) total += UnityEngine.Vector3.Distance(pts[k], pts[k + 1]);
            // A path with zero total length always returns its first point.
            if (total <= 0f) return pts[0];
            // s wraps into [0, total), negatives included: s = −1 on a path of length 10 gives 9.
            s = ((s % total) + total) % total;
            for (int k = 0; k < pts.Count - 1; k++)
            {
                var d = UnityEngine.Vector3.Distance(pts[k], pts[k + 1]);
                // Each segment's length is taken off s until it fits in one. On the path
                // (0,0,0)→(2,0,0)→(2,3,0) of length 5, s = 8 wraps to 3, passes the first segment
                // with 1 left, and gives (2,1,0).
                if (s <= d) return UnityEngine.Vector3.Lerp(pts[k], pts[k + 1], s / d);
                s -= d;
            }

            return pts[pts.Count - 1];
        }
        /// <summary>
        /// Quadratic ease-in-out. It is symmetric about 0.5, so 0.25 gives 0.125 and 0.75 gives
        /// 0.875.
        /// </summary>
        static float Ease01(float t) => t < 0.5f ? 2f * t * t : 1f - UnityEngine.Mathf.Pow(-2f * t + 2f, 2f) * 0.5f;
// MISSING CloseGuide
// MISSING ClearGuideRefs
        private Vector3 VP(Transform t, Vector3 local) => _view.InverseTransformPoint(t.TransformPoint(local));
        private void SetPol(ECell c)
        {
            for (int s = 0; s < 2; s++)
            {
                // Unreversed, side 0 (the cell's −x side) is the anode and side 1 the cathode.
                // Setting rev swaps both the electrode labels and the battery terminal signs.
                bool anode = !((s == 0) == c.rev);
                SetLabel(c.pol[s], anode ? "অ্যানোড (+)" : "ক্যাথোড (−)", anode ? Hex("FF8787") : Hex("74C0FC"));
                SetLabel(c.term[s], anode ? "+" : "−", anode ? Hex("FF8787") : Hex("74C0FC"));
            }
        }
        private Material Bench => Lit("lab_bench", Hex("5B3D24"), 0.42f, 0f);
        private Material Platinum => Lit("platinum", Hex("DEE2E6"), 0.82f, 0.9f);
        private ECell MakeCell(Transform parent, string objName, bool crucible, bool low, float R, float liqH,
            float ex, Color liq, Material elMat)
        {
            ECell c = new ECell { g = Node(objName, parent).transform, R = R, ex = ex, low = low };
            Transform g = c.g;
            if (crucible)
            {
                // The crucible profile is 1.3 wide at its rim, so scaling x and z by R/1.3 gives a
                // rim radius of R.
                Solid(g, "Crucible", CrucibleMesh, Porcelain, Vector3.zero, new Vector3(R / 1.3f, 1f, R / 1.3f));
                // The melt's top is fixed at 1.61 in crucible cells, whatever liqH is given.
                c.liqTop = 1.61f;
                // The melt cylinder is centred halfway between the crucible's inner floor at 0.1
                // and 1.61, so its centre is 0.855 and its height 1.51.
                c.melt = Solid(g, "Molten Salt", CylMesh,
                    Glass("molten_salt", Hex("FF922B", 0.62f), 0.92f, Hex("FF6B00") * 0.9f),
                    new Vector3(0f, 0.1f + (c.liqTop - 0.1f) * 0.5f, 0f),
                    new Vector3(R * 1.66f, c.liqTop - 0.1f, R * 1.66f));
                Glow(g, Hex("FF922B", 0.6f), 3.6f, "Melt Glow").localPosition = new Vector3(0f, c.liqTop * 0.7f, 0.4f);
            }
            else
            {
                float k = R / 1.66f;
                c.beaker = MakeBeaker(g, "Beaker", k, liqH / (3.2f * k), liq);
                // In a beaker the liquid top is liqH above a 0.08 base.
                c.liqTop = 0.08f + liqH;
            }
            // ইলেকট্রোড ·
            c.eY0 = 0.30f;
            // Low cells get short electrodes (0.9) with the battery below at −0.95. The others get
            // 2.75 with the battery above at 4.15. A tall electrode is centred at 0.30 + 1.375 =
            // 1.675.
            c.eH = low ? 0.9f : 2.75f;
            c.BY = low ? -0.95f : 4.15f;
            c.labY = low ? 3.95f : 3.35f;
            for (int s = 0; s < 2; s++)
            {
                float sx = (s == 0 ? -1f : 1f) * ex;
                Vector3 p = new Vector3(sx, c.eY0 + c.eH * 0.5f, 0f);
                // Electrodes are cylinders in a crucible and flat boxes in a beaker.
                c.els[s] = crucible
                    ? Cyl(g, "Electrode", elMat, p, new Vector3(c.eW * 0.9f, c.eH, c.eW * 0.9f))
                    : Box(g, "Electrode", elMat, p, new Vector3(c.eW, c.eH, 0.18f));
            }
            c.battery = Node("Battery", g).transform;
            c.battery.localPosition = new Vector3(0f, c.BY, 0f);
            Box(c.battery, "Case", Lit("battery_case", Hex("1D2A44"), 0.55f, 0.2f), Vector3.zero, new Vector3(1.3f, 0.62f * 1f, 0.62f));
            Box(c.battery, "Band", Lit("battery_band", Hex("E8B923"), 0.7f, 0.6f), new Vector3(0f, 0f, 0f),
                new Vector3(0.42f, 0.64f, 0.64f));
            Tag3D(c.battery, "৯V", Hex("1D2A44"), 2.6f, new Vector3(0f, 0f, -0.34f));
            for (int t = 0; t < 2; t++)
            {
                float tx = (t == 0 ? -1f : 1f) * 0.72f;
                Cyl(c.battery, "Terminal", Steel, new Vector3(tx, 0f, 0f), new Vector3(0.16f, 0.14f, 0.16f),
                    Quaternion.Euler(0f, 0f, 90f));
                // These signs are only placeholders until SetPol writes the real polarity at the
                // end.
                c.term[t] = Tag3D(c.battery, "+", Color.white, 5f, new Vector3((t == 0 ? -1f : 1f) * 0.4f, 0.52f, 0f));
            }
            float ET = c.ET;
            List<Vector3>[] wp = new List<Vector3>[2];
            for (int s = 0; s < 2; s++)
            {
                float sgn = s == 0 ? -1f : 1f;
                float elX = sgn * ex;
                float ax = sgn * 0.8f;
                // side flips the wire's bend, so it arcs down toward a battery below in low cells
                // and up toward one above otherwise.
                float side = low ? -1f : 1f;
                Vector3 top = new Vector3(elX, ET + (low ? 0f : 0.38f), 0f);
                wp[s] = Cable(g, s == 0 ? WireRed : WireBlack, 0.055f, new[]
                {
                    top,
                    new Vector3(elX * 1.3f, top.y + side * 0.45f, 0.12f),
                    new Vector3(ax * 1.45f, c.BY + side * -0.05f, 0.08f),
                    new Vector3(ax, c.BY, 0f)
                });
                // Clips are added only on tall cells.
                if (!low) Clip(g, new Vector3(elX, ET + 0.05f, 0f), s == 0);
            }
            List<Vector3> seq = new List<Vector3>(wp[0]);
            // The right-hand wire is added in reverse, so the path runs from the left electrode's
            // top through the battery to the right electrode's top.
            for (int i = wp[1].Count - 1; i >= 0; i--) seq.Add(wp[1][i]);
            c.wire = seq.ToArray();
            // Along is called here only to get the path's total length.
            Along(c.wire, 0f, out float len);
            for (int d = 0; d < 12; d++)
            {
                c.dots.Add(Glowing(g, "Electron", 0.060f, Hex("FFD43B"), 1.4f));
                // Twelve electrons are spaced len/12 apart along that path.
                c.dotS.Add(d / 12f * len);
            }
            c.eLab = Tag3D(g, "e<sup>−</sup>", Hex("FFE066"), 3.4f, Vector3.zero);
            for (int s = 0; s < 2; s++)
                c.pol[s] = Tag3D(g, "", Color.white, 4.4f, new Vector3((s == 0 ? -1f : 1f) * (ex + 0.95f), c.labY, 0f));
            c.ions = Node("Ions", g).transform;
            c.fx = Node("Cell FX", g).transform;
            // A pool of 36 hidden bubbles is made up front, each with its mesh swapped to
            // AtomMesh.
            for (int i = 0; i < 36; i++)
            {
                MeshRenderer mr = Ball(c.fx, "Bubble", 0.5f, () => Glass("bubble_glass", Hex("FFFFFF", 0.7f), 0.96f, Color.black));
                MeshFilter mflt = mr.GetComponent<MeshFilter>(); if (mflt) mflt.sharedMesh = AtomMesh;
                mr.gameObject.SetActive(false);
                c.bubs.Add(new EBub { m = mr });
            }
            ShadowBlob(g, new Vector3(0f, 0.012f, 0f), R * 2.6f, R * 2.2f);
            ShadowBlob(c.battery, new Vector3(0f, -0.3f, 0f), 1.8f, 1.1f);
            SetPol(c);
            _cells.Add(c);
            return c;
        }
        private Material WireBlack => Lit("wire_black", Hex("26292E"), 0.5f, 0.3f);
        private Vector3 RPos(ECell c)
        {
            float a = Rnd(0f, 6.283f);
            // Taking the square root of a uniform value spreads points evenly over the disc's area
            // instead of crowding the centre. Depth is squashed to 0.6 of the width.
            float rr = Mathf.Sqrt(UnityEngine.Random.value) * c.R * 0.8f;
            // Height runs from 0.35 to liqTop − 0.25; with liqTop 1.61 that is 0.35 to 1.36.
            return new Vector3(Mathf.Cos(a) * rr, 0.35f + UnityEngine.Random.value * (c.liqTop - 0.6f), Mathf.Sin(a) * rr * 0.6f);
        }
        private EIon MakeIon(Transform parent, string k, float labelSize)
        {
            IonDef d = Ions[k];
            // Ions are drawn 1.55 times the radius the table gives.
            float r = d.r * 1.55f;
            GameObject go = Node("Ion " + k, parent);
            Transform g = go.transform;
            MeshRenderer m = Ball(g, "Core", r, () => Lit("ion_" + k, d.c, 0.9f, 0.05f, d.c * 0.06f));
            m.transform.localScale = Vector3.one * (r * 2f);
            MeshFilter mf = m.GetComponent<MeshFilter>();
            if (mf) mf.sharedMesh = AtomMesh;
            CastShadow(m);
            // A weighted brightness of 0.30/0.59/0.11 above 0.72 counts as a light colour and gets
            // dark text.
            bool dark = d.c.r * 0.3f + d.c.g * 0.59f + d.c.b * 0.11f > 0.72f;
            // Tags are removed before counting visible characters. "Cl<sup>−</sup>" counts as 3,
            // so it uses the 6.4 size factor.
            string vis = Regex.Replace(d.t, "<[^>]+>", "");
            TextMeshPro t = Label(g, d.t, dark ? Hex("1B2430") : Color.white,
                r * (vis.Length > 3 ? 5.2f : vis.Length > 2 ? 6.4f : 7.8f), "Ion Label");
            t.fontStyle = FontStyles.Bold;
            t.transform.localPosition = Vector3.zero;
            // The pair is registered so PlaceLetters keeps the label in front of the ball.
            _letters.Add(new KeyValuePair<TextMeshPro, Transform>(t, m.transform));
            return new EIon { t = g, b = m, k = k, q = d.q, r = r };
        }
        private Material WireRed => Lit("wire_red", Hex("B02020"), 0.55f, 0.3f);
        private MeshRenderer Atom(Transform parent, string objName, string sym, float r, bool keep = false)
        {
            MeshRenderer m = Ball(parent, objName, r, () => ElMat(sym), keep);
            m.transform.localScale = Vector3.one * (r * 2f);
            MeshFilter mf = m.GetComponent<MeshFilter>();
            // The mesh is reassigned only when it is not already AtomMesh.
            if (mf && mf.sharedMesh != AtomMesh) mf.sharedMesh = AtomMesh;
            Color c = ElColor(sym);
            bool dark = c.r * 0.30f + c.g * 0.59f + c.b * 0.11f > 0.72f;
            // One-letter symbols are set larger (9.2 × r) than two-letter ones (7.8 × r).
            TextMeshPro t = Label(parent, sym, dark ? Hex("1B2430") : Color.white, r * (sym.Length > 1 ? 7.8f : 9.2f),
                objName + " Symbol");
            t.fontStyle = FontStyles.Bold;
            t.transform.localPosition = m.transform.localPosition;
            _letters.Add(new KeyValuePair<TextMeshPro, Transform>(t, m.transform));
            return m;
        }
        private Material Porcelain => Lit("porcelain", Hex("F1F3F5"), 0.78f, 0f);
        private void PlaceLetters()
        {
            Camera cam = Cam;
            if (!cam) return;
            Vector3 cp = cam.transform.position;
            // The loop runs backwards so that RemoveAt on a destroyed pair does not skip the next
            // entry.
            for (int i = _letters.Count - 1; i >= 0; i--)
            {
                TMP_Text t = _letters[i].Key;
                Transform host = _letters[i].Value;
                if (!t || !host) { _letters.RemoveAt(i); continue; }
                if (!t.gameObject.activeInHierarchy) continue;
                Vector3 c = host.position;
                float rr = host.lossyScale.x * 0.5f;
                // Each label moves from the ball's centre toward the camera by 1.15 times half its
                // x-scale. Balls are scaled to 2r, so the label sits 1.15r out, just past the
                // surface.
                t.transform.position = c + (cp - c).normalized * (rr * 1.15f);
            }
        }
        private Material Graphite => Lit("graphite", Hex("2B2F36"), 0.38f, 0.25f);
        private static Color ElColor(string s)
        {
            switch (s)
            {
                case "H": return Hex("F1F3F5");
                case "Li": return Hex("CC5DE8");
                case "Be": return Hex("94D82D");
                case "B": return Hex("FFC078");
                case "C": return Hex("5C636A");
                case "N": return Hex("4DABF7");
                case "O": return Hex("FF4D6D");
                case "F": return Hex("8CE99A");
                case "Ne": return Hex("FFC9C9");
                case "Na": return Hex("B197FC");
                case "Mg": return Hex("63E6BE");
                case "Al": return Hex("C0C8D4");
                case "Si": return Hex("E0C097");
                case "P": return Hex("FFA94D");
                case "S": return Hex("FFD43B");
                case "Cl": return Hex("51CF66");
                case "Ar": return Hex("D0BFFF");
                case "K": return Hex("9775FA");
                case "Ca": return Hex("DEE2E6");
                case "He": return Hex("C3FAE8");
                case "Kr": return Hex("A5D8FF");
                case "Xe": return Hex("91A7FF");
                case "Rn": return Hex("E599F7");
                case "Fe": return Hex("E8590C");
                case "Cu": return Hex("D9773A");
                case "Zn": return Hex("9FB3C8");
                case "Ag": return Hex("E9ECEF");
                case "Pb": return Hex("7D8590");
                case "I": return Hex("9C36B5");
                case "Mn": return Hex("9775FA");
                case "Cr": return Hex("51CF66");
                case "Ba": return Hex("63E6BE");
                // Any symbol not listed falls back to one shared colour.
                default: return Hex("ADB5BD");
            }
        }
        /// <summary>
        /// The profile runs from the base out to a 1.3-wide rim at height 2.08 and back down the
        /// inner wall to a floor at 0.1. That gives a cup with a wall, turned into 72 segments.
        /// </summary>
        private Mesh CrucibleMesh => Persist("mesh_crucible", () => Lathe("Crucible", new[]
        {
            new Vector2(0f, 0f), new Vector2(1.07f, 0f), new Vector2(1.3f, 2.08f), new Vector2(1.24f, 2.08f),
            new Vector2(1.01f, 0.1f), new Vector2(0f, 0.1f)
        }, 72));
        private void ClearCellRefs() => _cells.Clear();
        // Swept tube along a polyline — radius lerps from r0 to r1 along the hose.
        static Mesh TubeAlong(IList<Vector3> pts, float r0, float r1, int seg, int sides, bool closed = false)
        {
            var v = new List<Vector3>(); var nrm = new List<Vector3>(); var tri = new List<int>();
            Vector3 prevN = Vector3.up;
            // seg + 1 rings of sides + 1 vertices each are built. The repeated last vertex closes
            // the seam. seg 4 with sides 6 gives 35 vertices and 48 triangles.
            for (int s = 0; s <= seg; s++)
            {
                float f = s / (float)seg;
                Vector3 c = Spline(pts, f, closed);
                // The tangent is a central difference at ±0.01, clamped at the ends of an open
                // path. A closed path wraps instead.
                Vector3 tg = Spline(pts, Mathf.Min(1f, f + 0.01f), closed) - Spline(pts, Mathf.Max(0f, f - 0.01f), closed);
                if (closed) tg = Spline(pts, f + 0.01f, true) - Spline(pts, f - 0.01f, true);
                Vector3 T = tg.sqrMagnitude > 1e-10f ? tg.normalized : Vector3.up;
                // Crossing twice keeps only the part of the previous normal that is square to the
                // new tangent, so the rings twist as little as possible along the hose.
                Vector3 N = Vector3.Cross(T, Vector3.Cross(prevN, T));   // parallel-transport frame
                // If that part vanishes, a world axis that is not near the tangent seeds a new
                // normal.
                if (N.sqrMagnitude < 1e-6f) N = Vector3.Cross(T, Mathf.Abs(T.y) < 0.9f ? Vector3.up : Vector3.right);
                N.Normalize(); prevN = N;
                Vector3 B = Vector3.Cross(T, N);
                float r = Mathf.Lerp(r0, r1, f);
                for (int i = 0; i <= sides; i++)
                {
                    float th = i / (float)sides * Mathf.PI * 2f;
                    Vector3 radial = N * Mathf.Cos(th) + B * Mathf.Sin(th);
                    v.Add(c + radial * r); nrm.Add(radial);
                }
            }
            for (int s = 0; s < seg; s++)
                for (int i = 0; i < sides; i++)
                {
                    int a = s * (sides + 1) + i, b = a + sides + 1;
                    tri.Add(a); tri.Add(b); tri.Add(a + 1);
                    tri.Add(a + 1); tri.Add(b); tri.Add(b + 1);
                }
            // 32-bit indices allow meshes of more than 65535 vertices.
            var m = new Mesh { name = "RadTube", indexFormat = UnityEngine.Rendering.IndexFormat.UInt32 };
            m.SetVertices(v); m.SetNormals(nrm); m.SetTriangles(tri, 0);
            m.RecalculateBounds();
            return m;
        }
        // Catmull-Rom — the cubic path through the points.
        static Vector3 Spline(IList<Vector3> p, float u, bool closed = false)
        {
            int n = p.Count;
            // Neighbour indices past the ends wrap on a closed path and repeat the end point on an
            // open one.
            Vector3 P(int k)
            {
                return closed
                    ? p[((k % n) + n) % n]
                    : p[Mathf.Clamp(k, 0, n - 1)]; // clamp tangents at the ENDS only
            }
            if (n == 0) return Vector3.zero;
            if (n == 1) return p[0];
            // An open path of n points has n − 1 segments, and a closed one has n.
            int seg = closed ? n : n - 1;             // closed: one extra segment wraps back to the start
            u = closed ? Mathf.Repeat(u, 1f) : Mathf.Clamp01(u);
            float f = u * seg;
            // i is capped at seg − 1, so u = 1 ends at t = 1 of the last segment instead of
            // indexing past it. Open with 3 points, u = 0.75 gives f = 1.5, i = 1, t = 0.5,
            // halfway between p1 and p2.
            int i = Mathf.Min(Mathf.FloorToInt(f), seg - 1);
            float t = f - i;
            Vector3 a = P(i - 1), b = P(i), c = P(i + 1), d = P(i + 2);
            float t2 = t * t, t3 = t2 * t;
            // At t = 0 this gives b and at t = 1 it gives c, so the curve passes through every
            // point.
            return 0.5f * (2f*b + (-a + c) * t + (2f*a - 5f*b + 4f*c - d) * t2 + (-a + 3f*b - 3f*c + d) * t3);
        }
        // closes the guide card; also the handler of its ✖ button
        void CloseGuide()
        {
            // Both _gClosed and _gMute are set, and all pointers are cleared along with hiding the
            // card.
            _gClosed = true;
            if (_gCard) _gCard.SetActive(false);
            _gMute = true;
            PointAll(null, null);
        }
        void ClearGuideRefs()
        {
            // The guide lists are emptied in place, and the tag reference is set to null.
            _gRows.Clear();
            _gOn.Clear();
            _gTargets.Clear();
            _gHalos.Clear();
            _gTag = null;
        }

    }
}

// Two pieces name these namespaces in a using; nothing else declares them.
namespace TorsaTra._SSC.Core { }
namespace TorsaTra._SSC.Chemistry.Common { }
