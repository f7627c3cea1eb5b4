/*
 * Builds and animates the "Bohr limits" part of the atomic-model lab: three switchable 3D views
 * (one electron jumping between shells with photon absorption and emission, two electrons joined
 * by a pulsing repulsion line, and three tilted Keplerian ellipses), plus the side-panel UI and a
 * slider-driven fine-spectrum texture. BuildLimit and BuildLimitInput must run before SetDView,
 * because SetDView toggles the groups they create and highlights the _dBtns they fill. ResetLimit
 * returns every animation to its start state. UpdateLimit runs each frame and dispatches on
 * _dView, which SetDView owns.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using TorsaTra._SSC.Chemistry.Ch3.AtomicModel;

namespace TorsaTra._SSC.Chemistry.Ch3.AtomicModel
{
    public partial class AtomicModelLab : MonoBehaviour
    {
        #region Helpers

        /// <summary>
        /// Builds a white radial glow whose alpha is (1 − r)^2.2, where r is the pixel's distance
        /// from the centre divided by the half-width. For size 64, c = 31.5: the centre pixel gets
        /// alpha 1, and a pixel halfway out (r = 0.5) gets about 0.218.
        /// </summary>
        static Texture2D BuildGlowTexture(int size)
        {
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.filterMode = FilterMode.Bilinear;
            tex.name = "AtomGlow";
            var px = new Color[size * size];
            // Centre in pixel coordinates, so the falloff is symmetric for both even and odd
            // sizes.
            float c = (size - 1) * 0.5f;
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    // The clamp gives r = 1 to corner pixels outside the inscribed circle, so
                    // their alpha is exactly 0.
                    float r = Mathf.Clamp01(Mathf.Sqrt((x - c) * (x - c) + (y - c) * (y - c)) / c);
                    float a = Mathf.Pow(1f - r, 2.2f);
                    px[y * size + x] = new Color(1f, 1f, 1f, a);
                }
            tex.SetPixels(px);
            // Uploads the pixels without generating mipmaps and leaves the texture readable.
            tex.Apply(false, false);
            return tex;
        }

        #endregion

        #region Bohr limit

        /// <summary>
        /// Sweeps a circular cross-section of radius thick around an ellipse with semi-axes rx and
        /// rz in the XZ plane, giving seg+1 rings of sides vertices each. The last ring sits at
        /// angle 2π on top of the first, so the seam closes without wrapping indices. When dash
        /// &gt; 0, a segment is dropped if its midpoint arc length modulo (dash + gap) is ≥ dash.
        /// For example, with dash 0.3 and gap 0.2, a midpoint at 0.4 gives 0.4 ≥ 0.3, so that
        /// segment is skipped.
        /// </summary>
        static Mesh TubeMesh(float rx, float rz, float thick, int seg, int sides, float dash, float gap)
        {
            var v = new Vector3[(seg + 1) * sides];
            var n = new Vector3[v.Length];
            var arc = new float[seg + 1];
            Vector3 prev = Vector3.zero;
            for (int s = 0; s <= seg; s++)
            {
                float a = s / (float)seg * Mathf.PI * 2f;
                Vector3 c = new(rx * Mathf.Cos(a), 0f, rz * Mathf.Sin(a));
                // Arc length is built from chord lengths between successive centres, so dash
                // spacing stays even along a stretched ellipse instead of following the angle.
                arc[s] = s == 0 ? 0f : arc[s - 1] + (c - prev).magnitude;
                prev = c;
                // Derivative of (rx·cos a, rz·sin a) with respect to a, which is the ellipse
                // tangent at this centre.
                Vector3 tan = new Vector3(-rx * Mathf.Sin(a), 0f, rz * Mathf.Cos(a));
                // up × tangent is horizontal and perpendicular to the path, so the cross-section
                // circle lies in the plane spanned by up and right.
                Vector3 right = Vector3.Cross(Vector3.up, tan.normalized).normalized;
                for (int k = 0; k < sides; k++)
                {
                    float b = k / (float)sides * Mathf.PI * 2f;
                    // Outward unit direction of the tube surface, used both to offset the vertex
                    // and as its normal.
                    Vector3 nn = Vector3.up * Mathf.Cos(b) + right * Mathf.Sin(b);
                    v[s * sides + k] = c + nn * thick;
                    n[s * sides + k] = nn;
                }
            }
            var tris = new List<int>(seg * sides * 6);
            for (int s = 0; s < seg; s++)
            {
                if (dash > 0f && ((arc[s] + arc[s + 1]) * 0.5f) % (dash + gap) >= dash)
                    continue;
                for (int k = 0; k < sides; k++)
                {
                    // (k + 1) % sides closes the tube around its circumference; the b indices are
                    // the matching vertices on the next ring.
                    int a0 = s * sides + k, a1 = s * sides + (k + 1) % sides;
                    int b0 = a0 + sides, b1 = a1 + sides;
                    tris.Add(a0); tris.Add(b0); tris.Add(a1);
                    tris.Add(a1); tris.Add(b0); tris.Add(b1);
                }
            }
            // Normals are supplied directly from the sweep, so only the bounds need recomputing.
            var m = new Mesh { name = "AtomOrbit", vertices = v, normals = n };
            m.SetTriangles(tris, 0);
            m.RecalculateBounds();
            return m;
        }

        /// <summary>
        /// Shell radius grows linearly by 1.3 per level: n = 1 → 1, n = 2 → 2.3, n = 3 → 3.6.
        /// </summary>
        static float DR(int n) => 1f + 1.3f * (n - 1);
        #endregion

        #region Bohr limit (build)

        /// <summary>
        /// Creates the root group, both nuclei and the three view groups (Success, Multi,
        /// Ellipses). It also fills _eOrb, which UpdateLimit and ResetLimit then iterate. Local
        /// placement values are written only while _fresh is true.
        /// </summary>
        void BuildLimit()
        {
            _groupD = Node("Bohr Limits", _view).transform;

            _dNucH = Ball(_groupD, "Hydrogen Nucleus", 0.45f, () => Lit("limit_h", Hex("e53950"), 0.82f, 0.04f, Hex("6b0016") * (0.6f * glowStrength))).transform;
            _dNucHe = Node("Helium Nucleus", _groupD).transform;
            // Each row holds x, y, z and a flag; a flag > 0.5 marks a neutron. Rows 1 and 2 are
            // neutrons, so the helium nucleus gets two protons and two neutrons.
            float[,] hp = { { .22f, 0, 0, 0 }, { -.22f, 0, 0, 1 }, { 0, .22f, .12f, 1 }, { 0, -.22f, -.12f, 0 } };
            for (int i = 0; i < 4; i++)
            {
                bool neutron = hp[i, 3] > .5f;
                // neutron is declared inside the loop, so each material lambda captures its own
                // value.
                var proton = Ball(_dNucHe, neutron ? "Neutron" : "Proton", 0.24f,
                    () => neutron ? Lit("neutron", Hex("9aa3b5"), 0.78f, 0.12f, Color.black)
                                  : Lit("proton", Hex("e53950"), 0.82f, 0.04f, Hex("3a0010") * glowStrength));

                if (_fresh)
                {
                    proton.transform.localPosition = new Vector3(hp[i, 0], hp[i, 1], hp[i, 2]);
                }
            }
            Glow(_groupD, Hex("ff6b81", 0.45f), 1.7f, "Glow");

            _dS = Node("Success", _groupD).transform;
            for (int n = 1; n <= 3; n++)
            {
                // Shell radii use DR, the same function UpdateSuccess uses, so the electron's
                // radius lands exactly on these rings.
                Ring(_dS, DR(n), DR(n), 0.025f, Hex("9fb3ff", 0.6f));
                var t = Label(_dS, "n = " + Bn(n), Hex("c9d6ff"), 0.7f, "Shell Label");

                if (_fresh)
                {
                    // 0.71 ≈ 1/√2 places each label at 45° on its ring. For n = 3 the label sits
                    // at x = z ≈ 2.56, raised 0.35.
                    t.transform.localPosition = new Vector3(DR(n) * 0.71f, 0.35f, DR(n) * 0.71f);
                }
            }
            _dSe = MakeElectron(_dS, "limit_s", 0.2f, 1f);

            _dM = Node("Multi", _groupD).transform;
            // Radius 2.6 matches the base radius UpdateMulti uses for both electrons.
            Ring(_dM, 2.6f, 2.6f, 0.025f, Hex("9fb3ff", 0.6f));
            _me1 = MakeElectron(_dM, "limit_m1", 0.2f, 0.9f);
            _me2 = MakeElectron(_dM, "limit_m2", 0.2f, 0.9f);
            var line = Node("Repulsion", _dM);

            if (_fresh)
            {
                // Local space is required because UpdateMulti writes positions local to the Multi
                // group.
                _repel = Get<LineRenderer>(line); _repel.useWorldSpace = false; _repel.sharedMaterial = LineMat; _repel.startColor = _repel.endColor = Hex("ff6b6b", .8f);
                _repel.alignment = LineAlignment.View; _repel.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; _repel.receiveShadows = false;
            }
            else
            {
                _repel = Get<LineRenderer>(line);
            }

            // The line always needs exactly two points (one per electron). Its base width of 0.03
            // is recorded alongside it in _widths.
            _repel.positionCount = 2; _widths.Add(new KeyValuePair<Component, float>(_repel, 0.03f));
            _qMark = Label(_dM, "?", Hex("ffd43b"), 2.2f, "Question Mark").transform;
            var l2 = Label(_dM, "ইলেকট্রন ↔ ইলেকট্রন বিকর্ষণ", Hex("ff8787"), 0.85f, "Repulsion Label");
            if (_fresh)
            {
                l2.transform.localPosition = new Vector3(0, -1.5f, 0);
            }

            // Ellipse: x = EllA·(cosθ − e), y = b·sinθ.
            _dE = Node("Ellipses", _groupD).transform;
            // Eccentricity per orbit: 0 is a circle, and 0.6 and 0.85 are increasingly stretched
            // ellipses.
            float[] eE = { 0f, 0.6f, 0.85f };
            string[] eCol = { "74c0fc", "ff922b", "b197fc" };

            // eRx holds each orbit's yaw about Y and eTlt its tilt about X, both in radians; the
            // conversion happens below.
            float[] eRx = { 0f, 2.1f, EllA }, eTlt = { 0f, .35f, -.35f }; string[] eCap = { "বৃত্তাকার (বোর)", "উপবৃত্তাকার", "উপবৃত্তাকার" };
            for (int k = 0; k < 3; k++)
            {
                var pl = Node("Orbit " + (k + 1), _dE).transform;
                if (_fresh)
                {
                    pl.localRotation = Quaternion.AngleAxis(eTlt[k] * Mathf.Rad2Deg, Vector3.right) * Quaternion.AngleAxis(eRx[k] * Mathf.Rad2Deg, Vector3.up);
                }

                // Semi-minor axis b = a·√(1 − e²): e = 0.6 gives 0.8·EllA, and e = 0.85 gives
                // about 0.527·EllA.
                float e = eE[k], bb = EllA * Mathf.Sqrt(1 - e * e); var col = Hex(eCol[k]);
                var path = Node("Path", pl).transform;

                if (_fresh)
                {
                    // Shifting the ring centre to −EllA·e puts one focus at the origin where the
                    // nucleus sits. This matches the electron formula x = EllA·(cos E − e).
                    path.localPosition = new Vector3(-EllA * e, 0, 0);
                }

                Ring(path, EllA, bb, 0.03f, new Color(col.r, col.g, col.b, 0.85f));
                // Copy of k, so each material lambda keys on its own orbit index.
                int kk = k;
                var el = Ball(pl, "Electron", 0.2f, () => Lit("limit_e" + kk, col, 0.85f, 0.05f, col * 0.35f)).transform;
                var l3 = Label(pl, eCap[k], col, 0.8f, "Orbit Label");

                if (_fresh)
                {
                    // Places the label just beyond the far end of the ellipse, at x = −EllA·(1 +
                    // e) minus 0.2.
                    l3.transform.localPosition = new Vector3(-EllA * (1 + e) - 0.2f, 0.55f, 0);
                }

                // The starting mean anomaly k·2 rad staggers the three electrons; w = 0.75 rad/s
                // is how fast the mean anomaly advances.
                _eOrb.Add(new EllipseOrbit { e = e, b = bb, el = el, m = k * 2f, w = 0.75f });

            }

        }
        #endregion

        /// <summary>
        /// Destroys any photons in flight and puts the electron idle on shell 3. It restores each
        /// ellipse's starting anomaly, selects view 0, and zeroes the slider without notifying
        /// listeners, which is why DrawFS is called explicitly.
        /// </summary>
        void ResetLimit()
        {
            Kill(ref _dsIn);
            Kill(ref _dsOut);
            _dsN = 3; _dsFrom = _dsTo = 3; _dsR = DR(3); _dsAng = 0; _dsT = 0; _dsState = BState.Idle; _dTime = 0;
            for (int k = 0; k < _eOrb.Count; k++)
            {
                _eOrb[k].m = k * 2f;
            }

            SetDView(0); if (_fsSlider) _fsSlider.SetValueWithoutNotify(0); DrawFS();
        }
        /// <summary>
        /// v indexes the caption arrays and _dBtns, so it must be 0, 1 or 2. View 1 swaps the
        /// hydrogen nucleus for helium; views 0 and 2 show hydrogen. Camera goals and the badge are
        /// updated only in Limit mode.
        /// </summary>
        void SetDView(int v)
        {
            _dView = v;

            if (_dS)
            {
                _dS.gameObject.SetActive(v == 0);
            }

            if (_dM)
            {
                _dM.gameObject.SetActive(v == 1);
            }

            if (_dE)
            {
                _dE.gameObject.SetActive(v == 2);
            }

            if (_dNucH)
            {
                _dNucH.gameObject.SetActive(v != 1);
            }

            if (_dNucHe)
            {
                _dNucHe.gameObject.SetActive(v == 1);
            }

            for (int i = 0; i < _dBtns.Count; i++)
            {
                SetPillOn(_dBtns[i], i == v);
            }

            SetText(_dCapT, AtomicModelContent.LimitCapTitles[v]); SetText(_dCap, AtomicModelContent.LimitCaps[v]);

            if (_mode != Mode.Limit)
            {
                return;
            }

            // The view change is applied to the camera targets only while this mode is active.
            SetLimitGoals(); UpdateBadge();
        }

        void SetLimitGoals()
        {
            var d = LimitCams[_dView];

            // The LimitCams entry is a camera offset: tilt is its elevation from atan2(y, z), and
            // zoom scales inversely with its length. For d = (0, 3, 4) the tilt is about 36.87°
            // and the zoom is RefDistance / 5.
            _tiltGoal = Mathf.Atan2(d.y, d.z) * Mathf.Rad2Deg; _zoomGoal = RefDistance / d.magnitude;
        }

        void UpdateLimit(float dt)
        {
            // Accumulates even in views 0 and 2; UpdateMulti derives its whole motion from this
            // value.
            _dTime += dt;

            if (_dView == 0)
            {
                UpdateSuccess(dt);
            }
            else if (_dView == 1)
            {
                UpdateMulti();
            }
            else
            {
                foreach (var o in _eOrb)
                {
                    // Advances the mean anomaly M at the orbit's constant rate, so the motion
                    // obeys Kepler's second law.
                    o.m += dt * o.w;
                    float E = o.m;

                    // Eight Newton steps on E − e·sin E = M, starting from E = M. For e = 0.6 and
                    // M = 1, the first step gives E ≈ 1 + 0.505/0.676 ≈ 1.747. For e = 0 the step
                    // yields E = M at once.
                    for (int i = 0; i < 8; i++)
                    {
                        E -= (E - o.e * Mathf.Sin(E) - o.m) / (1f - o.e * Mathf.Cos(E));
                    }

                    if (o.el)
                    {
                        // Position relative to the focus: x = a(cos E − e), z = b·sin E, with the
                        // ellipse lying in the orbit plane's XZ.
                        o.el.localPosition = new Vector3(EllA * (Mathf.Cos(E) - o.e), 0, o.b * Mathf.Sin(E));
                    }
                }
            }
        }

        /// <summary>
        /// Runs a three-state cycle. Idle lasts 1.8 s, then either a Jump from n = 3 down to 2
        /// (emitting a photon) or an Absorb that flies a photon in and then Jumps from 2 up to 3.
        /// The angular speed of 1.7/n rad/s makes outer shells slower.
        /// </summary>
        void UpdateSuccess(float dt)
        {
            _dsAng += dt * 1.7f / _dsN; _dsT += dt;
            var col = Hex("ff3b3b");

            // Waiting for _dsOut to be null holds the next cycle until the emitted photon has
            // expired.
            if (_dsState == BState.Idle && _dsT > 1.8f && _dsOut == null)
            {
                _dsT = 0;

                if (_dsN == 3)
                {
                    _dsState = BState.Jump; _dsFrom = 3; _dsTo = 2;
                }
                else
                {
                    _dsState = BState.Absorb; _dsFrom = 2; _dsTo = 3;
                    // slow incoming photon: comes on its own from outside, hits the electron, absorbed
                    var dir = new Vector3(Mathf.Cos(_dsAng + .6f), 0, Mathf.Sin(_dsAng + .6f));

                    _dsStart = dir * 10f; _dsIn = MakePhoton(_dS, col, 1.0f);
                    _dsIn.root.localPosition = _dsStart;
                    Orient(_dsIn, dir);
                }
            }
            if (_dsState == BState.Absorb)
            {
                // The photon's flight takes 1 s. Its target is recomputed every frame from the
                // electron's current angle, so the photon homes in on a moving electron.
                float f = Mathf.Min(_dsT / 1.0f, 1f);
                var target = new Vector3(_dsR * Mathf.Cos(_dsAng), 0, _dsR * Mathf.Sin(_dsAng));

                if (_dsIn != null && _dsIn.root)
                {
                    _dsIn.root.localPosition = Vector3.Lerp(_dsStart, target, f);
                    Orient(_dsIn, (target - _dsStart).normalized);
                }
                if (f >= 1f)
                {
                    // Absorption ends the flight and starts the upward jump immediately, with the
                    // timer restarted.
                    Kill(ref _dsIn); _dsState = BState.Jump; _dsT = 0;
                }
            }
            else if (_dsState == BState.Jump)
            {
                float f = Mathf.Min(_dsT / 0.8f, 1f);
                // At f = 0.25 the ease gives 0.125; at f = 0.75 it gives 1 − 0.5²/2 = 0.875.
                float e = f < .5f ? 2 * f * f : 1 - Mathf.Pow(-2 * f + 2, 2) / 2;// easeInOutQuad
                // Interpolates between shell radii; going from 3 to 2 at an ease of 0.5 gives 3.6
                // + (2.3 − 3.6)·0.5 = 2.95.
                _dsR = DR(_dsFrom) + (DR(_dsTo) - DR(_dsFrom)) * e;

                if (f >= 1f)
                {
                    _dsN = _dsTo; _dsR = DR(_dsN); _dsState = BState.Idle; _dsT = 0;

                    // Only a downward jump emits a photon; the upward jump already consumed one.
                    if (_dsTo < _dsFrom)
                    {
                        // Emission: a photon leaves the electron and heads outward.
                        var dir = new Vector3(Mathf.Cos(_dsAng), 0, Mathf.Sin(_dsAng)); _dsOut = MakePhoton(_dS, col, 1.0f);
                        // Starts at the electron and moves radially at 5 units/s; it is removed
                        // after 2.2 s, roughly 11 units out.
                        _dsOut.root.localPosition = dir * _dsR;
                        _dsOut.dir = dir;
                        Orient(_dsOut, dir);
                    }
                }
            }

            if (_dsOut != null)// outgoing photon — moves outward until it expires
            {
                _dsOut.life += dt; if (_dsOut.root)
                {
                    _dsOut.root.localPosition += _dsOut.dir * (dt * 5f);
                }

                if (_dsOut.life > 2.2f)
                {
                    Kill(ref _dsOut);
                }
            }

            if (_dSe != null)
            {
                // Written every frame from the current radius and angle, so the jump and the orbit
                // combine into one path.
                _dSe.root.localPosition = new Vector3(_dsR * Mathf.Cos(_dsAng), 0, _dsR * Mathf.Sin(_dsAng));
            }
        }

        /// <summary>
        /// Stateless animation computed from _dTime alone. The second electron sits about π behind
        /// the first with a ±0.55 rad wobble. The two radii swing 2.6 ± 0.4 in antiphase, and the
        /// heights are mirrored.
        /// </summary>
        void UpdateMulti()
        {
            float t = _dTime;
            float a = t * 1.1f;
            float b = a + Mathf.PI + .55f * Mathf.Sin(t * 1.7f);
            float dr = .4f * Mathf.Sin(t * 2.3f);
            var p1 = new Vector3((2.6f + dr) * Mathf.Cos(a), .35f * Mathf.Sin(t * 1.9f), (2.6f + dr) * Mathf.Sin(a));
            var p2 = new Vector3((2.6f - dr) * Mathf.Cos(b), -.35f * Mathf.Sin(t * 1.9f), (2.6f - dr) * Mathf.Sin(b));

            if (_me1 != null)
            {
                _me1.root.localPosition = p1;
            }

            if (_me2 != null)
            {
                _me2.root.localPosition = p2;
            }

            if (_repel)
            {
                _repel.SetPosition(0, p1); _repel.SetPosition(1, p2);
                // Alpha pulses between 0.05 and 0.85 with a period of about 1.05 s.
                var rc = Hex("ff6b6b", Mathf.Clamp01(.45f + .4f * Mathf.Sin(t * 6f)));
                _repel.startColor = _repel.endColor = rc;
            }

            if (_qMark)
            {
                // The question mark bobs between heights 1.55 and 1.85.
                _qMark.localPosition = new Vector3(0, 1.7f + .15f * Mathf.Sin(t * 2f), 0);
            }
        }

        /// <summary>
        /// The pills are added in view order, so each index in _dBtns equals the view it selects,
        /// which SetDView relies on for highlighting. The captions start on view 0's text.
        /// </summary>
        void BuildLimitInput(Transform content)
        {
            var root = VBox(content, 10, "Column"); Section(root, "দেখাও");
            var row = Flow(root, 8, 8);

            for (int i = 0; i < 3; i++)
            {
                int v = i;
                // v is a per-iteration copy, so each button selects its own view rather than the
                // final loop value.
                _dBtns.Add(MakePill(row, AtomicModelContent.LimitViews[i], 1, () => SetDView(v), 17f));
            }
            Rule(root, new Color(1, 1, 1, .1f));
            var cap = VBox(root, 2, "Column");
            _dCapT = Txt(cap, AtomicModelContent.LimitCapTitles[0], 15, Fade(CStageInk, .62f), FontStyles.Normal, TextAlignmentOptions.TopLeft, "Label");
            _dCap = Txt(cap, AtomicModelContent.LimitCaps[0], 18, CStageInk, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Value");
            _limitCtrl = root.gameObject;
        }

        /// <summary>
        /// Builds the explanation pane: a success table, a limitations list with shortcut pills to
        /// views 1 and 2, and the fine-spectrum demo. In that demo every slider change calls
        /// DrawFS.
        /// </summary>
        void BuildLimitPane(Transform content)
        {
            var root = VBox(content, 12, "Column"); _limitPane = root.gameObject;

            var ok = Block(root, false);
            Eyebrow(ok, "বোরের পরমাণু মডেলের সাফল্য"); H2(ok, "");
            // SuccessRows columns are title, Rutherford text and Bohr text; a rule is inserted
            // between rows but not before the first.
            for (int i = 0; i < AtomicModelContent.SuccessRows.GetLength(0); i++)
            {
                if (i > 0)
                {
                    Rule(ok, CLine);
                }

                // Colours are turned into hex RGB for TextMeshPro rich-text color tags.
                Txt(ok, "<b>" + AtomicModelContent.SuccessRows[i, 0] + "</b>", 16, CInk, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Row Title"); Txt(ok, "রাদারফোর্ড মডেল: <color=#" + ColorUtility.ToHtmlStringRGB(CBad) + ">" + AtomicModelContent.SuccessRows[i, 1] + "</color>", 15, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Rutherford");
                Txt(ok, "বোর মডেল: <color=#" + ColorUtility.ToHtmlStringRGB(CGood) + ">" + AtomicModelContent.SuccessRows[i, 2] + "</color>", 15, CInk, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Bohr");
            }

            var lim = Block(root, false);
            Eyebrow(lim, "বোরের পরমাণু মডেলের সীমাবদ্ধতা"); H2(lim, ""); Points(lim, AtomicModelContent.BohrLimitPoints, true);
            var fb = Flow(lim, 8, 8); MakePill(fb, "(a) 3D-তে দেখো", 1, () => SetDView(1), 15f); MakePill(fb, "(c) 3D-তে দেখো", 1, () => SetDView(2), 15f);

            // spectrum
            var hand = Block(root, false);
            Eyebrow(hand, "হাতে-কলমে · সীমাবদ্ধতা (b)"); H2(hand, "");
            _fsRt = UiRect("Fine Spectrum", hand);
            bool fsFresh = _fresh;
            var fsLe = Get<LayoutElement>(_fsRt.gameObject); var fsRw = Get<RawImage>(_fsRt.gameObject);

            if (fsFresh)
            {
                fsLe.preferredHeight = 76; fsLe.minHeight = 76; fsRw.raycastTarget = false;
            }

            _fsTex = Own(new Texture2D(680, FsH, TextureFormat.RGBA32, false)); _fsTex.wrapMode = TextureWrapMode.Clamp; _fsTex.filterMode = FilterMode.Bilinear; _fsTex.name = "AtomFineSpectrum";
            // The pixel buffer matches the texture size exactly (680 × FsH).
            _fsPx = new Color[680 * FsH]; fsRw.texture = _fsTex;
            var an = HBox(hand, 0, TextAnchor.UpperLeft, "Axis"); if (_fresh) an.GetComponent<HorizontalLayoutGroup>().childForceExpandWidth = true;
            _fsLo = Txt(an, "", 13, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Low"); if (_fresh) Flex(_fsLo.gameObject); _fsMid = Txt(an, "", 13, CMuted, FontStyles.Normal, TextAlignmentOptions.Top, "Range"); if (_fresh) Flex(_fsMid.gameObject); _fsHi = Txt(an, "", 13, CMuted, FontStyles.Normal, TextAlignmentOptions.TopRight, "High"); if (_fresh) Flex(_fsHi.gameObject);
            var end = HBox(hand, 0, TextAnchor.UpperLeft, "Ends"); if (_fresh) end.GetComponent<HorizontalLayoutGroup>().childForceExpandWidth = true;
            var l1 = Txt(end, "সাধারণ যন্ত্র", 14, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Low"); if (_fresh) Flex(l1.gameObject);
            var l2 = Txt(end, "শক্তিশালী যন্ত্র", 14, CMuted, FontStyles.Normal, TextAlignmentOptions.TopRight, "High"); if (_fresh) Flex(l2.gameObject);
            // The discard parameter ignores the slider value here; the redraw reads its state
            // elsewhere.
            _fsSlider = MakeSlider(hand); _fsSlider.onValueChanged.AddListener(_ => DrawFS());
            _fsStat = Txt(hand, AtomicModelContent.FsStats[0], 16, CAccent, FontStyles.Bold, TextAlignmentOptions.TopLeft, "Status");
            Txt(hand, "স্লাইডার ডানে টানলে হাইড্রোজেনের লাল রেখার (৬৫৬.২৮ nm) চারপাশ বড় হয়ে দেখা যায়। এখানকার ক্ষুদ্র রেখাগুলোর মধ্যে ফাঁক মাত্র প্রায় ০.০১৪ nm। ছোট রেখাগুলোর অবস্থান ও উজ্জ্বলতা বোঝানোর জন্য আনুমানিক।", 15, CMuted, FontStyles.Normal, TextAlignmentOptions.TopLeft, "Note");
            Examples(root, AtomicModelContent.LimitExamples); Teacher(root, "প্রথমে \"সাফল্য: হাইড্রোজেন\" দেখিয়ে আগের ট্যাবের সাথে মিলিয়ে নিন। তারপর \"একাধিক ইলেকট্রন\" দেখিয়ে জিজ্ঞেস করুন: দুটো ইলেকট্রন কি একে অপরকে টানে, নাকি ঠেলে? ক্লাসে স্লাইডারটা একজন শিক্ষার্থীকে দিয়ে আস্তে আস্তে টানান। একটা রেখা ভেঙে কয়েকটা হওয়ার মুহূর্তটা সবাই একসাথে দেখুক।");
        }

        /// <summary>
        /// Builds the standard Unity slider hierarchy: Background, Fill Area/Fill and Handle Slide
        /// Area/Handle. _fresh is read right after each UiRect call, so each part's layout is
        /// applied only when that part's flag was set.
        /// </summary>
        Slider MakeSlider(Transform parent)
        {
            var go = UiRect("Slider", parent);
            bool slFresh = _fresh;

            var sl = Get<Slider>(go.gameObject);
            var le = Get<LayoutElement>(go.gameObject);
            var bg = UiRect("Background", go);
            bool bgFresh = _fresh;
            var bgI = Get<Image>(bg.gameObject);
            var fillA = UiRect("Fill Area", go);
            bool fillAFresh = _fresh;
            var fill = UiRect("Fill", fillA);
            bool fillFresh = _fresh;
            var fillI = Get<Image>(fill.gameObject);
            var handleA = UiRect("Handle Slide Area", go);
            bool handleAFresh = _fresh;
            var handle = UiRect("Handle", handleA);
            bool handleFresh = _fresh;
            var handleI = Get<Image>(handle.gameObject);

            if (bgFresh)
            {
                bg.anchorMin = new Vector2(0, .5f); bg.anchorMax = new Vector2(1, .5f); bg.sizeDelta = new Vector2(0, 8); bgI.sprite = Round; bgI.type = Image.Type.Sliced; bgI.pixelsPerUnitMultiplier = 8f; bgI.color = CLine;
            }

            if (fillAFresh)
            {
                // The −16 width pairs with the 8-unit side insets given to the handle area below,
                // keeping the fill's end under the handle.
                fillA.anchorMin = new Vector2(0, .5f); fillA.anchorMax = new Vector2(1, .5f); fillA.sizeDelta = new Vector2(-16, 8);
            }

            if (fillFresh)
            {
                fill.sizeDelta = Vector2.zero; fillI.sprite = Round; fillI.type = Image.Type.Sliced; fillI.pixelsPerUnitMultiplier = 8f; fillI.color = CAccent;
            }

            if (handleAFresh)
            {
                Stretch(handleA, 8, 0, 8, 0);
            }

            if (handleFresh)
            {
                handle.sizeDelta = new Vector2(22, 0); handleI.sprite = Round; handleI.color = Color.white;
            }

            if (slFresh)
            {
                // A continuous range from 0 to 100 starting at 0, matching the zero that
                // ResetLimit restores.
                le.preferredHeight = 30; le.minHeight = 30; sl.fillRect = fill; sl.handleRect = handle; sl.targetGraphic = handleI; sl.direction = Slider.Direction.LeftToRight; sl.minValue = 0; sl.maxValue = 100; sl.wholeNumbers = false; sl.value = 0;
            }

            return sl;
        }

        static string FmtNm(float x, float w)
        {
            // The number of decimals shrinks as span w narrows: above 60 it is 0, above 3 it is 1,
            // above 0.3 it is 2, above 0.03 it is 3, and otherwise 4. For w = 0.5, x is passed
            // with 2 decimals.
            int d = w > 60f ? 0 : (w > 3f ? 1 : (w > .3f ? 2 : (w > .03f ? 3 : 4)));
            return F(x, d) + " nm";
        }
    }
}
