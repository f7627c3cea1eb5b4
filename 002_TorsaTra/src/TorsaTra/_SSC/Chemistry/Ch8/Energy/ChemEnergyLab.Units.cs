/*
 * Builds and runs the units stage of the energy lab, which has two sub-scenes under one root. In
 * mode 0, a candle, a torch and a cracker on a table show chemical energy turning into other
 * forms. In mode 1, calories and joules heat a beaker holding one gram of water. BuildUnitStage
 * creates the objects and stores them in fields, and SetUnMode switches which sub-scene and panels
 * are active. Device toggles (UnAct, reached by buttons or UnitClick) record progress in _unDone,
 * while UnAdd adds up energy and checks a 25°C challenge. Most actions end in UnUI, which
 * refreshes the buttons, the guide step, the pointer and the badge.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch8.Energy {
    /// <summary>
    /// Energy is conserved while changing from chemical to heat, light,
    /// electric or sound forms; calories and joules.
    /// </summary>
    public partial class ChemEnergyLab : MonoBehaviour {
        // Bevel for UI panels: a light rim along the top half and a dark
        // shade along the bottom half of a rounded square.
        static Texture2D BevelTexture() {
            // Each pixel gets a signed distance to a rounded square: an inner box of half-size
            // p-32 = 2 plus a radius of 32 reaches 34 = p, so the shape fills the 68-pixel texture
            // exactly. At the centre pixel d = -1.5 - 32 = -33.5. At x = 0 on the middle row d =
            // 31.5 - 32 = -0.5.
            const int n = 68; const float p = n * 0.5f;
            var t = new Texture2D(n, n, TextureFormat.RGBA32, false);
            t.wrapMode = TextureWrapMode.Clamp; t.filterMode = FilterMode.Bilinear; t.name = "IsoBevel";
            var cols = new Color[n * n];
            for (int y = 0; y < n; y++) for (int x = 0; x < n; x++) {
                float qx = Mathf.Abs(x + 0.5f - p) - (p - 32f), qy = Mathf.Abs(y + 0.5f - p) - (p - 32f);
                float d = Mathf.Sqrt(Mathf.Max(qx, 0f) * Mathf.Max(qx, 0f) + Mathf.Max(qy, 0f) * Mathf.Max(qy, 0f))
                          + Mathf.Min(Mathf.Max(qx, qy), 0f) - 32f;
                // Anti-aliased coverage is 1 once d is -0.5 or lower, 0 once d is 0.5 or higher,
                // and linear in between.
                float cov = Mathf.Clamp01(0.5f - d);
                // Depth inward from the edge in pixels, 0 outside the shape; the rim effects decay
                // with it.
                float inset = Mathf.Max(0f, -d);
                // Row 0 is the bottom row of a Texture2D, so v runs from -1 at the bottom to 1 at
                // the top. Row 67 gives (67.5-34)/32 = 1.05, which clamps to 1.
                float v = Mathf.Clamp((y + 0.5f - p) / 32f, -1f, 1f);
                Color c;
                if (v > 0f) {
                    // A sharp falloff over about 3.5 px plus a broad one over about 14 px peaks at
                    // alpha 0.42 on the rim. SmoothStep of v fades it to zero at the middle row.
                    float hi = 0.34f * Mathf.Exp(-inset / 3.5f) + 0.08f * Mathf.Exp(-inset / 14f);
                    c = new Color(1f, 1f, 1f, hi * Mathf.SmoothStep(0f, 1f, v) * cov);
                } else {
                    // The shade is nearly black with a blue tint, at most alpha 0.40 at the rim
                    // and decaying over about 5 px.
                    float sh = 0.40f * Mathf.Exp(-inset / 5f);
                    c = new Color(0f, 0.01f, 0.05f, sh * Mathf.SmoothStep(0f, 1f, -v) * cov);
                }
                cols[y * n + x] = c;
            }
            // Uploads the pixels without building mipmaps, which matches the false mipmap flag in
            // the constructor.
            t.SetPixels(cols); t.Apply(false, false); return t;
        }
        // Faint white glow under the stage menu cards, fading from the left
        // edge towards the right.
        static Texture2D CardGlowTexture() {
            // Uses the same rounded-rectangle distance as the bevel. Half-extents 114+14 = 128 and
            // 18+14 = 32 fill the 256×64 texture, with the vertical centre at 32 = H/2.
            const int W = 256, H = 64;
            var t = new Texture2D(W, H, TextureFormat.RGBA32, false);
            t.wrapMode = TextureWrapMode.Clamp; t.filterMode = FilterMode.Bilinear; t.name = "IsoCardGlow";
            var cols = new Color[W * H];
            for (int y = 0; y < H; y++) for (int x = 0; x < W; x++) {
                float qx = Mathf.Abs(x + 0.5f - W * 0.5f) - 114f, qy = Mathf.Abs(y + 0.5f - 32f) - 18f;
                float d = Mathf.Sqrt(Mathf.Max(qx, 0f) * Mathf.Max(qx, 0f) + Mathf.Max(qy, 0f) * Mathf.Max(qy, 0f))
                          + Mathf.Min(Mathf.Max(qx, qy), 0f) - 14f;
                float cov = Mathf.Clamp01(0.5f - d);
                // The fade is 1 at x = 0 and 0 at x = 255. At the middle (x ≈ 127.5) it is 0.5^1.6
                // ≈ 0.33, so alpha there is about 0.33 × 0.32 ≈ 0.11.
                float fade = Mathf.Pow(1f - x / (W - 1f), 1.6f);
                cols[y * W + x] = new Color(1f, 1f, 1f, cov * fade * 0.32f);
            }
            t.SetPixels(cols); t.Apply(false, false); return t;
        }

        /// <summary>
        /// Nulls the stored UI widgets and some 3D references and empties the object lists. Later
        /// null checks in SetUnMode, UnChecks, UnCalUI and UnUI then treat them as absent.
        /// </summary>
        void ClearUnitRefs() {
            _unElectrons.Clear(); _unWater.Clear(); _unWaterV.Clear();
            _unModes = null; _unAsk = null;
            _unFlame = null; _unBeaker = null; _unTh = null;
            _unFactCal = _unFactJ = _unFactT = null;
            _unCandleBtn = _unTorchBtn = _unCrackerBtn = _unAddCal = _unAddJ = _unAddJ10 = _unReset = null;
            for (int i = 0; i < 3; i++) { _unTags[i] = null; _unChecks[i] = null; }
        }

        /// <summary>
        /// The root holds two child groups, Conversion for mode 0 and Calorie for mode 1, and
        /// SetUnMode turns on only one of them.
        /// </summary>
        void BuildUnitStage() {
            _unRoot = Node("Units Model", _view, true).transform;
            _unTr = Node("Conversion", _unRoot, false).transform;
            _unCal = Node("Calorie", _unRoot, false).transform;

            // Figure 8.5: three on-off devices, each converting chemical energy
            // into other forms.
            Solid(_unTr, "Table", BoxMesh, Wood, new Vector3(0f, -1.42f, 0f), new Vector3(9.4f, 0.26f, 2.7f), Quaternion.identity, false);
            // The devices sit at x = -3, -0.5 and 3, the same values as dx below, so the name
            // labels line up under them. y = -1.29 is the table top: centre -1.42 plus half of
            // 0.26.
            _unCandle = Node("Candle", _unTr, false).transform;
            _unCandle.localPosition = new Vector3(-3f, -1.29f, 0f);
            _unWax = Solid(_unCandle, "Wax", CylMesh,
                Lit("wax", Hex("fff3bf", 1f), 0.35f, 0f, Hex("ffe8a8", 1f) * 0.04f),
                new Vector3(0f, 0.8f, 0f), new Vector3(0.72f, 1.6f, 0.72f), Quaternion.identity, false).transform;
            Solid(_unCandle, "Wax Drip", SphereMesh,
                Lit("wax", Hex("fff3bf", 1f), 0.35f, 0f, Hex("ffe8a8", 1f) * 0.04f),
                new Vector3(0.2f, 1.45f, 0.24f), new Vector3(0.14f, 0.3f, 0.14f), Quaternion.identity, false);
            Solid(_unCandle, "Wick", CylMesh, Lit("wick", Hex("212529", 1f), 0.2f, 0f, Color.black),
                new Vector3(0f, 1.67f, 0f), new Vector3(0.04f, 0.16f, 0.04f), Quaternion.identity, false);
            Solid(_unCandle, "Holder", PanMesh, Steel, new Vector3(0f, 0f, 0f), new Vector3(1.3f, 0.5f, 1.3f), Quaternion.identity, false);
            _unFlame = MakeFlame(_unCandle, "Flame", new Vector3(0f, 1.82f, 0f), 1.3f);
            _unCandleGlow = Glow(_unCandle, Hex("ff922b", 1f), 3.2f, "Candle Glow", false);
            _unCandleGlow.localPosition = new Vector3(0f, 2f, -0.2f);
            _unCandleGlowR = _unCandleGlow.GetComponent<MeshRenderer>();

            _unTorch = Node("Torch", _unTr, false).transform;
            _unTorch.localPosition = new Vector3(-0.5f, -1.29f, 0f);
            // A 90° turn about Z lays the cylinders along X, so the torch points toward +X: body,
            // neck at 0.28, head at 0.52, bulb at 0.7.
            var lay = Quaternion.Euler(0f, 0f, 90f);
            _unBattery = Solid(_unTorch, "Body", CylMesh,
                Lit("torch_body", Hex("343a40", 1f), 0.7f, 0.6f, Color.black),
                new Vector3(-0.5f, 0.32f, 0f), new Vector3(0.56f, 1.4f, 0.56f), lay, false).transform;
            Solid(_unTorch, "Switch", BoxMesh,
                Lit("torch_switch", Hex("e8590c", 1f), 0.5f, 0.1f, Color.black),
                new Vector3(-0.5f, 0.62f, 0f), new Vector3(0.3f, 0.08f, 0.16f), Quaternion.identity, false);
            Solid(_unTorch, "Neck", CylMesh,
                Lit("torch_cap", Hex("e8590c", 1f), 0.6f, 0.2f, Color.black),
                new Vector3(0.28f, 0.32f, 0f), new Vector3(0.6f, 0.18f, 0.6f), lay, false);
            Solid(_unTorch, "Head", CylMesh,
                Lit("chrome", Hex("dee2e6", 1f), 0.92f, 0.95f, Color.black),
                new Vector3(0.52f, 0.32f, 0f), new Vector3(0.9f, 0.32f, 0.9f), lay, false);
            _unBulb = Ball(_unTorch, "Bulb", 0.17f,
                () => Lit("bulb", Hex("fff9db", 1f), 0.9f, 0f, Hex("ffd43b", 1f) * 0.05f), false);
            _unBulb.transform.localPosition = new Vector3(0.7f, 0.32f, 0f);
            _unBulbGlow = Glow(_unTorch, Hex("fff3bf", 1f), 2.2f, "Bulb Glow", false);
            _unBulbGlow.localPosition = new Vector3(0.78f, 0.32f, 0f);
            _unBulbGlowR = _unBulbGlow.GetComponent<MeshRenderer>();
            // The cone has the same rotation and is centred at x = 2.35, ahead of the bulb, so the
            // beam extends out from the head.
            _unBeam = Solid(_unTorch, "Beam", ConeMesh, Unlit("beam", Hex("fff3bf", 0.2f), true, null, true),
                new Vector3(2.35f, 0.32f, 0f), new Vector3(1.3f, 1.6f, 1.3f), Quaternion.Euler(0f, 0f, 90f), false);
            // Eight electron objects are kept in _unElectrons for use outside this method.
            for (int i = 0; i < 8; i++) {
                _unElectrons.Add(Electron(_unTorch, "Electron " + i, 0.045f, CElectron, false));
            }

            _unCracker = Node("Cracker", _unTr, false).transform;
            _unCracker.localPosition = new Vector3(3f, -1.29f, 0f);
            _unTube = Solid(_unCracker, "Tube", CylMesh,
                Lit("cracker", Hex("e03131", 1f), 0.45f, 0.05f, Color.black),
                new Vector3(0f, 0.45f, 0f), new Vector3(0.46f, 0.9f, 0.46f), Quaternion.identity, false).transform;
            Solid(_unTube, "Band", CylMesh,
                Lit("cracker_band", Hex("ffd43b", 1f), 0.5f, 0.3f, Color.black),
                new Vector3(0f, 0.2f, 0f), new Vector3(1.04f, 0.18f, 1.04f), Quaternion.identity, false);
            _unFuse = Solid(_unCracker, "Fuse", CylMesh,
                Lit("fuse", Hex("868e96", 1f), 0.3f, 0f, Color.black),
                new Vector3(0f, 1.1f, 0f), new Vector3(0.04f, 0.42f, 0.04f), Quaternion.identity, false).transform;

            // Index 0, 1 and 2 mean candle, torch and cracker here, in UnDev, in the Pick order in
            // UnitClick and in the button order in UnUI. These must stay in step. The flow tag
            // height is topY - 1.29 + 0.9, so the candle tag sits at 1.86.
            float[] dx = { -3f, -0.5f, 3f };
            float[] topY = { 2.25f, 1.40f, 1.85f };
            for (int i = 0; i < 3; i++) {
                var n = Label(_unTr, UnDev[i].name, Color.white, 4.4f, "Name " + i, false);
                n.fontStyle = FontStyles.Bold;
                n.transform.localPosition = new Vector3(dx[i], -1.95f, -1.30f);
                // Flow tags start empty; UnAct fills each with its device's flow text and shows it
                // while the device is on.
                _unTags[i] = Label(_unTr, "", CGold, 3.2f, "Flow " + i, false);
                _unTags[i].fontStyle = FontStyles.Bold;
                _unTags[i].transform.localPosition = new Vector3(dx[i], topY[i] - 1.29f + 0.9f, 0f);
            }

            // Calories and joules in a beaker of one gram of water.
            Solid(_unCal, "Heater", BoxMesh, Steel, new Vector3(-0.6f, -1.72f, 0f), new Vector3(2.4f, 0.22f, 2.4f), Quaternion.identity, false);
            _unHeater = Solid(_unCal, "Heater Coil", BoxMesh,
                Lit("heater_coil", Hex("495057", 1f), 0.5f, 0.6f, Hex("ff3d00", 1f) * 0.02f),
                new Vector3(-0.6f, -1.59f, 0f), new Vector3(2f, 0.05f, 2f), Quaternion.identity, false);
            // The beaker shares x = -0.6 with the heater; the burst in UnAdd and the win effect
            // are placed at the same x.
            _unBeaker = MakeBeaker(_unCal, "Beaker", 0.6f, 0.55f, Hex("a5d8ff", 0.55f));
            _unBeaker.g.localPosition = new Vector3(-0.6f, -1.56f, 0f);
            // Seven water molecules get random spots inside the beaker. Each also gets a random
            // unit vector in _unWaterV at the same index, so _unWater and _unWaterV must be added
            // to and cleared together.
            for (int i = 0; i < 7; i++) {
                var m = MkMol(_unCal, "H2O", null);
                m.g.localScale = Vector3.one * 0.42f;
                m.g.localPosition = new Vector3(-0.6f + Rnd(-0.5f, 0.5f), -1.30f + Rnd(0f, 0.6f), Rnd(-0.45f, 0.45f));
                _unWater.Add(m); _unWaterV.Add(Random.onUnitSphere);
            }
            var vol = Label(_unCal, "১ গ্রাম পানি", Hex("a5d8ff", 1f), 4f, "Water Label", false);
            vol.fontStyle = FontStyles.Bold;
            vol.transform.localPosition = new Vector3(-0.6f, 0.65f, 0f);
            _unTh = MakeThermo(_unCal, new Vector3(1.75f, -0.15f, 0f));
            _result3D = ResultLabel(_unRoot, 2.6f, 8f);
        }

        // ---------- mode behaviour ----------

        void ResetUnit() { _unPick.Clear(); for (int i = 0; i < 3; i++) _unDone[i] = false; SetUnMode(0); }

        /// <summary>
        /// _unMode is set first because UnChecks, UnAsk and UnUI all read it. _unDone and _unPick
        /// are not cleared here, so progress and answers carry over between modes; only ResetUnit
        /// clears them.
        /// </summary>
        void SetUnMode(int m) {
            _unMode = m;
            MarkModes(_unModes, m);
            _unTr.gameObject.SetActive(m == 0); _unCal.gameObject.SetActive(m == 1);
            if (_unTrBox) _unTrBox.gameObject.SetActive(m == 0);
            if (_unCalBox) _unCalBox.gameObject.SetActive(m == 1);
            if (_unEqBox) _unEqBox.gameObject.SetActive(m == 1);
            if (_unChBox) _unChBox.gameObject.SetActive(m == 1);
            SetText(_unBody, m == 0
                ? "বিক্রিয়ায় রাসায়নিক শক্তি অন্য রূপে বদলে যায়: <b>তাপ, আলো, বিদ্যুৎ, শব্দ</b>। শক্তি সৃষ্টি বা ধ্বংস হয় না, শুধু রূপ বদলায়।"
                : "<b>১ ক্যালরি:</b> ১ গ্রাম পানির তাপমাত্রা ১°C বাড়াতে যে তাপ লাগে। <b>১ জুল:</b> ১ নিউটন বল প্রয়োগে বলের দিকে ১ মিটার সরণে যে কাজ হয়। আন্তর্জাতিক একক জুল।");
            HideResult(); ResultTo3D("", 0);
            if (m == 0) {
                SetExtents(4.9f, 2.5f);
                for (int i = 0; i < 3; i++) { _unOn[i] = false; if (_unTags[i]) _unTags[i].gameObject.SetActive(false); }
                // A negative value marks the cracker as ready. UnAct starts it only while this is
                // below zero.
                _unCrT = -1f;
                if (_unTube) _unTube.gameObject.SetActive(true);
                SetTitle("তিনটি জিনিসেই রাসায়নিক শক্তি জমা আছে", Color.white);
                ShowTip("নিচের বোতাম চাপুন, বা মোমবাতি, টর্চ, পটকায় চাপ দিন");
                Note(_unMsg, "আগে অনুমান করুন, তারপর চালান।", 0);
            } else {
                SetExtents(3.1f, 2.5f);
                // Entering mode 1 always restarts the energy count at zero, which puts the water
                // back at 20°C.
                UnResetCal();
                SetTitle("১ ক্যালরি = কত জুল?", Color.white);
                Note(_unMsg, "আগে অনুমান করুন।", 0);
            }
            UnChecks();
            UnAsk();
            UnUI();
        }

        /// <summary>
        /// The candle and torch toggle on each call. The cracker (k == 2) is one-shot: it always
        /// switches on, and further calls return early while _unCrT is 0 or more. That early return
        /// leaves the tag and UI untouched.
        /// </summary>
        void UnAct(int k) {
            if (_unMode != 0) return;
            Device d = UnDev[k];
            _unOn[k] = (k == 2) ? true : !_unOn[k];
            if (k == 2) {
                if (_unCrT >= 0f) return;
                _unCrT = 0f;
                _unTube.gameObject.SetActive(true);
                _unOn[k] = true;
            }
            if (_unTags[k]) {
                _unTags[k].text = P(d.flow);
                _unTags[k].gameObject.SetActive(_unOn[k]);
            }
            // Switching a device off only shows a tip; it does not undo its entry in _unDone.
            if (!_unOn[k]) { ShowTip(d.name + " বন্ধ।"); UnUI(); return; }
            // nu is true only the first time this device is switched on. The summary note appears
            // only when that first activation completes all three. For example, with the candle
            // and torch done, the cracker's first run gives the summary; relighting the candle
            // afterwards gives just its own reason.
            bool nu = !_unDone[k]; _unDone[k] = true; UnChecks();
            SetTitle(d.name + ": " + d.flow, CGold);
            ShowTip("<b>" + d.name + ":</b> " + d.flow);
            if (_unDone[0] && _unDone[1] && _unDone[2] && nu) {
                Note(_unMsg, "<b>" + d.name + ":</b> " + d.why
                    + " তিন ক্ষেত্রেই শুরু <b>রাসায়নিক শক্তি</b> দিয়ে, শেষে তাপ, আলো, বিদ্যুৎ বা শব্দ। শক্তি সৃষ্টি বা ধ্বংস হয় না, শুধু রূপ বদলায়।", 1);
            } else {
                Note(_unMsg, "<b>" + d.name + ":</b> " + d.why, 1);
            }
            UnUI();
        }

        /// <summary>
        /// Clicks only count in mode 0. Pick's result is used as a UnDev index, and a negative
        /// result is treated as a miss.
        /// </summary>
        void UnitClick(Vector2 pos) {
            if (_unMode != 0) return;
            int k = Pick(pos, _unWax, _unBattery, _unTube);
            if (k >= 0) UnAct(k);
        }

        void UnChecks() {
            for (int i = 0; i < 3; i++) {
                if (!_unChecks[i]) continue;
                SetText(_unChecks[i], _unDone[i] ? "দেখা হয়েছে" : "বাকি");
                _unChecks[i].color = _unDone[i] ? CGood : CMuted;
            }
        }

        /// <summary>
        /// Water starts at 20°C. One calorie warms the one gram by 1°C, and joules are converted at
        /// 4.18 J per calorie. So 21 J gives 20 + 21/4.18 ≈ 25.02°C.
        /// </summary>
        float UnTemp => 20f + _unCalories + _unJoules / 4.18f;

        void UnResetCal() {
            // _unOnlyJ stays true until a calorie is added; the challenge can only be won with
            // joules alone.
            _unCalories = 0; _unJoules = 0; _unOnlyJ = true; _unWon = false; UnCalUI();
        }

        /// <summary>
        /// Energy only ever goes up here, so once the target is passed, only a reset brings the
        /// temperature back down.
        /// </summary>
        void UnAdd(int cal, int joule) {
            if (_unMode != 1) return;
            _unCalories += cal; _unJoules += joule;
            if (cal > 0) _unOnlyJ = false;
            _unPulse = 1f;
            Burst(new Vector3(-0.6f, -1.5f, 0f), Hex("ff922b", 1f), 8, 1f, 0.1f, 0.4f);
            UnCalUI();
            if (cal > 0) Note(_unMsg, "১ ক্যালরিতে ১ গ্রাম পানি ঠিক ১°C গরম হলো।", 0);
            float t = UnTemp;
            // The 0.15°C window means joules must fall between 20.27 and 21.53, so with whole
            // joules only 21 J wins. 20 J gives 24.78°C, and 22 J gives 25.26°C, which triggers
            // the overshoot note. _unWon stops the celebration from repeating.
            if (_unOnlyJ && _unJoules > 0 && Mathf.Abs(t - 25f) < 0.15f && !_unWon) {
                _unWon = true; Celebrate(new Vector3(-0.6f, 0.4f, 0f));
                SetTitle("চ্যালেঞ্জ জিতলেন!", Hex("8ce99a", 1f));
                Note(_unMsg, "<b>দারুণ!</b> ৫°C বাড়াতে লাগে ৫ ক্যালরি = ৫ × ৪.১৮ = <b>২০.৯ জুল</b>। আপনি দিয়েছেন "
                    + EnergyContent.Bn(_unJoules) + " J। তাই ১ ক্যালরি = ৪.১৮ জুল।", 1);
            } else if (_unOnlyJ && t > 25f + 0.15f && !_unWon) {
                Note(_unMsg, "<b>২৫°C পার হয়ে গেছে!</b> ৫°C-এর জন্য লাগে ৫ × ৪.১৮ = ২০.৯ জুল। \"আবার শুরু\" চেপে আবার চেষ্টা করুন।", 2);
            }
            UnUI();
        }

        void UnCalUI() {
            float t = UnTemp;
            // c and j both express the total energy added, once in calories and once in joules.
            float c = _unCalories + _unJoules / 4.18f;
            float j = _unCalories * 4.18f + _unJoules;
            // The thermometer is driven at three times the real rise, so 25°C reads as 35 on the
            // gauge. The text labels show the real value t.
            SetThermo(_unTh, 20f + (t - 20f) * 3f);
            if (_unTh != null && _unTh.label) _unTh.label.text = P(EnergyContent.Bn(t, "0.##") + "°C");
            if (_unFactCal != null) SetText(_unFactCal.value, EnergyContent.Bn(c, "0.##") + " cal");
            if (_unFactJ != null) SetText(_unFactJ.value, EnergyContent.Bn(j, "0.##") + " J");
            if (_unFactT != null) SetText(_unFactT.value, EnergyContent.Bn(t, "0.##") + "°C");
            if (_unChState) {
                // There are three states: won, joules-only with the current and target
                // temperature, or calories used with a prompt to reset.
                SetText(_unChState, _unWon ? "জিতেছেন! শুধু জুলে ২৫°C"
                        : (_unOnlyJ ? "এখন " + EnergyContent.Bn(t, "0.##") + "°C · লক্ষ্য ২৫°C"
                                   : "ক্যালরি বোতাম চাপা হয়েছে, \"আবার শুরু\" চেপে শুধু জুল দিন"));
                _unChState.color = _unWon ? CGood : CMuted;
            }
            ShowTip("দেওয়া শক্তি: <b>" + EnergyContent.Bn(c, "0.##") + " cal</b> = <b>" + EnergyContent.Bn(j, "0.##") + " J</b> · তাপমাত্রা " + EnergyContent.Bn(t, "0.##") + "°C");
        }

        void UnAsk() {
            // _unPick stores the chosen answer index for each mode, and sel is -1 while nothing is
            // picked. The correct indices passed here (0 and 1) must match correct in UnPickAns.
            int sel; if (!_unPick.TryGetValue(_unMode, out sel)) sel = -1;
            if (_unMode == 0) {
                ShowAsk(_unAsk, "আগে অনুমান করুন", "টর্চের ব্যাটারিতে কোন শক্তি জমা থাকে?", new[] { "রাসায়নিক শক্তি", "আলো", "তাপ" }, 0, sel);
            } else {
                ShowAsk(_unAsk, "আগে অনুমান করুন", "১ গ্রাম পানি ১°C গরম করতে কত জুল লাগে?", new[] { "১ জুল", "৪.১৮ জুল", "১০০০ জুল" }, 1, sel);
            }
        }

        void UnPickAns(int i) {
            // Only the first answer in each mode is kept; later picks are ignored until ResetUnit
            // clears the dictionary.
            if (_unPick.ContainsKey(_unMode)) return;
            _unPick[_unMode] = i;
            int correct = (_unMode == 0) ? 0 : 1;
            bool good = i == correct;
            UnAsk();
            if (_unMode == 0) Note(_unMsg, (good ? "<b>ঠিক!</b> " : "<b>হয়নি।</b> ব্যাটারিতে জমা থাকে রাসায়নিক শক্তি। ") + "এবার নিচের বোতাম দিয়ে তিনটি জিনিস চালিয়ে দেখুন।", good ? 1 : 2);
            else Note(_unMsg, (good ? "<b>ঠিক!</b> " : "<b>দেখা যাক!</b> ") + "\"+১ জুল\" কয়েকবার চেপে থার্মোমিটার দেখুন।", good ? 1 : 0);
            UnUI();
        }

        void UnUI() {
            bool picked = _unPick.ContainsKey(_unMode);
            if (_unMode == 0) {
                ShowActions(_unCandleBtn, _unTorchBtn, _unCrackerBtn);
                SetPillText(_unCandleBtn, _unOn[0] ? "মোমবাতি নেভান" : "মোমবাতি জ্বালান");
                SetPillText(_unTorchBtn, _unOn[1] ? "টর্চ বন্ধ করুন" : "টর্চ চালান");
                string[] gr = { "ওপরের প্রশ্নের উত্তর দিন", "তিনটি জিনিস চালিয়ে দেখুন", "\"ক্যালরি আর জুল\" বাছুন" };
                // The guide step follows progress: answer the question, then run devices, then
                // move on. The pointer goes to the first unfinished device button, in candle,
                // torch, cracker order.
                if (!picked) { Guide(gr, 0); PointPanel(AskTargets(_unAsk, 3)); }
                else if (!_unDone[0] || !_unDone[1] || !_unDone[2]) { Guide(gr, 1); Point(!_unDone[0] ? _unCandleBtn : (!_unDone[1] ? _unTorchBtn : _unCrackerBtn)); }
                else { Guide(gr, 2); PointPanel(_unModes != null && _unModes.Count > 1 && _unModes[1].button ? _unModes[1].button.transform as RectTransform : null); }
            } else {
                ShowActions(_unAddCal, _unAddJ, _unAddJ10, _unReset);
                string[] gr = { "ওপরের প্রশ্নের উত্তর দিন", "শুধু জুল দিয়ে পানিকে ২৫°C করুন", "সব ধাপ শেষ" };
                if (!picked) { Guide(gr, 0); PointPanel(AskTargets(_unAsk, 3)); }
                else if (!_unWon) {
                    Guide(gr, 1);
                    // This steers toward 21 J. From 20°C, +10 J is pointed at twice: 10 J gives
                    // 22.39°C and 20 J gives 24.78°C. Then +1 J brings it to 25.02°C. After
                    // calories are used or the target is passed, the pointer goes to Reset
                    // instead.
                    if (_unOnlyJ && UnTemp <= 25f + 0.15f) Point(UnTemp < 24f ? _unAddJ10 : _unAddJ);
                    else Point(_unReset);
                } else { Guide(gr, 3); PointAll(); }
            }
            UpdateBadge();
        }

        /// <summary>
        /// In mode 1 the badge also shows the current water temperature.
        /// </summary>
        string UnitBadge() {
            if (_unMode != 0) return "ক্যালরি আর জুল · " + EnergyContent.Bn(UnTemp, "0.##") + "°C";
            return "শক্তির রূপান্তর";
        }
    }
}
