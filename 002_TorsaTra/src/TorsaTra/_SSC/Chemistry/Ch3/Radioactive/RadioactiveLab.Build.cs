/*
 * Builds and drives the medical-uses stage of the radioactivity lab: a glass body with organs,
 * spine, vessels, a gamma camera, a rotating cobalt gantry, an iridium seed, tumor cells, zone
 * markers and pooled billboard dots. BuildMedStage creates these objects and keeps them in fields.
 * LoadMed resets the chosen method and opens the guess step. GuessZone, called directly or through
 * MedClick on a marker, closes the guess and enables the act pill, and MedAct starts the run. From
 * then on UpdateMed advances every frame: it builds dose in _accum, and that dose either forms the
 * diagnostic image or drains the cure meter.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Object = UnityEngine.Object;

namespace TorsaTra._SSC.Chemistry.Ch3.Radioactive
{
    public partial class RadioactiveLab
    {
        // ---- build ------------------------------------------------------

        private void BuildMedStage()
        {
            // Everything below is placed in this rotated root's local frame, so later world-space
            // effects convert local points by multiplying them with MedRot.
            var med = Node("Medical Model", _view, true).transform;
            med.localRotation = MedRot;
            _body = Node("Body", med, true).transform;
            // Positions are written only when _fresh is set; otherwise each transform keeps the
            // position it already has. The same guard recurs throughout.
            if (_fresh) _body.localPosition = BodyOff;
            var glass = Glass("body_glass", Hex("b5ddff", 0.2f), 0.92f, Hex("0b2340", 1) * 0.5f);
            var torso = Node("Glass Body", _body, true).transform;
            // Profile points are (radius, height), running from y 0 at the hips to y 2.02 at the
            // neck base and widening to 0.60 at the shoulders.
            var prof = new[]
            {
                new Vector2(0, 0), new Vector2(0.36f, 0.02f), new Vector2(0.44f, 0.22f), new Vector2(0.46f, 0.55f),
                new Vector2(0.42f, 0.9f), new Vector2(0.45f, 1.2f), new Vector2(0.56f, 1.5f), new Vector2(0.60f, 1.7f),
                new Vector2(0.50f, 1.88f), new Vector2(0.20f, 1.98f), new Vector2(0.12f, 2.02f),
            };
            var torsoMesh = Persist("mesh_torso", () => Lathe("RadTorso", prof, 48));
            // The z scale of 0.58 flattens the round lathe into a chest shape. Alive rewrites this
            // scale every frame for breathing, keeping the same 1 / 0.58 base values.
            _torsoT = Solid(torso, "Torso", torsoMesh, glass, Vector3.zero, new Vector3(1, 1, 0.58f), Quaternion.identity).transform;
            Solid(torso, "Neck", CylMesh, glass, new Vector3(0, 2.12f, 0), new Vector3(0.23f, 0.3f, 0.23f), Quaternion.identity);
            Solid(torso, "Head", SphereMesh, glass, new Vector3(0, 2.55f, 0), new Vector3(0.68f, 0.84f, 0.74f), Quaternion.identity);
            // s takes -1 and then +1, which mirrors the x offsets and the ±12.6° arm tilt for the
            // two sides.
            for (var s = -1; s <= 1; s += 2)
            {
                Solid(torso, s < 0 ? "Left Arm" : "Right Arm", CylMesh, glass, new Vector3(s * 0.78f, 1.0f, 0), new Vector3(0.19f, 1.55f, 0.19f), Quaternion.Euler(0, 0, s * 12.6f));
                Solid(torso, s < 0 ? "Left Leg" : "Right Leg", CylMesh, glass, new Vector3(s * 0.20f, -0.95f, 0), new Vector3(0.28f, 1.9f, 0.28f), Quaternion.identity);
            }
            var org = Node("Organs", _body, true).transform;
            Solid(org, "Brain", SphereMesh, Glass("brain", Hex("f3a6c8", 0.75f), 0.6f, Hex("3a1020", 1)), new Vector3(0, 2.6f, 0), new Vector3(0.48f, 0.4f, 0.54f), Quaternion.identity);
            var thyImm = Lit("thyroid", Hex("ff8fab", 1), 0.55f, 0.05f, Hex("3a0a18", 1));
            Solid(org, "Thyroid L", SphereMesh, thyImm, new Vector3(-0.06f, 2.08f, 0.09f), new Vector3(0.1f, 0.16f, 0.08f), Quaternion.identity);
            Solid(org, "Thyroid R", SphereMesh, thyImm, new Vector3(0.06f, 2.08f, 0.09f), new Vector3(0.1f, 0.16f, 0.08f), Quaternion.identity);
            // Alive rescales the heart from the base (0.24, 0.28, 0.20), so changing the size here
            // also means changing it there.
            _heartT = Solid(org, "Heart", SphereMesh, Glass("heart", Hex("c92a2a", 0.65f), 0.6f, Hex("300000", 1)), new Vector3(0.08f, 1.45f, 0.06f), new Vector3(0.24f, 0.28f, 0.20f), Quaternion.identity).transform;
            _heartGlow = Glow(org, Hex("ff6b6b", 0.5f), 0.7f, "Heart Glow");
            // The glow sits at the heart's centre so the pulse in Alive reads as coming from the
            // heart.
            if (_fresh) _heartGlow.localPosition = new Vector3(0.08f, 1.45f, 0.06f);
            _heartGlowR = _heartGlow.GetComponent<MeshRenderer>();
            var spine = Node("Spine", org, true).transform;
            var bone = Lit("bone", Hex("e9ecef", 1), 0.45f, 0.02f, Color.black);
            // 17 vertebrae are stacked 0.105 apart, from y 0.15 to 0.15 + 16 × 0.105 = 1.83, just
            // behind the organs at z -0.14. Diagnosis later tints them green.
            for (var i = 0; i < 17; i++)
                _spine.Add(Solid(spine, "Vertebra " + (i + 1).ToString("00"), BoxMesh, bone, new Vector3(0, 0.15f + i * 0.105f, -0.14f), new Vector3(0.11f, 0.075f, 0.10f), Quaternion.identity));

            var vessel = Glass("vessel", Hex("ff6b6b", 0.45f), 0.5f, Hex("ff6b6b", 1) * 0.25f);
            // The arm vessel is an open tube along ArmPath, while the blood loop is closed. _loopR
            // is kept so LoadMed can change its tint per method.
            MeshObj(_body, "Arm Vessel", Persist("mesh_vessel_arm", () => TubeAlong(ArmPath, 0.018f, 0.018f, 64, 8, false)), vessel, Vector3.one);
            _loopR = MeshObj(_body, "Blood Loop", Persist("mesh_vessel_loop", () => TubeAlong(LoopPath, 0.015f, 0.015f, 120, 8, true)), vessel, Vector3.one);

            _mCam = Node("Gamma Camera", med, true).transform;
            // The camera plate sits 1.5 units on the -z side of the body, which is the direction
            // UpdateMed fires diagnostic photons.
            if (_fresh) _mCam.localPosition = BodyOff + new Vector3(0, 1.0f, -1.5f);
            Solid(_mCam, "Plate", BoxMesh, Lit("gcam_housing", Hex("8d99ae", 1), 0.78f, 0.75f, Color.black), Vector3.zero, new Vector3(1.3f, 1.7f, 0.14f), Quaternion.identity);
            Solid(_mCam, "Face", BoxMesh, Lit("gcam_crystal", Hex("1b2a4a", 1), 0.95f, 0.1f, Hex("1c3d7a", 1) * 0.7f), new Vector3(0, 0, 0.075f), new Vector3(1.16f, 1.56f, 0.02f), Quaternion.identity);
            _mCamLabel = Label(med, "গামা ক্যামেরা", Hex("dbe4ff", 1), 2.4f, "Camera Label");
            if (_fresh) _mCamLabel.transform.localPosition = BodyOff + new Vector3(0.55f, 2.2f, -1.5f);

            _gantry = Node("Cobalt Machine", med, true).transform;
            // The gantry is centred on target zone 2. LoadMed shows it only for the "co" method,
            // and UpdateMed spins it about its local y axis.
            if (_fresh) _gantry.localPosition = BodyOff + TargetPos[2];
            var gm = Lit("machine", Hex("dee2e6", 1), 0.7f, 0.3f, Color.black);
            Solid(_gantry, "Head", BoxMesh, gm, new Vector3(0, 0, 1.65f), new Vector3(0.6f, 0.5f, 0.55f), Quaternion.identity);
            Solid(_gantry, "Collimator", CylMesh, Lit("collimator", Hex("495057", 1), 0.6f, 0.8f, Color.black), new Vector3(0, 0, 1.32f), new Vector3(0.22f, 0.16f, 0.22f), Quaternion.Euler(90, 0, 0));
            // The cone is turned from +y to +z so it points from the head toward the gantry
            // centre. It stays hidden until a cobalt run starts.
            _beamR = Solid(_gantry, "Beam", ConeMesh, BeamMat(), Vector3.zero, new Vector3(0.24f, 1.30f, 0.24f), Quaternion.FromToRotation(Vector3.up, Vector3.forward));
            var ring = Ring(_gantry, "Gantry Ring", 1.65f, 0.02f, Hex("9fb3ff", 0.5f));
            if (_fresh) ring.transform.localPosition = Vector3.zero;

            // The seed hangs under the model root rather than _body, so its positions in MedAct
            // and UpdateMed add BodyOff by hand.
            _seed = Solid(med, "Iridium Seed", CylMesh, Lit("iridium", Hex("ffd43b", 1), 0.85f, 0.9f, Hex("664400", 1)), Vector3.zero, new Vector3(0.03f, 0.12f, 0.03f), Quaternion.identity).transform;

            _tumor = Node("Cancer Cells", _body, true).transform;
            var cellMat = Lit("cancer", Hex("5c0a1e", 1), 0.25f, 0.05f, Hex("2b0008", 1));
            // 14 cells are pooled. _cells, _cellSize and _cellU are parallel lists filled
            // together, and BuildCells later overwrites sizes and phases by the same index.
            for (var i = 0; i < 14; i++)
            {
                var c = Ball(_tumor, "Cell " + (i + 1).ToString("00"), 0.5f, () => cellMat);
                _cells.Add(c.transform);
                _cellSize.Add(0.04f);
                _cellU.Add(i / 14f);
            }
            _tglow = Glow(_body, Hex("8ce99a", 0.9f), 0.5f, "Target Glow");
            _tglowR = _tglow.GetComponent<MeshRenderer>();
            // Marker i, its label, ZonePos[i] and RadioactiveContent.Zones[i] all share one index,
            // and a method's zone field selects among these five.
            for (var i = 0; i < 5; i++)
            {
                var mk = Glow(_body, Hex("f06aa8", 0.9f), 0.25f, "Zone " + i);
                if (_fresh) mk.localPosition = ZonePos[i];
                _marks.Add(mk);
                var ml = Label(_body, RadioactiveContent.Zones[i], Hex("ffd6e2", 1), 1.5f, "Zone Label " + i);
                if (_fresh) ml.transform.localPosition = ZonePos[i] + new Vector3(i == 4 ? -0.4f : -0.45f, 0.08f, 0.05f);
                _markLabels.Add(ml);
            }
            var blood = Node("Blood Cells", _body, false).transform;
            // 26 blood billboards are kept; Alive spaces them evenly along LoopPath every frame.
            for (var i = 0; i < 26; i++)
            {
                var o = Node("Cell", blood, false);
                Get<MeshFilter>(o).sharedMesh = QuadMesh;
                var r = Get<MeshRenderer>(o);
                r.sharedMaterial = SparkMat;
                r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                o.transform.localScale = Vector3.one * 0.07f;
                _billboards.Add(o.transform);
                TintColor(r, Hex("ff5c5c", 0.55f));
                _blood.Add(o.transform);
            }
            var travFolder = Node("Travelers", _body, false).transform;
            // 80 traveler dots start inactive. LaunchTraveler takes the first free one, and when
            // all 80 are running a launch does nothing.
            for (var i = 0; i < 80; i++)
            {
                var o = Node("Dot", travFolder, false);
                Get<MeshFilter>(o).sharedMesh = QuadMesh;
                var r = Get<MeshRenderer>(o);
                r.sharedMaterial = SparkMat;
                r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                o.transform.localScale = Vector3.one * 0.1f;
                o.SetActive(false);
                _billboards.Add(o.transform);
                _travel.Add(new Traveler { t = o.transform, r = r });
            }
        }

        /// <summary>
        /// Unlit and transparent, with culling turned off so the cone stays visible from inside and
        /// from behind.
        /// </summary>
        private Material BeamMat()
        {
            return Persist("mat_beam", () =>
            {
                var m = new Material(LabShaders.Find("Universal Render Pipeline/Unlit")) { name = "RadBeam" };
                MakeTransparent(m);
                if (m.HasProperty("_Cull")) m.SetFloat("_Cull", 0); // both faces
                SetColor(m, Hex("8ce99a", 0.35f));
                return m;
            });
        }

        // ---- medical stage behaviour -------------------------------------

        private void ResetMed() { LoadMed(_mi); }

        /// <summary>
        /// The index is clamped into the Meds range, so an out-of-range request loads the first or
        /// last method instead.
        /// </summary>
        private void LoadMed(int i)
        {
            _mi = Mathf.Clamp(i, 0, RadioactiveContent.Meds.Length - 1);
            var m = RadioactiveContent.Meds[_mi];
            _mRun = false;
            _accum = 0;
            _cure = 1;
            _hlH = 0;
            // SetValueWithoutNotify resets the slider without firing its change callback.
            if (_hlSlider) _hlSlider.SetValueWithoutNotify(0);
            foreach (var t in _travel) StopTraveler(t);
            for (var i2 = 0; i2 < _medCards.Count; i2++) SetTabOn(_medCards[i2], i2 == _mi);
            SetPillText(_actPill, m.act);
            // Guess first, then act.
            SetPillDisabled(_actPill, true);
            // The act pill is shown selected but stays disabled until GuessZone enables it.
            SetPillOn(_actPill, true);
            _askOpen = true;
            ShowMarks(true);
            if (_mAsk) _mAsk.gameObject.SetActive(true);
            SetText(_mQ, "<b>আগে অনুমান করুন:</b> " + m.ask);
            // This undoes the fills, alpha and disabled state that GuessZone left on the zone
            // pills.
            if (_zonePills != null)
                for (var i2 = 0; i2 < _zonePills.Count; i2++)
                {
                    _zonePills[i2].fill.color = CPanelCard;
                    SetPillOn(_zonePills[i2], false);
                    SetPillDisabled(_zonePills[i2], false);
                }
            // which observation view fits this method
            var isDiag = m.key == "diag";
            if (_mCam) _mCam.gameObject.SetActive(isDiag);
            if (_mCamLabel) _mCamLabel.gameObject.SetActive(isDiag);
            if (_gantry) { _gantry.gameObject.SetActive(m.key == "co"); _gantry.localRotation = Quaternion.identity; }
            if (_beamR) _beamR.gameObject.SetActive(false);
            if (_seed) _seed.gameObject.SetActive(false);
            // For p32 the loop vessel is drawn at alpha 0.6 instead of 0.25, because its tracer
            // circulates in that loop.
            if (_loopR) TintColor(_loopR, Hex("ff6b6b", m.key == "p32" ? 0.6f : 0.25f));
            // The diagnosis info block and the therapy info block are mutually exclusive.
            if (_diagBlock) _diagBlock.SetActive(isDiag);
            if (_cureBlock) _cureBlock.SetActive(!isDiag);
            SetText(_cTitle, m.name + ": " + m.iso);
            SetText(_cText, m.cure ?? "");
            // With _hlH just set to 0, UpdateHalfLife shows 100% remaining and UpdateCure shows
            // the full cure meter.
            BuildCells();
            GcClear();
            UpdateHalfLife();
            UpdateCure();
            Note(_mMsg, "আগে অনুমান করুন, তারপর চিকিৎসা শুরু হবে।", 0);
            ShowTip("");
            // Spine tint and target glow are written by UpdateMed during diagnosis, so they are
            // cleared here or they would carry over into the next method.
            foreach (var r in _spine) Tint(r, Hex("e9ecef", 1), Color.black);
            if (_tglowR) TintColor(_tglowR, new Color(0, 0, 0, 0));
            UpdateBadge();
        }

        private void BuildCells()
        {
            var m = RadioactiveContent.Meds[_mi];
            // Diagnosis has no tumor, so every cell is hidden in that case.
            var target = m.key != "diag";
            // Cells are children of _tumor, so moving it to the method's zone carries their local
            // offsets along.
            if (_tumor) _tumor.localPosition = TargetPos[m.zone];
            // p32 always uses all 14 cells, placed on the loop by UpdateMed; other therapies use
            // 10 cells at random offsets around the tumor.
            var nActive = m.key == "p32" ? 14 : 10;
            for (var i = 0; i < _cells.Count; i++)
            {
                var c = _cells[i];
                if (!c) continue;
                var on = target && i < nActive;
                c.gameObject.SetActive(on);
                if (!on) continue;
                // p32 cells get a uniform size of 0.06, and other therapies get random sizes from
                // 0.05 to 0.09. The random phase in _cellU is only used for p32's loop motion.
                var sz = m.key == "p32" ? 0.06f : UnityEngine.Random.Range(0.05f, 0.09f);
                _cellSize[i] = sz;
                _cellU[i] = UnityEngine.Random.value;
                c.localScale = Vector3.one * sz;
                // p32 cells get no offset here because UpdateMed sets their positions along the
                // loop every frame.
                if (m.key != "p32")
                    c.localPosition = new Vector3(UnityEngine.Random.Range(-0.08f, 0.08f), UnityEngine.Random.Range(-0.06f, 0.06f), UnityEngine.Random.Range(-0.05f, 0.05f));
            }
        }

        private void ShowMarks(bool v)
        {
            foreach (var m in _marks) if (m) m.gameObject.SetActive(v);
            foreach (var l in _markLabels) if (l) l.gameObject.SetActive(v);
        }

        private void GuessZone(int k)
        {
            // Once the ask step is closed, later guesses are ignored, so only the first one
            // counts.
            if (!_askOpen) return;
            var m = RadioactiveContent.Meds[_mi];
            _askOpen = false;
            ShowMarks(false);
            if (_zonePills != null)
                for (var i = 0; i < _zonePills.Count; i++)
                {
                    SetPillDisabled(_zonePills[i], true);
                    // Example: correct zone 2 and guess 3 leave pill 2 green and pill 3 red, with
                    // the rest at alpha 0.4. When the guess is right, the first branch wins and
                    // that pill is only green.
                    _zonePills[i].group.alpha = i == m.zone || i == k ? 1 : 0.4f;
                    if (i == m.zone) { _zonePills[i].fill.color = Hex("17301f", 1); _zonePills[i].stroke.color = CGood; }
                    else if (i == k) { _zonePills[i].fill.color = Hex("3a1c1c", 1); _zonePills[i].stroke.color = CBad; }
                }
            var hit = k == m.zone;
            // Note gets 1 on a hit and 2 on a miss as its last argument. The message always ends
            // by pointing the learner to the act pill.
            Note(_mMsg, (hit ? "<b>ঠিক অনুমান!</b> " : "<b>হয়নি, সঠিক উত্তর: " + RadioactiveContent.Zones[m.zone] + "।</b> ") + m.why + " এবার \"" + m.act + "\" চেপে দেখুন।", hit ? 1 : 2);
            SetPillDisabled(_actPill, false);
            if (hit)
            {
                // Effects are spawned in world space, so the local zone point is rotated by MedRot
                // first.
                Burst(MedRot * (BodyOff + ZonePos[m.zone]), CGamma, 30, 1.2f, 0.15f, 0.8f);
                Celebrate(MedRot * (BodyOff + ZonePos[m.zone]));
            }
        }

        private void MedClick(Vector2 screen)
        {
            // In-scene: the learner's tap on a region is the guess.
            if (!_askOpen) return;
            var cam = Cam;
            if (!cam) return;
            var best = -1;
            // The pick radius is 44 px at a 1080-pixel-high screen and scales with height, so at
            // 2160 it is 88 px. Squared distances are compared to avoid a square root.
            var rad = 44f * Screen.height / 1080f;
            var bd = rad * rad;
            for (var i = 0; i < _marks.Count; i++)
            {
                if (!_marks[i] || !_marks[i].gameObject.activeInHierarchy) continue;
                var sp = cam.WorldToScreenPoint(_marks[i].position);
                // A zero or negative z means the marker is behind the camera, so its screen
                // position is not usable.
                if (sp.z <= 0) continue;
                var d = ((Vector2)sp - screen).sqrMagnitude;
                if (d < bd) { bd = d; best = i; }
            }
            // Only the nearest marker inside the radius counts as the guess; a tap outside every
            // radius does nothing.
            if (best >= 0) GuessZone(best);
        }

        private void MedAct()
        {
            // Acting is blocked until a guess has been made, and also while a run is in progress.
            if (_askOpen || _mRun) return;
            var m = RadioactiveContent.Meds[_mi];
            _mRun = true;
            SetPillDisabled(_actPill, true);
            ShowTip(m.cap);
            if (m.key == "ir" && _seed)
            {
                _seed.gameObject.SetActive(true);
                // The seed starts above the head at y 3.3, and UpdateMed then eases it down toward
                // its treatment point.
                _seed.localPosition = BodyOff + new Vector3(0.08f, 3.3f, 0.05f);
            }
            Note(_mMsg, "চলছে... 3D ঘুরিয়ে কাছ থেকে দেখুন।", 0);
        }

        private void SetHalfLife(float h)
        {
            // The slider's range is 0 to 36 hours.
            _hlH = Mathf.Clamp(h, 0, 36);
            if (_hlSlider) _hlSlider.SetValueWithoutNotify(_hlH);
            UpdateHalfLife();
        }

        private void UpdateHalfLife()
        {
            // The isotope is modelled with a 6-hour half-life: 12 h leaves 0.25, and 36 h leaves
            // 1/64 ≈ 1.6%.
            var r = Mathf.Pow(0.5f, _hlH / 6f);
            SetText(_hlVal, RadioactiveContent.Bn(Mathf.RoundToInt(_hlH)) + " ঘণ্টা");
            SetMeter(_hlMeter, r, BnPct(r));
        }

        private void UpdateCure() { SetMeter(_cureMeter, _cure, BnPct(_cure)); }

        private void StopTraveler(Traveler t)
        {
            t.on = false;
            if (t.t) t.t.gameObject.SetActive(false);
        }

        private void LaunchTraveler(Vector3[] path, bool loop, Color c)
        {
            // The first idle traveler is reused.
            foreach (var t in _travel)
            {
                if (t.on) continue;
                t.on = true;
                t.path = path;
                t.u = 0;
                // u advances 0.35 to 0.55 per second, so a traveler takes roughly 1.8 to 2.9 s to
                // cover its path.
                t.sp = UnityEngine.Random.Range(0.35f, 0.55f);
                t.loop = loop;
                t.onLoop = false;
                t.t.gameObject.SetActive(true);
                t.t.localPosition = path[0];
                TintColor(t.r, new Color(c.r, c.g, c.b, Mathf.Clamp01(glowStrength)));
                return;
            }
        }

        /// <summary>The half-life scales the tracer signal the learner sees in
        /// diagnosis; therapy progresses with the dose delivered to the target.</summary>
        private void UpdateMed(float dt, float raw)
        {
            // Alive runs every frame, so heartbeat, breathing and blood flow continue whether or
            // not a run is active.
            var t = Time.time;
            Alive(t);
            var m = RadioactiveContent.Meds[_mi];
            // Same decay as UpdateHalfLife; here it is used only to dim the diagnosis signal.
            var left = Mathf.Pow(0.5f, _hlH / 6f);
            // ray 1 methods use blue, the iridium seed uses yellow, and everything else uses
            // CGamma.
            var col = m.ray == 1 ? Hex("74c0fc", 1) : m.key == "ir" ? Hex("ffd43b", 1) : CGamma;
            var target = TargetPos[m.zone];
            // Cobalt and iridium build dose without travelers. For the others, the chance is dt ×
            // 14 per frame, about 14 launches per second, and launching stops once _accum reaches
            // 1.
            if (_mRun && m.key != "co" && m.key != "ir" && _accum < 1 && dt > 0 && UnityEngine.Random.value < dt * 14)
            {
                Vector3[] path;
                // The thyroid path runs from the mouth down to TargetPos[1]. It is built once and
                // cached in _mouth.
                if (m.key == "thy")
                    path = _mouth ?? (_mouth = new[] { new Vector3(0, 2.42f, 0.3f), new Vector3(0, 2.35f, 0.12f), new Vector3(0, 2.2f, 0.08f), TargetPos[1] });
                else if (m.key == "p32")
                    path = ArmPath;
                else
                {
                    // Other methods extend ArmPath by one end point at TargetPos[3]; the array is
                    // built once and cached in _armTo.
                    if (_armTo == null)
                    {
                        _armTo = new Vector3[ArmPath.Length + 1];
                        ArmPath.CopyTo(_armTo, 0);
                        _armTo[ArmPath.Length] = TargetPos[3];
                    }
                    path = _armTo;
                }
                // Only p32 travelers loop; the rest stop when they reach the end of their path.
                LaunchTraveler(path, m.key == "p32", col);
            }
            var alive = 0;
            foreach (var tr in _travel)
            {
                if (!tr.on) continue;
                alive++;
                tr.u += dt * tr.sp;
                if (tr.u >= 1)
                {
                    // On arrival, a looping traveler switches to LoopPath at a slower 0.12 per
                    // second and starts again from u 0.
                    if (tr.loop && !tr.onLoop) { tr.onLoop = true; tr.path = LoopPath; tr.u = 0; tr.sp = 0.12f; continue; }
                    // A non-looping traveler that arrives adds 0.025 dose, so 40 arrivals fill
                    // _accum.
                    if (!tr.onLoop) { StopTraveler(tr); _accum = Mathf.Min(1, _accum + 0.025f); continue; }
                    tr.u %= 1;
                }
                tr.t.localPosition = Spline(tr.path, tr.u, tr.onLoop);
                // Each circulating traveler adds 0.02 dose per second. Once more than 70 are
                // alive, each one has a 1% chance per frame of being retired, which thins the
                // crowd.
                if (tr.onLoop) { _accum = Mathf.Min(1, _accum + dt * 0.02f); if (alive > 70 && UnityEngine.Random.value < 0.01f) StopTraveler(tr); }
            }
            if (m.key == "ir" && _mRun && _seed)
            {
                var T = BodyOff + new Vector3(0.10f, 2.66f, 0.05f);
                // Frame-rate independent easing at rate 1.5 per second; once the seed is within
                // 0.03 it adds 0.25 per second, so the dose fills in about 4 s.
                _seed.localPosition = Vector3.Lerp(_seed.localPosition, T, 1 - Mathf.Exp(-dt * 1.5f));
                if ((_seed.localPosition - T).magnitude < 0.03f) _accum = Mathf.Min(1, _accum + dt * 0.25f);
            }
            if (m.key == "co" && _mRun && _gantry)
            {
                // 0.6 rad/s is about 34° per second. Dose builds at 0.2 per second, so the cobalt
                // run fills in 5 s.
                _gantry.Rotate(0, dt * 0.6f * Mathf.Rad2Deg, 0, Space.Self);
                if (_beamR)
                {
                    _beamR.gameObject.SetActive(true);
                    TintColor(_beamR, Hex("8ce99a", 0.22f + 0.12f * Mathf.Sin(t * 12)));
                }
                // Swept coverage of the targeted body part builds the dose.
                _accum = Mathf.Min(1, _accum + dt * 0.2f);
            }
            // Only diagnosis is scaled by the remaining fraction, so the half-life slider dims the
            // image but has no effect on therapy progress.
            var f = _accum * (m.key == "diag" ? left : 1);
            if (_tglow)
            {
                _tglow.localPosition = target;
                // Glow at zone 4 is cut to 30% alpha.
                var a = Mathf.Min(1, f * 1.2f) * (m.zone == 4 ? 0.3f : 1);
                TintColor(_tglowR, new Color(col.r, col.g, col.b, a * glowStrength));
                // The diagnosis glow grows steadily from 0.05 to 0.95 with f, while the therapy
                // glow pulses at about 1 Hz.
                _tglow.localScale = Vector3.one * (m.key == "diag" ? 0.9f * f + 0.05f : (0.35f + 0.1f * Mathf.Sin(t * 6)) * f + 0.01f);
            }
            if (m.key == "diag")
            {
                // Vertebrae 2, 6, 10 and 14 (i % 4 == 2) glow 2.5× instead of 0.9×, which gives
                // the scan its hot spots.
                for (var i = 0; i < _spine.Count; i++)
                    Tint(_spine[i], Hex("e9ecef", 1), Hex("2b8a3e", 1) * (f * (i % 4 == 2 ? 2.5f : 0.9f)));
                // The emission chance is dt × 20 × f, and nothing is emitted until f passes 0.05.
                // Photons fly mostly toward -z, where the gamma camera sits, and 60% of them mark
                // the camera texture.
                if (f > 0.05f && dt > 0 && UnityEngine.Random.value < dt * 20 * f)
                {
                    var from = BodyOff + new Vector3(UnityEngine.Random.Range(-0.05f, 0.05f), UnityEngine.Random.Range(0.4f, 1.6f), -0.12f);
                    var dir = new Vector3(UnityEngine.Random.Range(-0.15f, 0.15f), UnityEngine.Random.Range(-0.1f, 0.1f), -1).normalized;
                    Spawn(MedRot * from, MedRot * dir * 3.5f, CGamma, 0.09f, 0.45f, 1);
                    if (UnityEngine.Random.value < 0.6f) GcDot();
                }
                // When the image is complete, the run stops but the glow and spine tint stay, so
                // the slider can still dim them afterwards.
                if (_mRun && _accum >= 1)
                {
                    _mRun = false;
                    Note(_mMsg, "ছবি তৈরি! এবার \"সময় পার হলো\" স্লাইডার টেনে দেখুন আইসোটোপ কত দ্রুত কমে যায়।", 1);
                    ShowFlash("ছবি তৈরি", "গামা ক্যামেরায় রোগাক্রান্ত হাড় উজ্জ্বল", 2.6f);
                }
            }
            else if (f > 0.05f && _mRun)
            {
                // Cure falls at 0.06 × f per second, so at full dose it goes from 1 to 0 in about
                // 16.7 s.
                _cure = Mathf.Max(0, _cure - dt * 0.06f * f);
                UpdateCure();
                if (dt > 0 && UnityEngine.Random.value < dt * 12 * f)
                    Spawn(MedRot * (BodyOff + target), UnityEngine.Random.onUnitSphere * (m.ray == 1 ? 0.5f : 1.2f), col, 0.06f, 0.35f, 0.9f);
                if (_cure <= 0)
                {
                    _mRun = false;
                    ShowFlash("চিকিৎসা সম্পূর্ণ", "ক্যান্সার কোষগুলো ধ্বংস হয়েছে", 3);
                    Note(_mMsg, "ক্যান্সার কোষ ধ্বংস হয়েছে। \"আবার শুরু\" চেপে অন্যটি দেখুন।", 1);
                    Celebrate(MedRot * (BodyOff + target));
                }
            }
            for (var i = 0; i < _cells.Count; i++)
            {
                var c = _cells[i];
                if (!c) continue;
                // Hidden cells are skipped while the cure is above 0.02, so for diagnosis they
                // never reappear.
                if (!c.gameObject.activeSelf && _cure > 0.02f) continue;
                if (m.key == "p32")
                {
                    _cellU[i] = (_cellU[i] + dt * 0.05f) % 1f;
                    c.localPosition = Spline(LoopPath, _cellU[i], true) - _tumor.localPosition;
                }
                // The 0.001 floor keeps the scale above zero when the cure reaches 0.
                c.localScale = Vector3.one * (_cellSize[i] * Mathf.Max(0.001f, _cure));
                // The active counts of 14 and 10 match BuildCells, and cells vanish once the cure
                // drops to 0.02 or below.
                if (m.key != "diag") c.gameObject.SetActive(_cure > 0.02f && i < (m.key == "p32" ? 14 : 10));
            }
            // Markers pulse between 0.19 and 0.31 while they are visible.
            var tp = 0.25f + 0.06f * Mathf.Sin(t * 5);
            foreach (var mk in _marks) if (mk && mk.gameObject.activeSelf) mk.localScale = Vector3.one * tp;
            // GcDot marks pixels dirty, and the texture is uploaded at most once per frame.
            if (_gcDirty && _gcTex) { _gcTex.SetPixels32(_gcPx); _gcTex.Apply(false); _gcDirty = false; }
        }

        private void Alive(float t)
        {
            // Heartbeat: double-beat envelope on the heart and its glow.
            var ph = (t * 1.2f) % 1f;
            // ph repeats 1.2 times per second. hb peaks at about 1.01 at ph 0 and at about 0.68 at
            // ph 0.28, the second beat.
            var hb = Mathf.Exp(-ph * 9f) + 0.6f * Mathf.Exp(-Mathf.Abs(ph - 0.28f) * 14f);
            if (_heartT) _heartT.localScale = new Vector3(0.24f, 0.28f, 0.20f) * (1 + 0.12f * hb);
            if (_heartGlowR) TintColor(_heartGlowR, new Color(1f, 0.42f, 0.42f, (0.15f + 0.45f * hb) * glowStrength));
            // Breathing: the torso works in and out with each breath.
            var br = Mathf.Sin(t * 1.6f);
            // One breath lasts about 3.9 s; width changes by ±1.2% and depth by ±3% of the
            // flattened 0.58.
            if (_torsoT) _torsoT.localScale = new Vector3(1 + 0.012f * br, 1, 0.58f * (1 + 0.03f * br));
            // Circulation: blood cells march along the loop.
            if (!_paused) _bloodU += Mathf.Min(Time.deltaTime, 0.05f) * (0.03f + 0.06f * hb);
            // Cell i sits at i/26 of the loop plus the shared offset, which keeps them evenly
            // spaced.
            for (var i = 0; i < _blood.Count; i++)
                if (_blood[i]) _blood[i].localPosition = Spline(LoopPath, (float)i / _blood.Count + _bloodU, true);
        }
    }
}
