/*
 * Builds a 3D Le Chatelier stage and runs a reversible gas reaction on it. BuildEqStage and its
 * helpers create the vessel, heater, frost, piston, gauge, thermometer and the molecule root once,
 * keeping the transforms and renderers that later frames drive. LoadRx must run after that build,
 * because it relabels the gauge numbers, and it resets amounts, volume and temperature from the
 * chosen reaction before UpdateEq advances it. Each frame, UpdateEq moves the extent of reaction
 * using mass-action rates and a temperature-dependent Kc. Reconcile then matches pooled molecule
 * objects to the rounded amounts, and a golden tag follows a nitrogen atom across reactions. Rate
 * samples go into a bounded history whose change marks shift as old samples drop.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;

namespace TorsaTra._SSC.Chemistry.Ch7.Equilibrium
{
    public partial class EquilibriumLab
    {
        /// <summary>
        /// Everything hangs under _eqRoot, with the vessel offset by VesselY. Handles to the coils,
        /// glows, frost, piston, haze, gauge and tag glow are stored in fields so later visual code
        /// can drive them.
        /// </summary>
        void BuildEqStage()
        {
            _eqRoot = Node("Le Chatelier Model", _view, true).transform;

            // vessel 
            Transform v = Node("Vessel", _eqRoot, false).transform; v.localPosition = new Vector3(0, VesselY, 0);
            Material chrome = Lit("eq_chrome", Hex("ced4da"), 0.86f, 0.92f);
            Material darkBase = Lit("eq_base", Hex("2b3036"), 0.62f, 0.75f);
            Solid(v, "Glass", VesselMesh, RealGlass, Vector3.zero, Vector3.one, Quaternion.identity, false);
            Solid(v, "Bottom Band", BandMesh, chrome, Vector3.zero);
            Solid(v, "Top Band", BandMesh, chrome, new Vector3(0, GlassH, 0));
            Solid(v, "Base", CylMesh, darkBase, new Vector3(0, -0.17f, 0), new Vector3(4.5f, 0.32f, 4.5f));
            Solid(v, "Base Lip", BandMesh, chrome, new Vector3(0, -0.02f, 0), new Vector3(1.12f, 1, 1.12f));
            Solid(v, "Floor", CylMesh, Lit("eq_floor", Hex("1d2127"), .55f, .6f), new Vector3(0, .01f, 0), new Vector3(3.9f, .02f, 3.9f));

            // heater — three coil bands, heat glow + frost
            _eqCoils.Clear();
            Material wire = Lit("eq_coil", Hex("5c3317"), 0.45f, 0.5f);
            // There is one flat coil ring per radius. The mesh key is the radius times 100 (150,
            // 105, 60), so each ring size gets its own Persist entry.
            float[] rs = { 1.5f, 1.05f, 0.6f };
            for (int i = 0; i < rs.Length; i++)
            {
                int key = Mathf.RoundToInt(rs[i] * 100);
                float R0 = rs[i];
                Mesh tm = Persist("mesh_eq_coil_" + key, () => TubeMesh(R0, R0, .045f, 96, 10));
                _eqCoils.Add(Solid(v, "Heater Coil", tm, wire, new Vector3(0, .07f, 0)));
            }
            Transform heat = Glow(v, Hex("ff6b00"), 7, "Heat Glow"); heat.localPosition = new Vector3(0, .3f, 0); _eqHeatR = heat.GetComponent<MeshRenderer>();
            Transform ice = Glow(v, Hex("9bd4ff"), 7, "Cold Glow"); ice.localPosition = new Vector3(0, 1f, 0); _eqIceR = ice.GetComponent<MeshRenderer>();
            _eqFrost.Clear();
            Material pale = Glass("eq_frost", Hex("e7f5ff", .9f), .9f, Hex("74c0fc") * .3f);
            for (int i = 0; i < 26; i++)
            {
                // Frost beads are spaced evenly round a 2.05 ring, with size and height scattered
                // by fixed modular arithmetic so the layout is the same on every build. For
                // example, i=1 gives 37%7=2, so size 0.104, and 53%17=2, so height
                // 0.15+2/17*1.5≈0.33.
                float ang = i / 26f * Mathf.PI * 2f; float sz = 0.08f + (i * 37 % 7) * 0.012f;
                MeshRenderer me = Solid(v, "Frost", SphereMesh, pale,
                    new Vector3(Mathf.Cos(ang) * 2.05f, 0.15f + (i * 53 % 17) / 17f * 1.5f, Mathf.Sin(ang) * 2.05f),
                    new Vector3(sz, sz * 1.6f, sz), Quaternion.Euler(0, i * 31, 25));
                _eqFrost.Add(me);
            }

            // piston
            _eqPiston = Node("Piston", v, false).transform;
            Solid(_eqPiston, "Plate", CylMesh, Lit("eq_piston", Hex("868e96"), .82f, .9f), Vector3.zero, new Vector3(3.92f, .16f, 3.92f));
            Solid(_eqPiston, "Seal", SealMesh, Lit("eq_rubber", Hex("212529"), .2f), Vector3.zero);
            Solid(_eqPiston, "Rod", CylMesh, chrome, new Vector3(0, 1.35f, 0), new Vector3(0.18f, 2.6f, 0.18f));
            _eqHand = Solid(_eqPiston, "Handle", CylMesh, Lit("eq_handle", Hex("e03131"), .55f, .05f, Hex("e03131") * .08f), new Vector3(0, 2.65f, 0), new Vector3(0.26f, 1.5f, 0.26f), Quaternion.Euler(0, 0, 90)).transform;

            // haze disc inside
            _eqHazeR = Solid(v, "NO2 Haze", CylMesh, Glass("eq_haze", Hex("ffffff", .5f), .2f), Vector3.zero, new Vector3(3.86f, 1, 3.86f));
            _eqHaze = _eqHazeR.transform;

            // gauge + thermometer + result tag
            BuildGauge(v, chrome);
            BuildThermometer(v);

            // molecules
            _eqMols = Node("Molecules", v, false).transform;
            // The golden glow starts hidden. PlaceTagGlow switches it on only while a tagged atom
            // is active.
            _eqTagGlow = Glow(_eqMols, Hex("ffd43b"), 1.1f, "Golden N Glow"); _eqTagGlowR = _eqTagGlow.GetComponent<MeshRenderer>();
            _eqTagGlow.gameObject.SetActive(false);

            _result3D = ResultLabel(_eqRoot, 3.4f, 8);
            SetExtents(3.3f, 3.4f);
        }

        void BuildGauge(Transform vg, Material chrome)
        {
            Transform g = Node("Pressure Gauge", vg, false).transform;
            // The gauge sits 2.32 out along this diagonal, and LookRotation(-outward) points its
            // local +z inward. Parts at negative z therefore stand in front of the back plate,
            // facing out of the vessel.
            Vector3 outward = new Vector3(0.62f, 0, -0.86f).normalized;
            g.localPosition = new Vector3(0, 1.25f, 0) + outward * 2.32f;
            g.localRotation = Quaternion.LookRotation(-outward, Vector3.up);
            g.localScale = Vector3.one * 1.25f;
            Solid(g, "Back", CylMesh, Lit("eq_gauge_back", Hex("495057"), .6f, .7f), new Vector3(0, 0, .05f), new Vector3(1, .08f, 1), Quaternion.Euler(90, 0, 0));
            Solid(g, "Bezel", BezelMesh, chrome, new Vector3(0, 0, -.02f), Vector3.one, Quaternion.Euler(90, 0, 0));
            Solid(g, "Dial", DiscMesh, Lit("eq_dial", Hex("f8f9fa"), .35f, 0, Hex("f8f9fa") * .15f), new Vector3(0, 0, -.01f), Vector3.one * .96f);
            Solid(g, "Stem", CylMesh, chrome, new Vector3(0, 0, .25f), new Vector3(0.12f, 0.4f, 0.12f), Quaternion.Euler(90, 0, 0));

            Material tick = Lit("eq_tick", Hex("212529"), .3f);
            _eqDial.Clear();
            // There are eleven ticks, 27° apart, from -135° to +135°, a 270° sweep with angle 0
            // straight up. Every fifth tick (k=0, 5, 10) is long and carries a number, so _eqDial
            // ends up with three labels.
            for (int k = 0; k <= 10; k++)
            {
                float a = (-135 + k * 27) * Mathf.Deg2Rad;
                Vector3 u = new Vector3(Mathf.Sin(a), Mathf.Cos(a), 0);
                float len = (k % 5 == 0) ? 0.09f : 0.05f;
                // The tick is centred at 0.4 - len/2 along u, so every tick's outer end meets
                // radius 0.4. Rotating by -a turns the box's long axis along u.
                Solid(g, "Tick", BoxMesh, tick, u * (0.4f - len * .5f) + new Vector3(0, 0, -.02f), new Vector3((k % 5 == 0) ? 0.025f : 0.014f, len, 0.01f), Quaternion.Euler(0, 0, -a * Mathf.Rad2Deg));
                if (k % 5 == 0)
                {
                    // The label is dropped from _billboards and given identity rotation so it
                    // stays in the dial plane. Its text is filled in later by LoadRx.
                    TextMeshPro t = Label(g, "", Hex("212529"), 0.9f, "Dial Number"); _billboards.Remove(t.transform);
                    t.fontStyle = FontStyles.Bold;
                    t.transform.localPosition = u * .25f + new Vector3(0, 0, -.025f); t.transform.localRotation = Quaternion.identity;
                    _eqDial.Add(t);
                }
            }
            TextMeshPro u2 = Label(g, "atm", Hex("495057"), 0.8f, "Unit"); _billboards.Remove(u2.transform);
            u2.transform.localPosition = new Vector3(0, -.2f, -.025f); u2.transform.localRotation = Quaternion.identity;

            // The needle is its own node so it can be rotated about the dial centre. The pointer
            // is offset up by 0.16 so it swings from its base at the cap.
            _eqNeedle = Node("Needle", g, false).transform;
            _eqNeedle.localPosition = new Vector3(0, 0, -.04f);
            Solid(_eqNeedle, "Pointer", BoxMesh, Lit("eq_needle", Hex("e03131"), .6f, .1f, Hex("e03131") * .35f), new Vector3(0, .16f, 0), new Vector3(.028f, .38f, .012f));
            Ball(_eqNeedle, "Cap", .035f, () => chrome).transform.localPosition = Vector3.zero;


            // readout below the dial
            _eqGaugeLabel = Label(g, "", Color.white, 2.6f, "Reading"); _eqGaugeLabel.fontStyle = FontStyles.Bold; _eqGaugeLabel.transform.localPosition = new Vector3(0, -0.78f, 0);
        }

        void BuildThermometer(Transform vg)
        {
            _eqTherm = Node("Thermometer", vg, false).transform;
            _eqTherm.localPosition = new Vector3(-2.5f, 1.85f, -0.4f);
            Solid(_eqTherm, "Tube", CylMesh, Glass("eq_thermo_glass", Hex("ffffff", .22f), .95f), Vector3.zero, new Vector3(0.24f, 3, 0.24f));
            Material merc = Lit("eq_mercury", Hex("e03131"), .8f, .2f, Hex("e03131") * .4f);
            Ball(_eqTherm, "Bulb", .21f, () => merc).transform.localPosition = new Vector3(0, -1.62f, 0);
            // The mercury column is kept in _eqMerc so its height can be changed later. The bulb
            // sits below the tube.
            _eqMerc = Solid(_eqTherm, "Mercury", CylMesh, merc, Vector3.zero, new Vector3(0.11f, 1, 0.11f)).transform;
            _eqThermLabel = Label(_eqTherm, "", Color.white, 2.8f, "Reading"); _eqThermLabel.fontStyle = FontStyles.Bold; _eqThermLabel.transform.localPosition = new Vector3(0, 1.9f, 0);
        }

        // ---------------- simulation ----------------
        float Kc() => _rx.K0 * Mathf.Exp((_rx.exo ? -1 : 1) * 1.6f * (_T - _rx.Tb) / _rx.Ts);
        /// <summary>
        /// This is a shared rate constant. It grows with temperature and triples with the catalyst.
        /// Because the backward rate is Spd()/Kc, the catalyst speeds both directions equally and
        /// leaves Kc unchanged.
        /// </summary>
        float Spd() => 3f * Mathf.Exp(0.5f * (_T - _rx.Tb) / _rx.Ts) * (_cat ? 3 : 1);
        /// <summary>
        /// Concentration is amount over volume, normalised by the species' reference amount so
        /// typical values sit near 1.
        /// </summary>
        float Conc(int i) => _n[i] / (_vol * _rx.refN[i]);
        void Rates(out float f, out float b)
        {
            f = Spd(); b = Spd() / Kc();
            // This is mass action. Each reactant (nu<0) multiplies the forward rate by Conc^|nu|,
            // and each product multiplies the backward rate by Conc^nu. The rates are equal
            // exactly when the product/reactant quotient equals Kc.
            for (int i = 0; i < _rx.nu.Length; i++) { int n = _rx.nu[i]; if (n < 0) f *= Mathf.Pow(Conc(i), -n); else b *= Mathf.Pow(Conc(i), n); }
        }
        float Pressure()
        {
            float n = 0, n0 = 0;
            for (int i = 0; i < _n.Length; i++) { n += _n[i]; n0 += _rx.n0[i]; }
            // Ideal-gas scaling is taken relative to the starting state. The result equals P0 at
            // the initial amounts, Tb and volume 1, and halving the volume doubles it. The Max
            // guard avoids dividing by a zero n0 sum.
            return _rx.P0 * (n / Mathf.Max(1e-4f, n0)) * (_T + 273f) / (_rx.Tb + 273f) / _vol;
        }
        float YieldPct()
        {
            float p = 0, t = 0;
            // The product share is the amount in species with positive nu over the total amount,
            // guarded against a zero total.
            for (int i = 0; i < _n.Length; i++) { t += _n[i]; if (_rx.nu[i] > 0) p += _n[i]; }
            return 100f * p / Mathf.Max(1e-4f, t);
        }
        /// <summary>
        /// Dn is the net change in total amount per unit forward extent, the sum of the
        /// stoichiometric coefficients.
        /// </summary>
        int Dn() { int d = 0; foreach (var n in _rx.nu) d += n; return d; }
        string ProdLab => _rx.lab[_rx.lab.Length - 1];

        /// <summary>
        /// Readings are whole atmospheres when P0 is at least 100, and otherwise are rounded to two
        /// decimals.
        /// </summary>
        string PText(float p) => EquilibriumContent.Bn(_rx.P0 >= 100 ? Mathf.Round(p) : Mathf.Round(p * 100) / 100f, _rx.P0 >= 100 ? "0" : "0.##") + " atm";
        string TText(float t) => EquilibriumContent.Bn(Mathf.RoundToInt(t)) + "°C";


        /// <summary>
        /// The piston height is tied to volume, 3.2 units per unit volume.
        /// </summary>
        void SetVol(float v) { _vol = v; _H = 3.2f * v; }

        /// <summary>
        /// The mapping is piecewise linear: slider 0 gives 1.4, 50 gives 1.0 and 100 gives 0.45. It
        /// is continuous at 50, which is why LoadRx pairs _pVal=50 with volume 1.
        /// </summary>
        static float VolFromSlider(float v) => v <= 50 ? 1.4f - .4f * v / 50f : 1 - .55f * (v - 50f) / 50f;

        // add a history mark before a change
        void Mark() { if (_eqMarks.Count == 0 || _eqMarks[_eqMarks.Count - 1] != _eqHist.Count) _eqMarks.Add(_eqHist.Count); _eqReached = false; _lastChange = _clock; }

        void LoadRx(int i)
        {
            // Live and pooled molecule objects are destroyed rather than recycled, because the new
            // reaction may use different species.
            _rxI = Mathf.Clamp(i, 0, Rxs.Length - 1); _rx = Rxs[_rxI];
            foreach (EMol e in _eqM) if (e.m != null && e.m.g) Zap(e.m.g.gameObject);
            _eqM.Clear();
            foreach (var kv in _eqPool) foreach (Mol m in kv.Value) if (m != null && m.g) Zap(m.g.gameObject);
            _eqPool.Clear();
            _eqQ.Clear();
            // n0 is cloned so the simulation never writes into the reaction definition.
            _n = (float[])_rx.n0.Clone(); _xi = 0; _T = _rx.Tb; _cat = false;
            // _hv is snapped to the new height so the piston does not animate from the previous
            // reaction.
            SetVol(1f); _hv = _H; _pVal = 50;
            _eqHist.Clear(); _eqMarks.Clear(); _eqReached = false; _watch = null; _askD = null; _lastChange = _clock;
            _chWon = false; _eqLog.Clear();
            _tAcc = 0; _micro = 0;
            // The three dial numbers read 0, 1.5·P0 and 3·P0, so the 270° sweep covers zero to
            // three times the starting pressure.
            for (int d = 0; d < _eqDial.Count; d++) SetLabel(_eqDial[d], EquilibriumContent.Bn(_rx.P0 * 3f * d / 2f, "0.#"), Hex("212529"));
            // Reconcile spawns the initial molecules first, because TagReset picks its tag from
            // them.
            Reconcile(); TagReset();
            SetTitle(_rx.f, Color.white); PanelLoad(); ApplyVisuals(0);
        }

        void ResetEq()
        {
            _eqGDone.Clear(); _eqFirst.Clear(); _allTold = false;
            // Free mode is 1 and the guided mode is 0. SetEqMode reloads the starting reaction
            // through LoadRx.
            _eqMode = startInFreeMode ? 1 : 0;
            _rxI = Mathf.Clamp(startReaction, 0, Rxs.Length - 1);
            SetEqMode(_eqMode);
        }

        void SetEqMode(int m)
        {
            _eqMode = m;
            SetText(_hint, m == 1 ? "ঘোরান · জুম করুন · লাল হাতল টেনে পিস্টন নামান-ওঠান" : EquilibriumContent.Hints[0]);
            LoadRx(_rxI);
        }

        // ---------------- molecules ----------------
        EMol AddMol(string sp, Vector3? at)
        {
            Mol m = null;
            // Pooled entries whose GameObject has been destroyed are popped and discarded. A fresh
            // molecule is built only when no usable one remains.
            if (_eqPool.TryGetValue(sp, out var st)) while (st.Count > 0 && (m == null || !m.g)) m = st.Pop();
            if (m == null || !m.g) m = MkMol(_eqMols, sp, null);
            m.g.gameObject.SetActive(true);
            m.g.localScale = Vector3.one * moleculeScale;
            // Without a given position, the molecule spawns inside a ±1.4 box and below the piston
            // face. The upper bound is kept at least 0.4 so the range stays valid when the piston
            // is low.
            m.g.localPosition = at ?? new Vector3(Rnd(-1.4f, 1.4f), Rnd(0.3f, Mathf.Max(0.4f, _hv - 0.3f)), Rnd(-1.4f, 1.4f));
            m.g.localRotation = UnityEngine.Random.rotation;
            EMol e = new EMol { m = m, v = UnityEngine.Random.onUnitSphere };
            _eqM.Add(e);
            return e;
        }

        // remove and recycle; returns where it was
        Vector3 RemMol(EMol e)
        {
            // The molecule is deactivated and stacked per species for reuse. Its position is
            // returned so a replacement can appear in the same spot.
            _eqM.Remove(e);
            Vector3 p = e.m.g.localPosition;
            if (e == _tag) Untag();
            e.m.g.gameObject.SetActive(false);
            if (!_eqPool.TryGetValue(e.m.sp, out var st)) _eqPool[e.m.sp] = st = new Stack<Mol>();
            st.Push(e.m);
            return p;
        }

        int Count(string sp) { int c = 0; foreach (EMol e in _eqM) if (e.m.sp == sp) c++; return c; }
        List<EMol> OfSp(string sp, Vector3 near)
        {
            var l = new List<EMol>();
            foreach (EMol e in _eqM) if (e.m.sp == sp) l.Add(e);
            // The list is sorted by squared distance to near, so callers take the closest
            // molecules first.
            l.Sort((a, b) => (a.m.g.localPosition - near).sqrMagnitude.CompareTo((b.m.g.localPosition - near).sqrMagnitude));
            return l;
        }


        /// <summary>
        /// This keeps each species' on-screen count equal to its amount rounded and clamped to
        /// 0..maxMolecules.
        /// </summary>
        void Reconcile()
        {
            for (int i = 0; i < _rx.sp.Length; i++)
            {
                string sp = _rx.sp[i];
                int want = Mathf.Clamp(Mathf.RoundToInt(_n[i]), 0, maxMolecules);
                List<EMol> have = _eqHave; have.Clear();
                foreach (EMol e in _eqM) if (e.m.sp == sp) have.Add(e);
                // Surplus molecules are taken from the end of the list and their positions are
                // queued.
                while (have.Count > want) { var e = have[have.Count - 1]; have.RemoveAt(have.Count - 1); _eqQ.Add(RemMol(e)); }
                while (have.Count < want)
                {
                    Vector3? p = null;
                    // New molecules reuse queued positions in FIFO order with a little jitter.
                    // Because species are processed in order, a removed reactant's spot can be
                    // filled by a product later in the same pass. New products burst pink and new
                    // reactants burst blue.
                    if (_eqQ.Count > 0) { p = _eqQ[0] + RndV(-.2f, .2f); _eqQ.RemoveAt(0); }
                    have.Add(AddMol(sp, p));
                    if (p.HasValue && Application.isPlaying) Burst(MolView(p.Value), _rx.nu[i] > 0 ? CPink : Hex("74c0fc"), 5, .8f, .1f, .35f);
                }
            }
            // Leftover positions carry over to later calls. A long backlog is dropped so stale
            // spots are not used.
            if (_eqQ.Count > 12) _eqQ.Clear();
        }

        /// <summary>
        /// This converts a point in molecule space into _view space for the burst effects.
        /// </summary>
        Vector3 MolView(Vector3 molLocal) => _view.InverseTransformPoint(_eqMols.TransformPoint(molLocal));


        bool CanFire(int sgn)
        {
            // With sgn=1, species with nu<0 are consumed. With sgn=-1, products are consumed. Each
            // consumed species needs at least |nu| live molecules.
            for (int i = 0; i < _rx.nu.Length; i++) if (_rx.nu[i] * sgn < 0 && Count(_rx.sp[i]) < Mathf.Abs(_rx.nu[i])) return false;
            return true;
        }

        void Fire(int sgn, Color col)
        {
            var con = new List<int>(); var pro = new List<int>();
            // Species are split into consumed and produced for this direction. Species with nu of
            // zero fall into neither list.
            for (int i = 0; i < _rx.nu.Length; i++) { if (_rx.nu[i] * sgn < 0) con.Add(i); else if (_rx.nu[i] * sgn > 0) pro.Add(i); }
            if (con.Count == 0) return;
            var first = OfSp(_rx.sp[con[0]], Vector3.zero);
            if (first.Count == 0) return;
            EMol seed = first[UnityEngine.Random.Range(0, first.Count)];
            // Once the tag has waited more than 3.2 scaled seconds on the first consumed species,
            // the tagged molecule is used as the seed so the golden atom visibly reacts.
            if (_tag != null && _tagTimer > 3.2f && _tag.m.sp == _rx.sp[con[0]]) { seed = _tag; _tagTimer = 0; }
            Vector3 c = seed.m.g.localPosition;

            // The tagged seed and its |nu|-1 nearest partners are removed directly. Its species is
            // then taken off con so the loop below does not remove more of it.
            if (seed == _tag)
            {
                int i = con[0];
                var others = OfSp(_rx.sp[i], c); others.Remove(seed);
                RemMol(seed);
                for (int k = 1; k < Mathf.Abs(_rx.nu[i]) && k - 1 < others.Count; k++) RemMol(others[k - 1]);
                con.RemoveAt(0);
            }
            foreach (int i in con)
            {
                var own = OfSp(_rx.sp[i], c);
                // For other seeds, the seed sorts first at distance zero and is removed along with
                // its nearest partners. Each species loses up to |nu| molecules nearest the
                // reaction point.
                for (int k = 0; k < Mathf.Abs(_rx.nu[i]) && k < own.Count; k++) RemMol(own[k]);
            }
            foreach (int i in pro)
                for (int k = 0; k < Mathf.Abs(_rx.nu[i]); k++) AddMol(_rx.sp[i], c + RndV(-.25f, .25f));
            if (showReactionFlashes) Burst(MolView(c), col, 8, 1, .1f, .4f);
        }

        /// <summary>
        /// The tagged atom's original colour is restored before the references are cleared.
        /// </summary>
        void Untag() { if (_tagAtom) Tint(_tagAtom, _tagAtomCol, _tagAtomCol * .04f); _tagAtom = null; _tag = null; }
        void ApplyTag(EMol o)
        {
            if (_tag != null) Untag();
            if (!showGoldenAtom) return;
            MolAtom n = null;
            // Only the first nitrogen atom is tagged. A molecule without nitrogen leaves no tag,
            // because Untag has already run.
            foreach (MolAtom a in o.m.atoms) if (a.e == "N") { n = a; break; }
            if (n == null) return;
            _tagAtom = n.r; _tagAtomCol = n.c;
            Tint(n.r, CGold, Hex("ffb300") * 1.1f);
            // This counts how often the tag changes species, and separately how often it does so
            // after equilibrium was reached.
            if (_tagWhere != null && _tagWhere != o.m.sp) { _tagSw++; if (_eqReached) _tagSwEq++; }
            _tag = o; _tagWhere = o.m.sp;
        }

        // keep the tag on its molecule, or move it to the nitrogen-bearing molecule nearest its last place
        void TagCheck()
        {
            if (!showGoldenAtom) return;
            // While the tagged molecule is live, only its last position is recorded. After a
            // reaction removes it, the nitrogen-bearing molecule nearest that spot takes the tag.
            if (_tag != null && _eqM.Contains(_tag)) { _tagLast = _tag.m.g.localPosition; return; }
            EMol best = null; float bd = 1e9f;
            foreach (EMol e in _eqM)
            {
                bool has = false; foreach (MolAtom a in e.m.atoms) has |= a.e == "N";
                if (!has) continue;
                float d = (e.m.g.localPosition - _tagLast).sqrMagnitude;
                if (d < bd) { bd = d; best = e; }
            }
            if (best != null) ApplyTag(best);
        }

        void TagReset()
        {
            Untag(); _tagSw = _tagSwEq = 0; _tagWhere = null; _tagTimer = 0; _tagTold = false;
            // The tag starts on the first live molecule of the first species, if any exists.
            foreach (EMol e in _eqM) if (e.m.sp == _rx.sp[0]) { ApplyTag(e); _tagLast = e.m.g.localPosition; break; }
        }

        void PlaceTagGlow()
        {
            if (!_eqTagGlow) return;
            bool on = _tagAtom && _tagAtom.gameObject.activeInHierarchy;
            if (_eqTagGlow.gameObject.activeSelf != on) _eqTagGlow.gameObject.SetActive(on);
            if (!on) return;
            _eqTagGlow.localPosition = _eqMols.InverseTransformPoint(_tagAtom.transform.position);
            // The glow pulses between 0.5 and 1.0 of its strength at 5 rad/s, and its alpha is
            // clamped to 0..1.
            float p = 0.75f + 0.25f * Mathf.Sin(Time.time * 5);
            TintColor(_eqTagGlowR, new Color(1, .83f, .23f, Mathf.Clamp01(0.85f * p * glowStrength)));
        }

        void UpdateEq(float dt)
        {
            if (dt > 0)
            {
                // k is the scaled time step, split into eight substeps for stability.
                float k = dt * simulationSpeed;
                float step = k / 8f;
                for (int s = 0; s < 8; s++)
                {
                    Rates(out float rf, out float rb);
                    float d = (rf - rb) * step;
                    float cap = 1e9f, room = 1e9f;
                    // cap is the largest forward extent the reactants allow (n/|nu|), and room is
                    // the largest backward extent the products allow. For example, a reactant with
                    // n=10 and nu=-2 gives cap 5, so one substep advances at most 1.5.
                    for (int i = 0; i < _rx.nu.Length; i++) { int n = _rx.nu[i]; if (n < 0) cap = Mathf.Min(cap, _n[i] / -n); else room = Mathf.Min(room, _n[i] / n); }
                    // Each substep may use at most 30% of the available amount, and the Max below
                    // floors amounts at zero.
                    d = Mathf.Clamp(d, -0.3f * room, 0.3f * cap);
                    _xi += d;
                    for (int i = 0; i < _rx.nu.Length; i++) _n[i] = Mathf.Max(0, _n[i] + _rx.nu[i] * d);
                }
                Rates(out float rf2, out float rb2);
                // Visible exchanges accumulate with the slower of the two rates, capped at 2.2 per
                // unit time. They happen even at equilibrium, when the net rate is zero.
                _micro += k * Mathf.Min(2.2f, Mathf.Min(rf2, rb2) * 1.5f);
                // A forward firing followed by a backward one leaves species counts unchanged. The
                // pair is skipped unless both directions have enough molecules.
                if (_micro > 1f) { _micro = 0; if (CanFire(1) && CanFire(-1)) { Fire(1, CPink); Fire(-1, Hex("4dabf7")); } }
                Reconcile();
                _tagTimer += k;
                TagCheck();
                MoveMols(dt);
            }
            // Visuals update even when paused (dt of zero or less), but history and Tick run only
            // on real steps.
            ApplyVisuals(dt);
            if (dt <= 0) return;
            // A sample is taken every 0.25 s, so 120 samples cover about 30 s.
            _tAcc += dt; if (_tAcc < .25f) return; _tAcc = 0;
            Rates(out float rfn, out float rbn);
            _eqHist.Add(new Sample { n = (float[])_n.Clone(), rf = rfn, rb = rbn });
            // When the oldest sample is dropped, every mark index shifts down by one, and marks
            // that fall below zero are removed.
            if (_eqHist.Count > 120) { _eqHist.RemoveAt(0); for (int i = _eqMarks.Count - 1; i >= 0; i--) { _eqMarks[i]--; if (_eqMarks[i] < 0) _eqMarks.RemoveAt(i); } }
            Tick(rfn, rbn);
        }

        void MoveMols(float dt)
        {
            // Molecule speed scales with the square root of absolute temperature relative to Tb,
            // so it is 1× at Tb. The ratio is floored at 0.05.
            float sp = moleculeSpeed * Mathf.Sqrt(Mathf.Max(.05f, (_T + 273f) / (_rx.Tb + 273f)));
            float rot = dt * Mathf.Rad2Deg;
            foreach (EMol e in _eqM)
            {
                Transform t = e.m.g;
                // The collision radius is the molecule radius times its scale plus a margin. Wall
                // radius and floor height are shrunk by it so molecules do not poke through.
                float ra = e.m.rad * t.localScale.x + 0.04f;
                float maxR = Mathf.Max(0.05f, 1.9f - ra);
                // bounce between the floor and the piston face
                float floor = ra + 0.05f;
                // The top is held at least at the floor so a very low piston cannot invert the
                // bounds.
                float top = Mathf.Max(floor, _hv - 0.1f - ra);
                Vector3 pos = t.localPosition + e.v * (dt * sp);
                float r = Mathf.Sqrt(pos.x * pos.x + pos.z * pos.z);
                // Past the wall, the position is scaled back onto the wall circle and both
                // horizontal velocity components are reversed.
                if (r > maxR) { pos.x *= maxR / r; pos.z *= maxR / r; e.v.x = -e.v.x; e.v.z = -e.v.z; }
                if (pos.y < floor) { pos.y = floor; e.v.y = Mathf.Abs(e.v.y); }
                if (pos.y > top) { pos.y = top; e.v.y = -Mathf.Abs(e.v.y); }
                t.localPosition = pos;
                // The molecule spins about 57° per second on x and 1.3 times that on y.
                t.Rotate(rot, rot * 1.3f, 0, Space.Self);
            }
        }
    }
}
