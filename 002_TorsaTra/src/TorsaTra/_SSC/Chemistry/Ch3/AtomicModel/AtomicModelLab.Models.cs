/*
 * Builds and animates three atom demos: a Rutherford atom with tilted elliptical orbits that can
 * switch to a solar-system look, a Maxwell spiral where an electron shrinks its orbit while
 * shedding photons until it reaches the nucleus, and a Bohr atom whose electron jumps between five
 * shells, absorbing or emitting photons coloured by wavelength. SetMode shows one group at a time,
 * sets tilt and zoom goals and refreshes the badge. Build methods create the scene objects, Reset
 * methods restore state, and the per-frame Update methods advance timers and positions. The
 * _realScale flag feeds Rad, ring building, label placement and zoom together, so toggling it
 * rebuilds the rings before radii are read again. FitToFreeArea turns the screen area left free by
 * the UI into the _fit scale.
 */
#pragma warning disable 219
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaTra._SSC.Chemistry.Ch3.AtomicModel
{
    public partial class AtomicModelLab : MonoBehaviour
    {
        void FitToFreeArea(Camera cam)
        {
            var ct = cam.transform;
            Vector3 pivot = _stage.parent ? _stage.parent.position : transform.position;
            // Depth of the pivot along the camera's view axis, floored at 0.05 so the later
            // divisions and products never hit zero or go negative when the pivot is behind the
            // camera.
            float dist = Mathf.Max(0.05f, Vector3.Dot(pivot - ct.position, ct.forward));
            Vector3 fwd = ct.forward;
            // Pitch is asin(-forward.y) in degrees, so a camera looking 30° downward has forward.y
            // = -0.5 and gives 30°; with tilting off the pitch is zero.
            _camPitch = tiltTowardCamera ? Mathf.Asin(Mathf.Clamp(-fwd.y, -1f, 1f)) * Mathf.Rad2Deg : 0f;

            Rect pr = cam.pixelRect;
            float L = pr.xMin, R = pr.xMax, B = pr.yMin, T = pr.yMax;
            // Canvas layout is flushed first so the free rectangle is read from current UI sizes
            // rather than last frame's.
            Canvas.ForceUpdateCanvases();
            // The whole camera pixel rect is the fallback; a free rect, when reported, narrows the
            // four bounds to the space the panels leave open.
            if (Ch3Layout.FreeRect(_mid, out var fr)) { L = fr.xMin; R = fr.xMax; B = fr.yMin; T = fr.yMax; }
            // Each free extent is floored at 50 pixels so a collapsed area still yields a usable
            // scale.
            float freeW = Mathf.Max(50f, R - L), freeH = Mathf.Max(50f, T - B);
            // Perspective gives tan(fov/2), the half-height seen at unit distance; orthographic
            // gives size/dist, so the next line's dist times this equals orthographicSize in both
            // cases.
            float worldPerPx = cam.orthographic ? cam.orthographicSize / dist : Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
            // World units per pixel at the pivot's depth. Example: fov 60, dist 10, pixel height
            // 1000 gives 10 × 0.577 / 500 ≈ 0.0115.
            float nearPerPx = dist * worldPerPx / (pr.height * 0.5f);
            float halfS = RefDistance * Mathf.Tan(Mathf.PI / 8f);
            // The scale is the smaller of the height fit and a width fit that assumes a 4:3 stage,
            // then shrunk by 0.86 to leave a margin. With freeH 600 and the 0.0115 above, the
            // height fit has 3.46 world units of half-height to fill.
            _fit = Mathf.Min(freeH * 0.5f * nearPerPx / halfS, freeW * 0.5f * nearPerPx / (halfS * 4f / 3f)) * 0.86f;
        }

        void SetMode(Mode m, bool snap)
        {
            _mode = m;
            // Exactly one content group is active per mode; the fourth group is optional and only
            // toggled when assigned.
            _groupA.gameObject.SetActive(m == Mode.Ruth);
            _groupB.gameObject.SetActive(m == Mode.Fall);
            _groupC.gameObject.SetActive(m == Mode.Bohr);
            if (_groupD) _groupD.gameObject.SetActive(m == Mode.Limit);
            switch (m)
            {
                case Mode.Ruth: _tiltGoal = 21f; _zoomGoal = 0.97631013f; break;
                case Mode.Fall: _tiltGoal = 54f; _zoomGoal = 1.0f; break;
                case Mode.Limit: SetLimitGoals(); break;
                // Bohr falls here; its zoom goal matches the values ToggleReal sets, so switching
                // scale and re-entering the mode agree.
                default: _tiltGoal = 45f; _zoomGoal = _realScale ? 0.28936172f : 1.0126582f; break;
            }
            ShowModeUI((int)m);
            UpdateBadge();
            ShowFlash(m == Mode.Fall && _fallDone);
            // Snapping applies the stage with zero elapsed time so tilt and zoom land on their
            // goals at once instead of easing.
            if (snap) ApplyStage(0f, true);
        }

        // ---- mode badge ----
        void UpdateBadge()
        {
            string badge;
            switch (_mode)
            {
                case Mode.Ruth:
                    badge = _solar ? "সৌরজগৎ (তুলনা)" : "কার্বন পরমাণু";
                    break;
                case Mode.Fall:
                    badge = "ম্যাক্সওয়েলের তত্ত্ব মানলে";
                    break;
                case Mode.Limit:
                    // The badge for the limit view is looked up by the current view index, so that
                    // index must stay within the badge array.
                    badge = AtomicModelContent.LimitBadges[_dView];
                    break;
                default:
                    badge = _realScale ? "ব্যাসার্ধ ১ : ৪ : ৯ : ১৬ : ২৫ · আসল অনুপাত" : "হাইড্রোজেন পরমাণু · ছবি স্কেলে নয়";
                    break;
            }
            SetText(_badge, badge);
        }

        // ---------------- A: Rutherford atom ----------------
        void BuildRuth()
        {
            _nucleus = Node("Nucleus", _groupA, true).transform;
            for (int i = 0; i < 12; i++)
            {
                // Nucleons alternate: even indices are protons and odd ones neutrons, giving six
                // of each among the twelve.
                bool neut = i % 2 == 1;
                var o = this.Ball(_nucleus, neut ? "Neutron" : "Proton", 0.24f, () => neut
                    ? Lit("neutron", Hex("9aa3b5"), 0.78f, 0.12f, Color.black)
                    : Lit("proton", Hex("e53950"), 0.82f, 0.04f, Hex("3a0010") * glowStrength), true);
                // Only freshly built nuclei are laid out; index 0 keeps its default local position
                // at the centre.
                if (_fresh && i != 0)
                {
                    // Fibonacci-sphere layout: th spreads the twelve points over equal bands of
                    // cos(latitude) and ph steps longitude by 2π times the golden ratio, so
                    // neighbours do not line up in columns before scaling to radius 0.38.
                    float th = Mathf.Acos(1f - 2f * (i + 0.5f) / 12f);
                    float ph = Mathf.PI * (1f + Mathf.Sqrt(5f)) * i;
                    o.transform.localPosition = 0.38f * new Vector3(Mathf.Sin(th) * Mathf.Cos(ph), Mathf.Cos(th), Mathf.Sin(th) * Mathf.Sin(ph));
                }
            }
            _sun = this.Ball(_groupA, "Sun", 1.1f, () => Lit("sun", Hex("ffb300"), 0.3f, 0f, Hex("ff8f00") * (1.2f * glowStrength)), true).transform;
            _sunGlow = Glow(_groupA, Hex("ffc046"), 4.5f, "Sun Glow");
            Glow(_sunGlow, Hex("fff1c1"), 0.5f, "Glow");
            Glow(_nucleus, Hex("ff7a8a", 0.32f), 2.2f, "Glow");
            _nucLabel = Label(_groupA, "নিউক্লিয়াস", Hex("ffb4c4"), 0.8f, "Nucleus Label");
            if (_fresh) _nucLabel.transform.localPosition = new Vector3(0f, 1.25f, 0f);

            Color[] orbCols = { Hex("5ee7ff", 0.9f), Hex("6fa8ff", 0.9f), Hex("b48cff", 0.9f) };
            for (int k = 0; k < 3; k++)
            {
                var g = Node("Orbit " + (k + 1), _groupA, true).transform;
                // Each orbit plane is tilted 54.43° about x, then turned k × 60° about y, giving
                // three planes at 0°, 60° and 120°.
                if (_fresh) g.localRotation = Quaternion.AngleAxis(54.430992f, Vector3.right) * Quaternion.AngleAxis(k * 60f, Vector3.up);
                // Orbits differ slightly: semi-major axes 4.4, 4.55, 4.7 and speeds 0.9, 1.08,
                // 1.26, with phase k offsetting their start angles.
                var o = new Orbit { group = g, a = 4.4f + k * 0.15f, b = 1.9f, speed = 0.9f + k * 0.18f, phase = k };
                Ring(g, o.a, o.b, 0.009f, orbCols[k], 0f, 0f);
                // Electron names combine orbit and slot, such as "r01" for the second electron of
                // the first orbit.
                for (int e = 0; e < 2; e++) o.electrons.Add(MakeElectron(g, "r" + k + e, 0.20f, 0.9f, true));
                _orbits.Add(o);
            }
            _eLabel = Label(_groupA, "ইলেকট্রন", Hex("a5d8ff"), 0.75f, "Electron Label");
        }

        void SetSolar(bool v)
        {
            _solar = v;
            if (_nucleus) _nucleus.gameObject.SetActive(!v);
            if (_sun) _sun.gameObject.SetActive(v);
            if (_sunGlow) _sunGlow.gameObject.SetActive(v);
            SetLabel(_nucLabel, v ? "সূর্য" : "নিউক্লিয়াস", v ? Hex("ffd54f") : Hex("ffb4c4"));
            SetLabel(_eLabel, v ? "গ্রহ" : "ইলেকট্রন", v ? Hex("c5e1a5") : Hex("a5d8ff"));
            // Running index across all orbits, so the six electrons each take the next planet
            // colour, wrapping when the colour table runs out.
            int pi = 0;
            foreach (var o in _orbits)
                foreach (var e in o.electrons)
                {
                    // Planets are drawn 1.9 times larger than electrons.
                    e.root.localScale = Vector3.one * (v ? 1.9f : 1f);
                    SetColor(e.mat, v ? PlanetCols[pi % PlanetCols.Length] : e.baseColor);
                    // No self-lighting on a planet.
                    SetEmission(e.mat, v ? Color.black : e.baseEmission);
                    if (e.glow) e.glow.gameObject.SetActive(!v);
                    if (e.core) e.core.gameObject.SetActive(!v);
                    // Trails show only in atom view and only while trails are switched on.
                    ShowTrail(e, !v && _trailsOn);
                    pi++;
                }
            SetPillOn(_rAtom, !v);
            SetPillOn(_rSolar, v);
            UpdateBadge();
        }

        void UpdateRuth(float dt)
        {
            // Pausing freezes only the orbit clock; the nucleus and stage spin below keep turning.
            if (!_ruthPaused) _ruthT += dt;
            foreach (var o in _orbits)
                for (int i = 0; i < o.electrons.Count; i++)
                {
                    // The two electrons on one orbit are π apart, so they always sit on opposite
                    // sides of the ellipse.
                    float ang = _ruthT * o.speed + o.phase + i * Mathf.PI;
                    o.electrons[i].root.localPosition = new Vector3(o.a * Mathf.Cos(ang), 0f, o.b * Mathf.Sin(ang));
                }
            if (_orbits.Count > 0 && _eLabel)
            {
                var t = _orbits[0].electrons[0].root;
                // The label follows the first electron of the first orbit; its world position is
                // brought into the group's local space and lifted 0.75 units.
                _eLabel.transform.localPosition = _groupA.InverseTransformPoint(t.position) + Vector3.up * 0.75f;
            }
            // 0.3 rad/s converted to degrees, about 17° per second.
            _nucleus.Rotate(0f, dt * 0.3f * Mathf.Rad2Deg, 0f, Space.Self);
            if (spinRutherford) _spin.Rotate(0f, 4.8f * dt, 0f, Space.Self);
        }

        // ---------------- B: the Maxwell spiral ----------------

        void BuildFall()
        {
            var nuc = this.Ball(_groupB, "Nucleus", 0.55f, () => Lit("collapse_nucleus", Hex("e53950"), 0.82f, 0.04f, Hex("6b0016") * (0.6f * glowStrength)), true);
            // While playing, the renderer's own material copy is taken so glow changes stay off
            // the shared asset; in edit mode the shared material is used.
            _bNucMat = Application.isPlaying ? nuc.material : nuc.sharedMaterial;
            // The starting emission is kept as the base that the glow multiplier scales in
            // UpdateFall and that ResetFall restores.
            _bNucBase = GetEmission(_bNucMat);
            var nt = nuc.transform;
            Glow(_groupB, Hex("ff6b81", 0.55f), 1.9f, "Glow");
            var plus = Label(_groupB, "+", Color.white, 1.2f, "Plus");
            FrontOf(plus.transform, nt);

            // The guide ring has radius 6, the same radius the falling electron starts from.
            Ring(_groupB, 6f, 6f, 0.025f, Hex("9fb3ff", 0.35f), 0.25f, 0.18f);
            _fe = MakeElectron(_groupB, "fall", 0.22f, 1f, false);
            _path = MakePath(_groupB, Hex("74c0fc", 0.75f));
            _widths.Add(new KeyValuePair<Component, float>(_path, 0.035f));
        }

        void ResetFall()
        {
            // Radius 6 and angle 0 put the electron back on the guide ring at (6, 0, 0), matching
            // the position set below.
            _fallRunning = false; _fallDone = false; _fallR = 6f; _fallAng = 0f; _emitT = 0f;
            _trailN = 0; if (_path) _path.positionCount = 0;
            // Photons still in flight are destroyed before the list is cleared so none are left
            // orphaned in the scene.
            foreach (var p in _fallPhotons) if (p.root) Zap(p.root.gameObject);
            _fallPhotons.Clear();
            if (_fe != null) { _fe.root.gameObject.SetActive(true); _fe.root.localPosition = new Vector3(6f, 0f, 0f); }
            // 0.6 is the resting glow level; UpdateFall divides by it, so this value makes the
            // emission multiplier exactly 1.
            _bNucGlow = 0.6f;
            SetEmission(_bNucMat, _bNucBase);
            ShowFlash(false);
            UpdateFallUI();
            SetPillOn(_fRun, true); SetPillDisabled(_fRun, false);
        }

        void UpdateFallUI()
        {
            // Percent of the starting radius, e.g. radius 3 gives 50.
            int pct = Mathf.Max(0, Mathf.RoundToInt(_fallR / 6f * 100f));
            SetText(_fR, Bn(pct) + "%");
            // Energy wording has three bands: above 70 %, above 35 %, and at or below 35 %; 50 %
            // falls in the middle band.
            SetText(_fE, _fallDone ? "শেষ" : pct > 70 ? "বেশি" : pct > 35 ? "কমছে" : "খুব কম");
            SetText(_fMsg, _fallDone ? "নিউক্লিয়াসে পড়ে গেছে!" : (_fallRunning ? "ঘুরতে ঘুরতে আলো ছেড়ে শক্তি হারাচ্ছে" : "ছেড়ে দেওয়ার অপেক্ষায়"));
        }

        void RunFall()
        {
            // A finished fall cannot be restarted here; ResetFall must run first.
            if (_fallDone) return;
            _fallRunning = true;
            SetPillDisabled(_fRun, true);
        }

        void UpdateFall(float dt)
        {
            if (_fallRunning && !_fallDone)
            {
                // Angular speed grows as the radius shrinks: 2.2 rad/s at radius 6, about 5.05 at
                // radius 3, with the radius floored at 0.5 to cap the speed.
                float speed = 2.2f * Mathf.Pow(6f / Mathf.Max(_fallR, 0.5f), 1.2f);
                _fallAng += speed * dt;
                // Inward drift slows with radius: 0.77 per second at radius 6, 0.275 at radius
                // 0.6.
                _fallR -= dt * 0.55f * (0.4f + _fallR / 6f);
                // The fall ends at radius 0.6, just outside the nucleus; the electron is hidden,
                // the flash shows and the nucleus glow jumps to 2.
                if (_fallR <= 0.6f)
                {
                    _fallR = 0.6f; _fallDone = true; _fallRunning = false;
                    _fe.root.gameObject.SetActive(false);
                    ShowFlash(true);
                    _bNucGlow = 2f;
                }
                var fp = new Vector3(_fallR * Mathf.Cos(_fallAng), 0f, _fallR * Mathf.Sin(_fallAng));
                _fe.root.localPosition = fp;
                AddTrail(fp);
                _emitT += dt;
                // A photon is released roughly every 0.35 s, pointing radially outward from the
                // electron's current position.
                if (_emitT > 0.35f)
                {
                    _emitT = 0f;
                    var p = MakePhoton(_groupB, Hex("ffe066"), 0.6f);
                    p.dir = fp.normalized;
                    p.root.localPosition = fp; Orient(p, p.dir);
                    _fallPhotons.Add(p);
                }
                UpdateFallUI();
            }
            // Photons are walked backwards so RemoveAt does not skip the next entry; this runs
            // even after the fall stops so leftover photons finish flying.
            for (int i = _fallPhotons.Count - 1; i >= 0; i--)
            {
                var p = _fallPhotons[i];
                p.life += dt;
                if (p.root) p.root.localPosition += p.dir * (dt * 5f);
                // Photons are dropped after 2.2 s at 5 units/s (about 11 units travelled), or at
                // once if their object was already destroyed.
                if (p.life > 2.2f || !p.root) { if (p.root) Zap(p.root.gameObject); _fallPhotons.RemoveAt(i); }
            }
            // After impact the glow fades 0.8 per second from 2 back to 0.6, taking 1.75 s.
            if (_fallDone) _bNucGlow = Mathf.Max(0.6f, _bNucGlow - dt * 0.8f);
            // Emission is the base scaled by glow/0.6 plus a red term once above 0.61; at glow 2
            // that is base × 3.33 plus red × 0.7, and at 0.6 just the base.
            SetEmission(_bNucMat, _bNucBase * (_bNucGlow / 0.6f) + (_bNucGlow > 0.61f ? Hex("ff4060") * ((_bNucGlow - 0.6f) * 0.5f) : Color.black));
        }

        void AddTrail(Vector3 p)
        {
            // The buffer fills up to TrailMax points; once full, every point shifts down one slot
            // and the newest goes in the last slot, so the line keeps the latest positions.
            if (_trailN < TrailMax) _trailPts[_trailN++] = p;
            else { System.Array.Copy(_trailPts, 1, _trailPts, 0, 899); _trailPts[899] = p; }
            _path.positionCount = _trailN; _path.SetPositions(_trailPts);
        }

        // ---------------- C: Bohr atom ----------------
        // Scaled: demonstrates the quantisation and the spectrum. Real-size:
        // radius grows as n^2.
        float Rad(int n) { return _realScale ? 0.85f * n * n : 0.6f + 1.15f * n; }
        /// <summary>
        /// Bohr energy in eV, -13.6/n²: n = 1 gives -13.6, n = 2 gives -3.4, n = 3 about -1.51.
        /// </summary>
        static float Ec(int n) { return -13.6f / (n * n); }

        void BuildBohr()
        {
            var nt = this.Ball(_groupC, "Nucleus", 0.5f, () => Lit("bohr_nucleus", Hex("e53950"), 0.82f, 0.04f, Hex("6b0016") * (0.6f * glowStrength)), true).transform;
            Glow(_groupC, Hex("ff6b81", 0.5f), 1.7f, "Glow");
            var plus = Label(_groupC, "+", Color.white, 1.2f, "Plus");
            FrontOf(plus.transform, nt);
            // Rings and shell labels live under this holder so BuildRings can replace them without
            // touching the nucleus or electron.
            _ringRoot = Node("Shells", _groupC, true).transform;
            _ce = MakeElectron(_groupC, "bohr", 0.22f, 1f, true);
        }

        // Shell labels sit beside each ring, turned 55° from the camera's right
        // toward its forward.
        void PlaceShellLabels()
        {
            var cam = Cam;
            if (!cam || !_groupC || !_groupC.gameObject.activeInHierarchy) return;
            // Camera axes are taken into the group's local frame and flattened onto its horizontal
            // plane, so labels stay level while the stage tilts.
            Vector3 refR = _groupC.InverseTransformDirection(cam.transform.right);
            Vector3 refF = _groupC.InverseTransformDirection(cam.transform.forward);
            refR.y = 0f; refF.y = 0f;
            // A camera looking straight along the group's up axis leaves no usable right vector;
            // labels then keep their last positions.
            if (refR.sqrMagnitude < 1e-5f) return;
            refR.Normalize();
            // If forward flattens to nothing, a horizontal vector perpendicular to the right axis
            // stands in for it.
            if (refF.sqrMagnitude < 1e-5f) refF = Vector3.Cross(refR, Vector3.up); else refF = refF.normalized;
            Vector3 dir = (refR * Mathf.Cos(55f * Mathf.Deg2Rad) + refF * Mathf.Sin(55f * Mathf.Deg2Rad)).normalized;
            for (int n = 0; n < _shellLabels.Count; n++)
            {
                var lb = _shellLabels[n];
                if (!lb) continue;
                // Label index n belongs to shell n + 1, so each label sits just past its own
                // ring's radius.
                float r = Rad(n + 1);
                lb.transform.localPosition = dir * (r + (_realScale ? 0.4f : 0.18f)) + Vector3.up * (_realScale ? 0.5f : 0.2f);
            }
        }

        void HighlightShell()
        {
            for (int i = 0; i < _shellRings.Count; i++)
                if (_shellRings[i])
                    _shellRings[i].sharedMaterial = RingMat((i + 1 == _bn) ? Hex("f06aa8", 0.9f) : Hex("9fb3ff", 0.55f));
        }

        void BuildRings()
        {
            // only children marked as not saved go
            for (int i = _ringRoot.childCount - 1; i >= 0; i--)
            {
                var ch = _ringRoot.GetChild(i).gameObject;
                if ((ch.hideFlags & HideFlags.DontSave) != 0)
                {
                    foreach (var mf in ch.GetComponentsInChildren<MeshFilter>(true))
                        if (mf.sharedMesh && _owned.Contains(mf.sharedMesh)) { _owned.Remove(mf.sharedMesh); Zap(mf.sharedMesh); }
                    Zap(ch);
                }
            }
            _shellRings.Clear(); _shellLabels.Clear();
            // Five shells, n = 1 to 5, whose radii follow the current scale; Shell is indexed by n
            // directly.
            for (int n = 1; n <= 5; n++)
            {
                float r = Rad(n);
                _shellRings.Add(Ring(_ringRoot, r, r, _realScale ? 0.05f : 0.025f, Hex("9fb3ff", 0.55f), 0f, 0f, false).GetComponent<MeshRenderer>());
                // In real scale the outer labels are enlarged to 2.2 to stay readable at the far
                // zoom, while n = 1 stays smaller at 1.3.
                var lbl = Label(_ringRoot, "n = " + Bn(n) + " (" + Shell[n] + ")", Hex("dbe4ff"), _realScale ? (n == 1 ? 1.3f : 2.2f) : 0.95f, "Label", false);
                // A left-middle pivot makes the text run outward from the point PlaceShellLabels
                // chooses.
                lbl.alignment = TextAlignmentOptions.MidlineLeft; lbl.rectTransform.pivot = new Vector2(0f, 0.5f);
                _shellLabels.Add(lbl);
            }
            HighlightShell();
        }

        void ResetBohr()
        {
            Kill(ref _inPhoton); Kill(ref _outPhoton);
            _bohrPaused = false; SetPillText(_bPause, "থামাও"); _auto = false; SetSwitch(_tAuto, false);
            // Real scale is cleared before BuildRings so the rebuilt rings and Rad(1) below use
            // the scaled radii.
            _realScale = false; SetSwitch(_tReal, false); SetPillText(_bReal, "আসল অনুপাতে দেখাও");
            if (_ringRoot) BuildRings();
            _bn = 1; _from = _to = 1; _br = Rad(1); _bang = 0f; _bt = 0f;
            // Clearing _ci leaves no colour from an earlier jump for a later emission.
            _bState = BState.Idle; _hasJump = false; _ci = default;
            _ceGlowK = 1f;
            _emitted.Clear();
            SetText(_bJump, "একটি শক্তিস্তরের বোতাম চাপো, ইলেকট্রন লাফ দেবে, আর এখানে হিসাব দেখাবে।");
            SetLevelUI();
            DrawLadder();
            DrawSpec();
        }

        void ToggleReal()
        {
            _realScale = !_realScale; SetSwitch(_tReal, _realScale);
            SetPillText(_bReal, _realScale ? "আসল অনুপাত (চালু)" : "আসল অনুপাতে দেখাও");
            // Only an idle electron is snapped to the new radius; mid-jump, UpdateBohr recomputes
            // it from Rad of both levels each frame, so it follows the new scale.
            BuildRings(); if (_bState == BState.Idle) _br = Rad(_bn); ShowTrail(_ce, true);
            if (_mode == Mode.Bohr) _zoomGoal = _realScale ? 0.28936172f : 1.0126582f;
            UpdateBadge();
        }

        /// <summary>
        /// Starting the timer at 1.5 makes the first automatic jump come about 0.1 s after auto is
        /// turned on and the atom is idle.
        /// </summary>
        void ToggleAuto() { _auto = !_auto; _autoT = 1.5f; SetSwitch(_tAuto, _auto); }
        void ToggleBohrPause() { _bohrPaused = !_bohrPaused; SetPillText(_bPause, _bohrPaused ? "চালাও" : "থামাও"); }
        void ToggleRuthPause() { _ruthPaused = !_ruthPaused; SetPillText(_rPause, _ruthPaused ? "চালাও" : "থামাও"); }

        /// <summary>
        /// A manual level choice switches auto mode off so it does not fight the user's pick.
        /// </summary>
        void LevelButton(int n) { _auto = false; SetSwitch(_tAuto, false); RequestJump(n); }

        void RequestJump(int to)
        {
            // Requests are ignored while a jump or absorption is under way, or when the target is
            // already the current level.
            if (_bState != BState.Idle || to == _bn) return;
            int from = _bn;
            bool up = to > from;
            float dE = Mathf.Abs(Ec(to) - Ec(from));
            // Wavelength in nm from hc ≈ 1239.84 eV·nm. Example 3 → 2: dE = 3.4 - 1.511 = 1.889
            // eV, λ ≈ 656 nm, which ColorFor names red.
            float lam = 1239.84f / dE;
            var ci = ColorFor(lam);
            _from = from; _to = to; _ci = ci; _bt = 0f; _hasJump = true;
            if (up)
            {
                _bState = BState.Absorb;
                // Upward jumps first fly a photon in from 11 units out, placed 0.6 rad ahead of
                // the electron's current angle.
                var dir = new Vector3(Mathf.Cos(_bang + 0.6f), 0f, Mathf.Sin(_bang + 0.6f));
                _pStart = dir * 11f;
                _inPhoton = MakePhoton(_groupC, ci.color, 1f);
                _inPhoton.root.localPosition = _pStart;
                Orient(_inPhoton, dir);
            }
            else _bState = BState.Jump;
            // Frequency c/λ with λ converted to metres; 656 nm gives about 4.57e14 Hz.
            double nu = 2.998e8 / (lam * 1e-9);
            var sb = new StringBuilder();
            sb.Append("<b>n = ").Append(Bn(from)).Append(" (").Append(Shell[from]).Append(") → n = ").Append(Bn(to)).Append(" (").Append(Shell[to]).Append(")</b> · ");
            sb.Append("<color=#").Append(ColorUtility.ToHtmlStringRGB(CAccent)).Append("><b>").Append(up ? "শক্তি শোষণ" : "শক্তি বিকিরণ").Append("</b></color>\n");
            sb.Append("শক্তির পার্থক্য E = ").Append(F(dE, 2)).Append(" eV = ").Append(Sci(dE * 1.602e-19, 2)).Append(" J\n");
            sb.Append("তরঙ্গদৈর্ঘ্য λ = hc/E = ").Append(F(lam, 0)).Append(" nm · কম্পাঙ্ক ν = c/λ = ").Append(Sci(nu, 2)).Append(" Hz\n");
            sb.Append("আলোর রং: <color=#").Append(ci.hex).Append("><b>").Append(ci.name).Append("</b></color>");
            string s = Series(to);
            // The series name is only added for emission, and only when the lower level is 1 to 4.
            if (!up && s != null) sb.Append(" · ").Append(s);
            SetText(_bJump, sb.ToString());
            DrawLadder();
        }

        static string Series(int to)
        {
            // The series is chosen by the lower level; level 5 has none and returns null.
            switch (to) { case 1: return "লাইম্যান সিরিজ"; case 2: return "বামার সিরিজ"; case 3: return "পাশেন সিরিজ"; case 4: return "ব্র্যাকেট সিরিজ"; }
            return null;
        }

        void EmitPhoton()
        {
            var dir = new Vector3(Mathf.Cos(_bang), 0f, Mathf.Sin(_bang));
            // Only one outgoing photon exists at a time; a previous one is removed before the new
            // one is made.
            Kill(ref _outPhoton);
            _outPhoton = MakePhoton(_groupC, _ci.color, 1f);
            // The photon starts on the electron's orbit at its current angle and heads radially
            // outward.
            _outPhoton.root.localPosition = dir * _br;
            _outPhoton.dir = dir; Orient(_outPhoton, dir);
            float lam = 1239.84f / Mathf.Abs(Ec(_to) - Ec(_from));
            // Every emission is recorded so the spectrum drawing can show all lines produced so
            // far.
            _emitted.Add(new Emitted { lam = lam, ci = _ci, from = _from, to = _to });
            DrawSpec();
        }

        void SetLevelUI()
        {
            int n = _bn;
            SetText(_bNow, "n = " + Bn(n) + " (" + Shell[n] + ") · E = " + F(Ec(n), 2) + " eV");
            // Angular momentum n·ħ; radius 0.529·n² Å and speed 2.188e6/n m/s, so n = 2 gives
            // 2.116 Å and 1.094e6 m/s.
            SetText(_bL, Bn(n) + " × h/2π = " + Sci(n * 1.0546e-34, 2) + " kg m²/s");
            SetText(_bR, F(0.529 * n * n, 3) + " Å (n² অনুপাতে বাড়ে)");
            SetText(_bV, Sci(2.188e6 / n, 2) + " m/s");
            // Button index i stands for level i + 1.
            for (int i = 0; i < _levelBtns.Count; i++) SetPillOn(_levelBtns[i], i + 1 == n);
            HighlightShell();
        }

        void UpdateBohr(float dt)
        {
            // Outer shells turn slower: 1.7 rad/s at n = 1, about 0.29 at n = 5. Pausing stops
            // only this angle; jumps and photons keep animating.
            float spd = 1.7f / Mathf.Pow(_bn, 1.1f);
            if (!_bohrPaused) _bang += spd * dt;

            if (_bState == BState.Absorb)
            {
                _bt += dt;
                // The incoming photon travels for 1.1 s toward the electron's current position, so
                // it chases a moving target.
                float u = Mathf.Min(_bt / 1.1f, 1f);
                var target = new Vector3(_br * Mathf.Cos(_bang), 0f, _br * Mathf.Sin(_bang));
                if (_inPhoton != null && _inPhoton.root)
                {
                    _inPhoton.root.localPosition = Vector3.Lerp(_pStart, target, u);
                    Orient(_inPhoton, (target - _pStart).normalized);
                }
                if (u >= 1f)
                {
                    Kill(ref _inPhoton);
                    _bState = BState.Jump; _bt = 0f;
                    // On absorption the electron glow is boosted to 2.4 and fades back to 1 at 2
                    // per second, taking 0.7 s.
                    _ceGlowK = 2.4f;
                }
            }
            else if (_bState == BState.Jump)
            {
                _bt += dt;
                float u = Mathf.Min(_bt / 0.9f, 1f);
                // Quadratic ease-in-out over 0.9 s: u = 0.25 gives 0.125, u = 0.5 gives 0.5, u =
                // 0.75 gives 0.875.
                float e = u < 0.5f ? 2f * u * u : 1f - Mathf.Pow(-2f * u + 2f, 2f) / 2f;
                _br = Rad(_from) + (Rad(_to) - Rad(_from)) * e;
                if (u >= 1f)
                {
                    _bn = _to;
                    _br = Rad(_bn);
                    _bState = BState.Idle;
                    SetLevelUI();
                    // The level and UI switch only when the move completes; downward jumps then
                    // release their photon.
                    if (_to < _from) EmitPhoton();
                }
            }

            if (_outPhoton != null)
            {
                _outPhoton.life += dt;
                if (_outPhoton.root) _outPhoton.root.localPosition += _outPhoton.dir * (dt * 5.5f);
                // Outgoing photons move 5.5 units/s and are removed after 2.4 s, about 13 units
                // out.
                if (_outPhoton.life > 2.4f) Kill(ref _outPhoton);
            }

            _ce.root.localPosition = new Vector3(_br * Mathf.Cos(_bang), 0f, _br * Mathf.Sin(_bang));
            if (_ceGlowK > 1f) _ceGlowK = Mathf.Max(1f, _ceGlowK - dt * 2f);
            if (_ce.glow) _ce.glow.localScale = Vector3.one * (_ce.glowSize * _ceGlowK);

            // auto mode: pick a random next level
            if (_auto && _bState == BState.Idle && _outPhoton == null)
            {
                _autoT += dt;
                if (_autoT > 1.6f)
                {
                    _autoT = 0f;
                    int to;
                    int cur = _bn;
                    // From level 2 the target is 3, 4 or 5; from above 2 it is 2 with 75 % chance,
                    // otherwise one level down; from level 1 it is 2, 3 or 4.
                    if (cur == 2) to = 3 + Random.Range(0, 3);
                    else if (cur > 2) to = (Random.value < 0.75f) ? 2 : Mathf.Max(1, cur - 1);
                    else to = 2 + Random.Range(0, 3);
                    RequestJump(to);
                }
            }
        }

        // Visible-spectrum colour for a wavelength in nm, dimmed at both edges.
        static Vector3 WlRgb(float w)
        {
            float r = 0f, g = 0f, b = 0f;
            // Piecewise-linear ramps across the visible band; at 500 nm green is 1 and blue is
            // (510 - 500)/20 = 0.5. Wavelengths outside 380-750 stay black.
            if (w >= 380f && w < 440f) { r = -(w - 440f) / 60f; b = 1f; }
            else if (w >= 440f && w < 490f) { g = (w - 440f) / 50f; b = 1f; }
            else if (w >= 490f && w < 510f) { g = 1f; b = -(w - 510f) / 20f; }
            else if (w >= 510f && w < 580f) { r = (w - 510f) / 70f; g = 1f; }
            else if (w >= 580f && w < 645f) { r = 1f; g = -(w - 645f) / 65f; }
            else if (w >= 645f && w <= 750f) { r = 1f; }
            float k = 1f;
            // Brightness tapers at both ends: 400 nm gives k = 0.65 and 730 nm gives k = 0.58.
            if (w < 420f) k = 0.3f + 0.7f * (w - 380f) / 40f;
            else if (w > 700f) k = 0.3f + 0.7f * (750f - w) / 50f;
            return new Vector3(r * k, g * k, b * k);
        }

        static ColorInfo ColorFor(float w)
        {
            // Outside the visible band fixed display colours are used and vis is false.
            if (w < 380f) return new ColorInfo { color = Hex("b197fc"), hex = "B197FC", name = "অতিবেগুনি (চোখে দেখা যায় না)", vis = false };
            if (w > 750f) return new ColorInfo { color = Hex("ff8787"), hex = "FF8787", name = "অবলোহিত (চোখে দেখা যায় না)", vis = false };
            Vector3 rgb = WlRgb(w);
            // Channels are floored so visible lines never draw black; 656 nm comes out as (1, 0.1,
            // 0.1).
            var c = new Color(Mathf.Max(rgb.x, 0.15f), Mathf.Max(rgb.y, 0.1f), Mathf.Max(rgb.z, 0.1f));
            // Names come from wavelength bands, checked upward: below 450, 495, 570, 590 and 620
            // nm, otherwise red. The 4 → 2 line at 486 nm is named blue.
            string name = w < 450f ? "বেগুনি" : w < 495f ? "নীল" : w < 570f ? "সবুজ" : w < 590f ? "হলুদ" : w < 620f ? "কমলা" : "লাল";
            return new ColorInfo { color = c, hex = ColorUtility.ToHtmlStringRGB(c), name = name, vis = true };
        }
    }
}
