/*
 * Runs a two-mode indicator lab. In mode 0 the user picks one of five samples and one of four
 * indicators, then watches a timed animation: indices 0 and 1 dip a litmus strip, and indices 2
 * and 3 drop liquid from a pipette. In mode 1 two acid beakers sit in bulb circuits with hidden
 * zoom views of their particles. The build methods create the scene once under _idRoot and keep
 * references in fields, which ClearIdRefs drops. IdRun starts a run by setting _idAnimS, and
 * UpdateId advances it each frame until IdFinish records the result in _idDone and _idSeen,
 * classifies the sample and refreshes the table.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

namespace TorsaTra._SSC.Chemistry.Ch9.AcidBase
{
    public partial class AcidLab : MonoBehaviour
    {
        #region Indicator demo

        /// <summary>
        /// Maps an indicator index and a pH to the color to paint and a caption. Index 0 flips from
        /// LitBlue to LitRed below pH 6.5. Index 1 flips from LitRed to LitBlue above pH 7.5. Index
        /// 2 gives a color at pH 8.2 or more and fully transparent white below that. Any other
        /// index falls into three bands: pH up to 3.1, below 4.4, and the rest. For example, index
        /// 3 at pH 4.0 takes the middle band. StepIdLab relies on the zero alpha of index 2's
        /// transparent result to leave the liquid color unchanged.
        /// </summary>
        static Color IdColor(int ind, float ph, out string word)
        {
            if (ind == 0) { word = ph < 6.5f ? "নীল → লাল" : "নীলই থাকে"; return ph < 6.5f ? LitRed : LitBlue; }
            if (ind == 1) { word = ph > 7.5f ? "লাল → নীল" : "লালই থাকে"; return ph > 7.5f ? LitBlue : LitRed; }
            if (ind == 2) { word = ph >= 8.2f ? "গোলাপি" : "বর্ণহীন"; return ph >= 8.2f ? Hex("e64980", 0.78f) : new Color(1, 1, 1, 0); }
            word = ph <= 3.1f ? "লাল" : (ph < 4.4f ? "কমলা" : "হলুদ");
            return ph <= 3.1f ? Hex("e8382f", 0.8f) : (ph < 4.4f ? Hex("f76707", 0.8f) : Hex("fab005", 0.75f));
        }

        /// <summary>
        /// Empties the per-run lists and both particle/velocity list pairs, and nulls the UI and
        /// helper references. No scene object is destroyed here.
        /// </summary>
        void ClearIdRefs()
        {
            _idLaid.Clear(); _idRows.Clear();
            for (int i = 0; i < 2; i++) { _isParts[i].Clear(); _isVel[i].Clear(); }
            _idModes = _idSamplePills = _idIndPills = null;
            _idAsk = _isAsk = null;
            _idTest = _idFresh = _isSw = _isZoom = null;
            _idQ = _isQ = null;
            _idDrops = null;
        }

        /// <summary>
        /// Builds both benches under one root shifted by IdOff. Each bench is built and realized
        /// before the root is realized.
        /// </summary>
        void BuildIdStage()
        {
            _idRoot = Node("Indicator Model", _view, false).transform;
            _idRoot.localPosition = IdOff;
            BuildIdLab();
            BuildIdStrong();
            Realize(_idRoot);
        }

        /// <summary>
        /// Builds the mode-0 bench: five beakers with click spots and spot tiles, a selection ring,
        /// a shelf holding litmus books and indicator bottles, a hidden pipette, one reusable
        /// litmus strip and a drop pool.
        /// </summary>
        void BuildIdLab()
        {
            _idLab = Node("Indicator Bench", _idRoot, false).transform;
            Transform lab = _idLab;
            LabBench(lab, 9.6f, 4.2f, Vector3.zero);

            for (int i = 0; i < 5; i++)
            {
                // Samples sit 1.8 apart, from x = -3.6 for sample 0 to 3.6 for sample 4.
                // IdPaintSel and IdFinish repeat this formula, so they stay aligned with these
                // beakers.
                float x = -3.6f + i * 1.8f;
                _idBk[i] = MakeBeaker(lab, "Beaker " + IdSamples[i], 0.42f, 0.55f, IdBase(i));
                _idBk[i].g.localPosition = new Vector3(x, 0, -0.35f);
                ShadowBlob(lab, new Vector3(x, 0.005f, -0.35f), 1.1f, 1.1f);
                // These empty transforms, 0.7 above each beaker, are the click targets that
                // IdClick passes to Pick. Their array index is the sample index.
                _idHot[i] = Node("Hot " + i, lab, false).transform;
                _idHot[i].localPosition = new Vector3(x, 0.7f, -0.35f);
                TextMeshPro cap = Tag3D(lab, IdSamples[i], Hex("e9ecef", 1f), 2.60f, new Vector3(x, 1.75f, -0.35f));
                cap.fontStyle = FontStyles.Bold;
                Box(lab, "Spot Tile", PlasticWhite, new Vector3(x, 0.02f, -1.55f), new Vector3(1.3f, 0.04f, 0.6f));
            }

            _idSel = Torus(lab, "Selected", 0.82f, 0.03f,
                Lit("select_glow", Hex("ffd43b", 1f), 0.3f, 0, Hex("ffd43b", 1f) * 0.9f), Vector3.zero, Quaternion.identity);

            Vector3 sh = new Vector3(0, 0, 1.45f);
            Box(lab, "Back Shelf", Wood, sh + new Vector3(0, 0.08f, 0), new Vector3(8.6f, 0.16f, 0.9f));
            Material bookB = Lit("litmus_book_blue", Hex("364fc7", 1f), 0.3f, 0, Color.black);
            Material bookR = Lit("litmus_book_red", Hex("c2255c", 1f), 0.3f, 0, Color.black);
            Box(lab, "Blue Litmus Book", bookB, sh + new Vector3(-3.4f, 0.3f, 0), new Vector3(0.8f, 0.28f, 0.5f));
            Box(lab, "Red Litmus Book", bookR, sh + new Vector3(-2.3f, 0.3f, 0), new Vector3(0.8f, 0.28f, 0.5f));
            Tag3D(lab, "নীল লিটমাস", Hex("dbe4ff", 1f), 2.2f, sh + new Vector3(-3.4f, 0.75f, -0.1f));
            Tag3D(lab, "লাল লিটমাস", Hex("ffdeeb", 1f), 2.2f, sh + new Vector3(-2.3f, 0.75f, -0.1f));
            // Start points for the strip animation. IdRun places the strip at one of them and
            // StepIdLab flies it from there to the beaker.
            _idBlueHome = sh + new Vector3(-3.4f, 0.8f, 0);
            _idRedHome = sh + new Vector3(-2.3f, 0.8f, 0);

            DropperBottle(lab, "Phenolphthalein", "ফেনলফথালিন", Hex("f8f9fa", 0.3f), sh + new Vector3(1.6f, 0.16f, 0));
            DropperBottle(lab, "Methyl Orange", "মিথাইল অরেঞ্জ", Hex("f76707", 0.75f), sh + new Vector3(3.0f, 0.16f, 0));
            ReagentBottle(lab, "Distilled Water Bottle", "পাতিত পানি", Hex("e7f5ff", 0.2f), sh + new Vector3(-0.4f, 0.16f, 0.05f), 0.8f);

            // The pipette starts hidden at _idPipHome. IdRun shows it and moves it back to this
            // spot before each dropper run.
            _idPip = Pipette(lab, "Pipette", Hex("ffffff", 0.3f));
            _idPipHome = sh + new Vector3(2.3f, 1.90f, 0);
            _idPip.localPosition = _idPipHome;
            _idPip.gameObject.SetActive(false);

            // A single strip serves every litmus run. It has a dry upper half and a wet lower
            // half, and only the wet half is reblended during the dip.
            _idStripG = Node("Litmus Strip", lab, false).transform;
            Material paper = Lit("litmus_paper", Color.white, 0.12f, 0, Color.black);
            _idStripDry = Box(_idStripG, "Dry", paper, new Vector3(0, 0.32f, 0), new Vector3(0.16f, 0.64f, 0.02f));
            _idStripWet = Box(_idStripG, "Wet", paper, new Vector3(0, -0.32f, 0), new Vector3(0.16f, 0.64f, 0.02f));
            _idStripG.gameObject.SetActive(false);

            // The drop pool has six drops. Its land action is empty, so the liquid color comes
            // from StepIdLab's own blend and not from drops landing.
            _idDrops = MakeDrops(lab, 6, 0.045f);
            _idDrops.land = () => { };
            Realize(lab);
        }

        /// <summary>
        /// Builds the mode-1 bench. For each k, k = 0 (HCl, x = -2.1) and k = 1 (acetic, x = 2.1),
        /// it adds a beaker, two electrodes, a bulb with filament, glow and light, cables, and a
        /// hidden zoom group. A battery and switch arm sit between the two circuits.
        /// </summary>
        void BuildIdStrong()
        {
            _idStrong = Node("Strong Weak Bench", _idRoot, false).transform;
            Transform z = _idStrong;
            LabBench(z, 9.6f, 4.2f, Vector3.zero);

            string[] names = { "HCl · 0.1 M", "CH₃COOH · 0.1 M" };
            for (int k = 0; k < 2; k++)
            {
                float x = k == 0 ? -2.1f : 2.1f;
                _isBk[k] = MakeBeaker(z, k == 0 ? "HCl Beaker" : "Acetic Beaker", 0.62f, 0.6f, Hex("eef6ff", 0.24f));
                _isBk[k].g.localPosition = new Vector3(x, 0, -0.3f);
                ShadowBlob(z, new Vector3(x, 0.005f, -0.3f), 1.6f, 1.6f);
                TextMeshPro cap = Tag3D(z, names[k], Hex("e9ecef", 1f), 3f, new Vector3(x, -0.05f, -1.75f));
                cap.fontStyle = FontStyles.Bold;

                // s takes -1 and then 1, placing one electrode 0.38 to each side of the beaker
                // center.
                for (int s = -1; s <= 1; s += 2)
                {
                    Cyl(z, "Electrode", Graphite, new Vector3(x + s * 0.38f, 1.55f, -0.3f),
                        new Vector3(0.14f, 2.60f, 0.14f), Quaternion.identity);
                }

                float bx = k == 0 ? -4.05f : 4.05f;
                Box(z, "Bulb Board", Wood, new Vector3(bx, 0.08f, 0.4f), new Vector3(1f, 0.16f, 0.9f));
                Cyl(z, "Bulb Holder", PlasticDark, new Vector3(bx, 0.55f - 0.2f, 0.4f), new Vector3(0.36f, 0.4f, 0.36f), Quaternion.identity);
                Vector3 bulbP = new Vector3(bx, 0.55f + 0.3f, 0.4f);
                _isBulb[k] = Ball(z, "Bulb", 0.3f, () => Glass("bulb_glass", Hex("fff3bf", 0.35f), 0.9f, Color.black), false);
                _isBulb[k].transform.localPosition = bulbP;
                _isFil[k] = Torus(z, "Filament", 0.08f, 0.014f, Lit("filament", Hex("5c5f66", 1f), 0.4f, 0.6f, Color.black),
                    bulbP, Quaternion.Euler(90, 0, 0));
                _isGlow[k] = Glow(z, Hex("ffd43b", 1f), 2.60f, "Bulb Glow", false);
                _isGlow[k].localPosition = bulbP;
                // kk copies k because all iterations of a C# for loop share one variable. A lambda
                // capturing k would read its final value, 2, when the light is evaluated later.
                // The light's intensity is 2.6 times IsBright, and only while _tab is 0 and mode 1
                // is active.
                int kk = k;
                AddFxLight(z, bulbP + new Vector3(0, 0.2f, -0.4f), 5f,
                    () => _tab == 0 && _idMode == 1 ? 2.60f * IsBright(kk) : 0f,
                    () => Hex("ffd98a", 1f));

                // Electrode tops sit at 1.55 + 2.60 / 2 = 2.85. For both beakers, eA is the
                // electrode farther from the bench center and eB the nearer one. The red cable
                // runs from eA to the top of the bulb, and the black cables run from the bulb
                // holder and from eB toward the battery.
                Vector3 eA = new Vector3(x + (k == 0 ? -0.38f * 1f : 0.38f), 1.55f + 2.60f * 0.5f, -0.3f);
                Vector3 eB = new Vector3(x + (k == 0 ? 0.38f : -0.38f), 1.55f + 2.60f * 0.5f, -0.3f);
                Cable(z, WireRed, 0.035f, new[] { eA, eA + new Vector3(0, 0.5f, 0.2f), new Vector3(bx, 2.2f, 0.4f), bulbP + new Vector3(0, 0.35f, 0) });
                Cable(z, WireBlack, 0.035f, new[] { new Vector3(bx, 0.55f - 0.2f, 0.4f + 0.45f), new Vector3(bx * 0.6f, 0.1f, 1.3f), new Vector3(k == 0 ? -0.35f : 0.35f, 0.65f, 1.25f) });
                Cable(z, WireBlack, 0.035f, new[] { eB, eB + new Vector3(0, 0.7f, 0.3f), new Vector3(k == 0 ? -0.25f : 0.25f, 2.1f, 1.1f), new Vector3(k == 0 ? -0.2f : 0.2f, 0.65f + 0.4f, 1.25f) });

                // Each zoom group floats at y 4.25 above its beaker. The leader line is positioned
                // in bench coordinates first, then reparented with worldPositionStays true, so it
                // keeps its place while still showing and hiding with the group.
                Transform zt = Node("Zoom " + k, z, false).transform;
                zt.localPosition = new Vector3(x, 4.25f, -0.3f);
                Ball(zt, "Lens", 1.05f, () => Glass("zoom_lens", Hex("dbe9ff", 0.12f), 0.95f, Color.black), false);
                Torus(zt, "Lens Rim", 1.05f, 0.03f, Lit("zoom_rim", Hex("ced4da", 1f), 0.5f, 0.7f, Color.black), Vector3.zero, Quaternion.Euler(90, 0, 0));
                LineRenderer lead = Line(z, "Zoom Leader", Hex("ced4da", 0.5f), 0.012f, false);
                lead.useWorldSpace = false;
                lead.positionCount = 2;
                lead.SetPosition(0, new Vector3(x, 1.6f, -0.3f));
                lead.SetPosition(1, new Vector3(x, 3.2f, -0.3f));
                lead.transform.SetParent(zt, true);
                BuildIsParticles(zt, k);
                zt.gameObject.SetActive(false);
                _isZoomG[k] = zt;
            }

            Box(z, "Battery", Lit("battery_body", Hex("212529", 1f), 0.4f, 0, Color.black), new Vector3(0, 0.55f, 1.25f), new Vector3(1.1f, 1.1f, 0.7f));
            Box(z, "Battery Band", Lit("battery_band", Hex("e8590c", 1f), 0.4f, 0, Color.black), new Vector3(0, 0.75f, 0.89f), new Vector3(1.1f, 0.35f, 0.02f));
            Tag3D(z, "6 V", Hex("ffffff", 1f), 3f, new Vector3(0, 0.75f, 0.86f)).fontStyle = FontStyles.Bold;
            Box(z, "Switch Base", PlasticDark, new Vector3(0, 1.16f, 1.25f), new Vector3(0.5f, 0.1f, 0.3f));
            // The lever sits 0.2 to the right of the arm's origin, so rotating _isSwArm swings the
            // lever about its left end.
            _isSwArm = Node("Switch Arm", z, false).transform;
            _isSwArm.localPosition = new Vector3(-0.18f, 1.26f, 1.25f);
            Box(_isSwArm, "Lever", Lit("brass", Hex("c9a227", 1f), 0.6f, 0.9f, Color.black), new Vector3(0.2f, 0, 0), new Vector3(0.42f, 0.04f, 0.07f));
            Realize(z);
        }

        /// <summary>
        /// Fills _isParts[k] and _isVel[k] as parallel lists whose same index is the same particle.
        /// Each velocity starts at zero. For k = 0 it adds six H⁺/Cl⁻ pairs and four waters, 16
        /// items in all. For k = 1 it adds seven whole acetic molecules, one H⁺, one acetate and
        /// four waters, 13 items. The strong acid is therefore shown fully split into ions and the
        /// weak one mostly intact.
        /// </summary>
        void BuildIsParticles(Transform z, int k)
        {
            Material white = Lit("atom_h", Hex("f1f3f5", 1f), 0.4f, 0, Color.black);
            Material red = Lit("atom_o", Hex("e03131", 1f), 0.4f, 0, Color.black);
            Material black = Lit("atom_c", Hex("343a40", 1f), 0.4f, 0, Color.black);

            // Every particle goes through one(), which keeps the two lists the same length.
            void one(Transform t) { _isParts[k].Add(t); _isVel[k].Add(Vector3.zero); }
            Transform water()
            {
                Transform m = new GameObject("Water").transform;
                m.SetParent(z, false);
                Sph(m, "O", 0.07f, red);
                Sph(m, "H", 0.05f, white).localPosition = new Vector3(-0.05f, 0.04f, 0);
                Sph(m, "H", 0.05f, white).localPosition = new Vector3(0.05f, 0.04f, 0);
                return m;
            }

            if (k == 0)
            {
                for (int i = 0; i < 6; i++)
                {
                    one(Ion(z, "H<sup>+</sup>", Hex("ff6b6b", 1f), 0.1f).transform);
                    one(Ion(z, "Cl<sup>−</sup>", Hex("51cf66", 1f), 0.12f).transform);
                }
                for (int i = 0; i < 4; i++) one(water());
            }
            else
            {
                for (int i = 0; i < 7; i++)
                {
                    Transform m = new GameObject("Acetic").transform;
                    m.SetParent(z, false);
                    Sph(m, "C", 0.08f, black);
                    Sph(m, "O2", 0.05f, red).localPosition = new Vector3(0.07f, 0.01f, 0);
                    Sph(m, "O1", 0.05f, red).localPosition = new Vector3(-0.07f, 0.01f, 0);
                    Sph(m, "H", 0.045f, white).localPosition = new Vector3(-0.07f, 0.09f, 0);
                    Sph(m, "H", 0.05f, white).localPosition = new Vector3(0.15f, 0.01f, 0);
                    Sph(m, "H", 0.05f, white).localPosition = new Vector3(0.21f, 0.07f, 0);
                    Sph(m, "H", 0.05f, white).localPosition = new Vector3(0.21f, -0.05f, 0);
                    one(m);
                }
                one(Ion(z, "H<sup>+</sup>", Hex("ff6b6b", 1f), 0.1f).transform);
                one(Ion(z, "CH<sub>3</sub>COO<sup>−</sup>", Hex("74c0fc", 1f), 0.13f).transform);
                for (int i = 0; i < 4; i++) one(water());
            }
        }

        /// <summary>
        /// Gives 0 when the switch is off. When on, it gives 1 for HCl and 0.16 for acetic, scaled
        /// by _isK. For example, with _isK = 0.5 the result is 0.5 versus 0.08, and the acetic
        /// light gets 2.6 × 0.08 = 0.208.
        /// </summary>
        float IsBright(int k) { return !_isOn ? 0 : (k == 0 ? 1f : 0.16f) * _isK; }

        /// <summary>
        /// Clicks only count in mode 0. Pick returns the index of the hit spot, or a negative value
        /// on a miss.
        /// </summary>
        void IdClick(Vector2 pos)
        {
            if (_idMode != 0) return;
            int h = Pick(pos, _idHot);
            if (h >= 0) IdPickSample(h);
        }

        /// <summary>
        /// Ignored while a run animates, so the selection and pills stay matched to the test in
        /// progress.
        /// </summary>
        void IdPickSample(int k)
        {
            if (_idAnimS >= 0) return;
            _idSample = k;
            MarkChoice(_idSamplePills, k);
            IdPaintSel();
            IdUI();
        }

        void IdPickInd(int k)
        {
            if (_idAnimS >= 0) return;
            _idInd = k;
            MarkChoice(_idIndPills, k);
            IdUI();
        }

        void IdPaintSel()
        {
            if (_idSel) _idSel.transform.localPosition = new Vector3(-3.6f + _idSample * 1.8f, 0.012f, -0.35f);
        }

        /// <summary>
        /// Switches benches, control panels and info panels together, sets the title and hides the
        /// last result. It then restarts the _idQ or _isQ sequence that matches the new mode.
        /// </summary>
        void SetIdMode(int m)
        {
            _idMode = m;
            MarkModes(_idModes, m);
            if (_idLab) _idLab.gameObject.SetActive(m == 0);
            if (_idStrong) _idStrong.gameObject.SetActive(m == 1);
            if (_idCtrl0) _idCtrl0.gameObject.SetActive(m == 0);
            if (_idCtrl1) _idCtrl1.gameObject.SetActive(m == 1);
            if (_idInfo0) _idInfo0.gameObject.SetActive(m == 0);
            if (_idInfo1) _idInfo1.gameObject.SetActive(m == 1);
            SetTitle(m == 0 ? "এসিড না ক্ষার? নির্দেশক দিয়ে যাচাই" : "তীব্র না দুর্বল এসিড?", Color.white);
            HideResult();
            if (m == 0) QRestart(_idQ); else QRestart(_isQ);
            IdUI();
        }

        /// <summary>
        /// Restores the starting state: the first sample and indicator, no running animation,
        /// switch off, base liquid colors, an empty 5 × 4 result grid, and destroyed laid strips.
        /// SetIdMode runs last so visibility and panels match the kept mode.
        /// </summary>
        void ResetId()
        {
            _idSample = 0; _idInd = 0; _idAnimS = -1;
            _isOn = _isZoomOn = _isWasOn = false; _isK = 0;
            for (int i = 0; i < 5; i++)
            {
                _idLiq[i] = IdBase(i);
                _idDropped[i] = false;
                if (_idBk[i] != null) TintColor(_idBk[i].liquid, _idLiq[i]);
                for (int j = 0; j < 4; j++) { _idDone[i, j] = false; _idSeen[i, j] = null; }
            }
            foreach (Transform t in _idLaid) if (t) Zap(t.gameObject);
            _idLaid.Clear();
            if (_idStripG) _idStripG.gameObject.SetActive(false);
            if (_idPip) _idPip.gameObject.SetActive(false);
            ClearDrops(_idDrops);
            for (int k = 0; k < 2; k++) if (_isZoomG[k]) _isZoomG[k].gameObject.SetActive(false);
            MarkChoice(_idSamplePills, 0);
            MarkChoice(_idIndPills, 0);
            IdPaintSel();
            IdTable();
            SetExtents(5f, 2.9f);
            Note(_idMsg, "", 0);
            Note(_isMsg, "", 0);
            SetIdMode(_idMode);
        }

        /// <summary>
        /// Starts a run for the current sample and indicator. It does nothing while another run is
        /// active.
        /// </summary>
        void IdRun()
        {
            if (_idAnimS >= 0) return;
            int s = _idSample;
            int ind = _idInd;
            // Dropper indicators act on the beaker liquid. A sample that already received drops is
            // refilled with its base color first, so a second indicator does not mix with the
            // first.
            if (ind >= 2 && _idDropped[s])
            {
                _idLiq[s] = IdBase(s); TintColor(_idBk[s].liquid, _idLiq[s]); _idDropped[s] = false;
                Note(_idMsg, "আগের নির্দেশক মেশানো নমুনা ফেলে নতুন নমুনা নেওয়া হলো, যাতে রং গুলিয়ে না যায়।", 0);
            }
            _idAnimS = s; _idAnimI = ind; _idT = 0;
            IdColor(ind, IdPh[s], out string _);
            if (ind < 2)
            {
                Color lc = ind == 0 ? LitBlue : LitRed;
                Tint(_idStripDry, lc, Color.black); Tint(_idStripWet, lc, Color.black);
                _idStripG.localPosition = ind == 0 ? _idBlueHome : _idRedHome;
                _idStripG.localRotation = Quaternion.identity;
                _idStripG.gameObject.SetActive(true);
                _idFrom = lc;
            }
            else
            {
                // For drops, the blend starts from the beaker's current liquid color.
                _idPip.localPosition = _idPipHome;
                _idPip.gameObject.SetActive(true);
                _idFrom = _idLiq[s];
            }
            IdUI();
        }

        /// <summary>
        /// Completes the run that StepIdLab timed. _idAnimS is cleared first, so picks and new runs
        /// are accepted again.
        /// </summary>
        void IdFinish()
        {
            int s = _idAnimS, ind = _idAnimI;
            _idAnimS = -1;
            IdColor(ind, IdPh[s], out string word);
            // Recording the test here is what lets IdKind and IdTable use it.
            _idDone[s, ind] = true;
            _idSeen[s, ind] = word;
            if (ind < 2)
            {
                Transform paper = Node("Used Strip", _idLab, false).transform;
                // The used strip is laid flat on the sample's spot tile. Index 0 sits 0.3 left and
                // index 1 sits 0.3 right, so both litmus results fit side by side. For example,
                // sample 2 with index 1 gives -3.6 + 3.6 + 0.3 = 0.3.
                float x = -3.6f + s * 1.8f + (ind == 0 ? -0.3f : 0.3f);
                paper.localPosition = new Vector3(x, 0.05f, -1.55f);
                paper.localRotation = Quaternion.Euler(90, 0, 0);
                Material m = Lit("litmus_paper", Color.white, 0.12f, 0, Color.black);
                MeshRenderer a = Box(paper, "Dry", m, new Vector3(0, 0.2f, 0), new Vector3(0.14f, 0.4f, 0.012f));
                MeshRenderer b = Box(paper, "Wet", m, new Vector3(0, -0.2f, 0), new Vector3(0.14f, 0.4f, 0.012f));
                Color lc = ind == 0 ? LitBlue : LitRed;
                // The dry half keeps the starting litmus color and the wet half shows the result,
                // leaving a before-and-after record.
                Tint(a, lc, Color.black);
                Tint(b, IdColor(ind, IdPh[s], out string _), Color.black);
                _idLaid.Add(paper);
                _idStripG.gameObject.SetActive(false);
            }
            else
            {
                // Marks the liquid as dosed, so the next dropper run on this sample refills it
                // first.
                _idDropped[s] = true;
                _idPip.gameObject.SetActive(false);
            }
            int kind = IdKind(s);
            string msg = "<b>" + IdSamples[s] + " + " + IdInds[ind] + ":</b> " + word + "। " + IdVerdict(s, ind);
            ShowResult(msg, kind != 0 ? 0 : 1);
            Burst(VP(_idLab, _idBk[s].g.localPosition + new Vector3(0, 1.5f, 0)), Hex("ffd43b", 1f), 10, 1f, 0.06f, 0.5f);
            IdTable();
            IdUI();
        }

        /// <summary>
        /// Classifies a sample only from tests already run. It returns 1 (acid) if index 0 ran with
        /// pH &lt; 6.5 or index 3 ran with pH ≤ 3.1. It returns 2 (base) if index 1 ran with pH
        /// &gt; 7.5 or index 2 ran with pH ≥ 8.2. Acid is checked first. It returns 3 (neutral)
        /// only when both litmus tests ran and neither changed, and 0 otherwise. For example, pH 5
        /// with only index 3 run gives 0, because 5 is above 3.1.
        /// </summary>
        int IdKind(int s)
        {
            bool acid = (_idDone[s, 0] && IdPh[s] < 6.5f) || (_idDone[s, 3] && IdPh[s] <= 3.1f);
            bool basec = (_idDone[s, 1] && IdPh[s] > 7.5f) || (_idDone[s, 2] && IdPh[s] >= 8.2f);
            if (acid) return 1;
            if (basec) return 2;
            if (_idDone[s, 0] && _idDone[s, 1]) return 3;
            return 0;
        }

        /// <summary>
        /// When the sample is still unclassified, the message depends on which indicator was just
        /// used.
        /// </summary>
        string IdVerdict(int s, int ind)
        {
            switch (IdKind(s))
            {
                case 1: return "তাই এটি <b>এসিড</b>।";
                case 2: return "তাই এটি <b>ক্ষার</b>।";
                case 3: return "দুই লিটমাসই অপরিবর্তিত, তাই এটি <b>নিরপেক্ষ</b>।";
                default:
                    if (ind == 1) return "লাল লিটমাস লাল থাকা মানে ক্ষার নয়; তবে এসিড না নিরপেক্ষ, তা জানতে নীল লিটমাসও লাগবে।";
                    if (ind == 0) return "নীল লিটমাস নীল থাকা মানে এসিড নয়; ক্ষার না নিরপেক্ষ, তা জানতে লাল লিটমাসও লাগবে।";
                    return "এই একটি পরীক্ষায় নিশ্চিত হওয়া যায় না, আরেকটি নির্দেশক দিয়ে মিলিয়ে নিন।";
            }
        }

        /// <summary>
        /// Rewrites up to five rows, capped also by how many rows exist. Column 1 joins each
        /// recorded caption per indicator, or shows a dash if none is recorded, and column 2 shows
        /// the IdKind class.
        /// </summary>
        void IdTable()
        {
            for (int s = 0; s < _idRows.Count && s < 5; s++)
            {
                List<string> bits = new List<string>();
                for (int j = 0; j < 4; j++) if (_idSeen[s, j] != null) bits.Add(IdInds[j] + ": " + _idSeen[s, j]);
                int kind = IdKind(s);
                SetText(_idRows[s][1], bits.Count == 0 ? "–" : string.Join("\n", bits));
                SetText(_idRows[s][2], kind == 3 ? "<color=#8CE99A>নিরপেক্ষ</color>" : kind == 2 ? "<color=#74C0FC>ক্ষার</color>" : kind == 1 ? "<color=#FF8787>এসিড</color>" : "?");
            }
        }

        /// <summary>
        /// Returns early until the stage is built. Only the active mode's bench and sequence are
        /// advanced.
        /// </summary>
        void UpdateId(float dt)
        {
            if (!_idRoot) return;
            if (_idMode == 0) StepIdLab(dt); else StepIdStrong(dt);
            QTick(_idMode == 0 ? _idQ : _isQ, dt);
        }

        /// <summary>
        /// Drops are stepped every frame, even when idle, so drops in flight finish falling. The
        /// selection ring pulses with _clock whether or not a run is active.
        /// </summary>
        void StepIdLab(float dt)
        {
            StepDrops(_idDrops, dt);
            if (_idSel) _idSel.transform.localScale = Vector3.one * (1f + 0.03f * Mathf.Sin(_clock * 4f));
            if (_idAnimS < 0) return;
            _idT += dt;
            float cy = _idBk[_idAnimS].g.localPosition.y;
            // The liquid surface is taken as 1.344 above the beaker origin. The hover and dip
            // heights below are offsets from it and from the origin.
            float surf = cy + 1.344f;
            Vector3 target = _idBk[_idAnimS].g.localPosition;
            if (_idAnimI < 2)
            {
                // Litmus timeline. From 0 to 0.8 s the strip arcs from home to above the beaker,
                // with a sine bump of up to 0.6. From 0.8 to 1.3 s it lowers. From 1.3 to 2.3 s it
                // holds while the wet half blends to the result. From 2.3 to 2.8 s it rises, and
                // then IdFinish hides it instead of returning it home.
                Vector3 home = _idAnimI == 0 ? _idBlueHome : _idRedHome;
                Vector3 over = new Vector3(target.x, surf + 1.1f, target.z);
                Vector3 dip = new Vector3(target.x, cy + 0.85f, target.z);
                Vector3 p;
                if (_idT < 0.8f) p = Vector3.Lerp(home, over, Smooth(_idT / 0.8f)) + Vector3.up * Mathf.Sin(_idT / 0.8f * Mathf.PI) * 0.6f;
                else if (_idT < 1.3f) p = Vector3.Lerp(over, dip, Smooth((_idT - 0.8f) / 0.5f));
                else if (_idT < 2.3f) { p = dip; Color lc = Color.Lerp(_idFrom, IdColor(_idAnimI, IdPh[_idAnimS], out string _wet), Smooth((_idT - 1.3f) / 1.0f)); Tint(_idStripWet, lc, Color.black); }
                else if (_idT < 2.8f) p = Vector3.Lerp(dip, over, Smooth((_idT - 2.3f) / 0.5f));
                else { IdFinish(); return; }
                _idStripG.localPosition = p;
            }
            else
            {
                // Dropper timeline. From 0 to 0.8 s the pipette moves over the beaker, with a bump
                // of up to 0.5. Drops fall at 0.85 s and 1.25 s, the liquid blends from 1.5 to 2.7
                // s, and the run finishes after 2.9 s.
                Vector3 above = new Vector3(target.x, surf + 1.25f, target.z);
                if (_idT < 0.8f)
                {
                    _idPip.localPosition = Vector3.Lerp(_idPipHome, above, Smooth(_idT / 0.8f)) + Vector3.up * Mathf.Sin(_idT / 0.8f * Mathf.PI) * 0.5f;
                    return;
                }
                _idPip.localPosition = above;
                _idDrops.from = above + new Vector3(0, -0.95f, 0);
                _idDrops.floor = cy + 0.7392f + 0.05f;
                Color dc = _idAnimI == 2 ? Hex("ffffff", 0.4f) : Hex("f76707", 0.85f);
                // Each test fires on exactly one frame, the one whose step crosses the mark, so
                // each drop is released once even with uneven dt.
                if (_idT >= 0.85f && _idT - dt < 0.85f) DropOne(_idDrops, dc);
                if (_idT >= 1.25f && _idT - dt < 1.25f) DropOne(_idDrops, dc);
                if (_idT > 1.5f)
                {
                    Color lc = IdColor(_idAnimI, IdPh[_idAnimS], out string _);
                    // A near-transparent result, index 2 below pH 8.2, leaves the liquid at its
                    // start color. Otherwise the target is 90% of the way to the result color. Its
                    // alpha is the larger of the two colors' alphas, so the liquid never becomes
                    // more see-through.
                    Color tgt = lc.a <= 0.01f ? _idFrom : Color.Lerp(_idFrom, new Color(lc.r, lc.g, lc.b, Mathf.Max(lc.a, _idFrom.a)), 0.9f);
                    Color cur = Color.Lerp(_idFrom, tgt, Smooth(Mathf.Clamp01((_idT - 1.5f) / 1.2f)));
                    _idLiq[_idAnimS] = cur; TintColor(_idBk[_idAnimS].liquid, cur);
                }
                if (_idT > 2.9f) IdFinish();
            }
        }

        #endregion
    }
}
