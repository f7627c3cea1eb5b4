/*
 * Builds a two-sided bench scene and animates it on request. Build creates a shared root, then the
 * left side (a scale with an egg anchor on its pan, a count readout and a label), the right side
 * (a second scale with a zero-scaled carbon pile, an odometer panel and a label) and a thin
 * divider. PlaceOneDozenEggs and PlaceOneMoleCarbon each start coroutines that move those pieces
 * and finish by raising DozenPlaced or MolePlaced. ResetStation stops every coroutine and returns
 * both sides to their built state. Disabling the object also halts a run, so an interrupted run
 * does not raise its completion event.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Ixlatia.ChemSpeedrun.Build;
using Ixlatia.ChemSpeedrun.Chem;
using Ixlatia.ChemSpeedrun.Devices;
using Ixlatia.ChemSpeedrun.Localization;
using Ixlatia.ChemSpeedrun.Util;

namespace Ixlatia.ChemSpeedrun.M01
{
    /// <summary>
    /// Phase 1's two sides, built once so the taps can only drive what already exists.
    ///
    /// LEFT: a grocery scale with 12 eggs dropping onto its pan and a counter climbing with them.
    /// RIGHT: a lab scale with a mole odometer and a carbon pile growing on its pan.
    ///
    /// The claim this station carries is structural, not verbal: 12 eggs weigh ~600 g and
    /// 1 mol of carbon weighs 12 g, so the two pans are not supposed to balance — what is
    /// identical is the NUMBER of things sitting on them.
    /// </summary>
    public class DozenVsMoleStation : MonoBehaviour
    {
        [Header("Analogy")]
        [Tooltip("Mass of one egg in grams. The grocer counts, so this is incidental.")]
        public float eggMassGrams = 50f;
        /// <summary>
        /// Number of eggs DropEggs spawns; the grid in SpawnEgg is four wide, so 12 eggs fill three
        /// rows.
        /// </summary>
        public int eggsPerDozen = 12;

        [Header("Motion")]
        public float eggDropInterval = 0.09f;
        /// <summary>
        /// Seconds for the pile and the lab scale to reach full size and mass; GrowCarbonPile
        /// floors it at 0.05 s so zero or negative values cannot divide by zero or run backwards.
        /// </summary>
        public float pileGrowDuration = 1.1f;

        private BenchKit _kit;
        private M01Visuals _art;
        /// <summary>
        /// Parsed once in Build; its MolarMass is the mass the lab scale ends on.
        /// </summary>
        private MolecularFormula _carbon;

        private Transform _eggAnchor;
        private readonly List<GameObject> _eggs = new List<GameObject>();
        private DigitalReadout _eggCounter;
        private DigitalScale _groceryScale;

        private Transform _carbonPile;
        private AvogadroOdometer _moleCounter;
        private DigitalScale _techScale;

        /// <summary>
        /// Each side sits this far left or right of the root, so the two scales are 1.1 units apart
        /// with the divider at the centre.
        /// </summary>
        private const float SideOffset = 0.55f;

        public event System.Action DozenPlaced;
        public event System.Action MolePlaced;

        public static DozenVsMoleStation Build(BenchKit kit, Transform parent, M01Visuals art)
        {
            var go = kit.Scope.New("Phase1_Analogy", parent);
            var s = go.AddComponent<DozenVsMoleStation>();
            s._kit = kit;
            s._art = art;
            s._carbon = MolecularFormula.Parse("C");

            // Both sides read _kit and _art, so those are assigned before these calls.
            s.BuildLeft(go.transform);
            s.BuildRight(go.transform);
            s.BuildDivider(go.transform);
            return s;
        }

        // ─── Left: eggs ──────────────────────────────────────────────
        private void BuildLeft(Transform parent)
        {
            var side = _kit.Scope.New("LeftSide_Grocery", parent);
            side.transform.localPosition = new Vector3(-SideOffset, 0f, 0f);

            _groceryScale = _kit.Devices.Scale(side.transform, "GroceryScale",
                Vector3.zero, PanSide.Back, 0.34f, _art.scaleBodyMesh, _art.deviceMaterial);

            var pan = _kit.Devices.PanOf(_groceryScale);
            var anchor = _kit.Scope.New("EggAnchor", pan);
            _eggAnchor = anchor.transform;
            // Eggs are parented to this anchor on the scale's pan, so they all share one origin
            // for the grid.
            _eggAnchor.localPosition = Vector3.zero;

            _eggCounter = _kit.Devices.Readout(side.transform, "EggCounter",
                new Vector3(0f, 0.42f, 0f), "m01.p1.caption.count", "unit.items",
                decimals: 0, valueSize: 40f);
            // Starts at zero without animating, matching the empty pan.
            _eggCounter.SetValue(0f, immediate: true);

            _kit.Devices.WorldLabel(side.transform, "EggLabel",
                new Vector3(0f, 0.56f, 0f), ChemLoc.T("m01.p1.label.eggs"), 28f);
        }

        // ─── Right: carbon ───────────────────────────────────────────
        private void BuildRight(Transform parent)
        {
            var side = _kit.Scope.New("RightSide_Lab", parent);
            side.transform.localPosition = new Vector3(SideOffset, 0f, 0f);

            _techScale = _kit.Devices.Scale(side.transform, "TechScale",
                Vector3.zero, PanSide.Front, 0.34f, _art.scaleBodyMesh, _art.deviceMaterial);

            var pan = _kit.Devices.PanOf(_techScale);
            var anchor = _kit.Scope.New("CarbonPile", pan);
            _carbonPile = anchor.transform;
            _carbonPile.localPosition = Vector3.zero;
            _carbonPile.localScale = Vector3.zero;            // grows on press

            // The pile mesh is a flattened sphere inside the zero-scaled anchor, so it stays
            // invisible until GrowCarbonPile scales the anchor up.
            var carbonMat = _kit.Forge.Opaque("carbon_pile", _art.carbonColour, 0.1f, 0f);
            _kit.Forge.Sphere("PileMesh", _carbonPile, new Vector3(0f, 0.022f, 0f),
                new Vector3(0.2f, 0.055f, 0.2f), carbonMat);

            _moleCounter = BuildOdometer(side.transform, new Vector3(0f, 0.42f, 0f));

            _kit.Devices.WorldLabel(side.transform, "CarbonLabel",
                new Vector3(0f, 0.56f, 0f), ChemLoc.T("m01.p1.label.carbon"), 28f);
        }

        private AvogadroOdometer BuildOdometer(Transform parent, Vector3 localPos)
        {
            // At a world scale of 0.0011, the 460 × 140 panel is about 0.51 × 0.15 units across,
            // turned half a turn about the vertical axis.
            var panel = _kit.Ui.WorldPanel("MoleCounter", parent, localPos, new Vector2(460f, 140f),
                worldScale: 0.0011f, localEuler: new Vector3(0f, 180f, 0f));

            var caption = _kit.Ui.Label("Caption", panel, "", 18f, _kit.Theme.inkSecondary,
                TextAlignmentOptions.Top, false);
            ((RectTransform)caption.transform).offsetMin = new Vector2(0f, 96f);

            var value = _kit.Ui.Label("Value", panel, BnNum.Digits("0"), 44f, _kit.Theme.inkMuted,
                TextAlignmentOptions.Center, bold: true);
            ((RectTransform)value.transform).offsetMin = new Vector2(0f, 34f);
            ((RectTransform)value.transform).offsetMax = new Vector2(0f, -28f);

            var mag = _kit.Ui.Label("Magnitude", panel, "", 20f, _kit.Theme.accentWarm,
                TextAlignmentOptions.Bottom, false);
            ((RectTransform)mag.transform).offsetMax = new Vector2(0f, -104f);

            // Bind hands the odometer the three labels just made and the theme; the caption and
            // magnitude labels start with empty text.
            var odo = panel.gameObject.AddComponent<AvogadroOdometer>();
            odo.Bind(value, caption, mag, _kit.Theme);

            return odo;
        }

        // ─── Divider between the two sides ───────────────────────────
        private void BuildDivider(Transform parent)
        {
            // Copies the theme's stroke colour with alpha forced to 1, so the divider is opaque
            // even if the stroke colour is translucent.
            var mat = _kit.Forge.Unlit("divider", new Color(_kit.Theme.panelStroke.r,
                _kit.Theme.panelStroke.g, _kit.Theme.panelStroke.b, 1f));
            // A 0.68-tall quad centred at y 0.34 spans from y 0 to 0.68 in the root's space, a
            // thin vertical line between the sides.
            _kit.Forge.Quad("Divider", parent, new Vector3(0f, 0.34f, 0.18f),
                new Vector3(0.004f, 0.68f, 1f), mat);
        }

        // ─── Actions ─────────────────────────────────────────────────

        /// <summary>Drop the eggs one at a time, climbing the counter and the scale in step.</summary>
        public void PlaceOneDozenEggs()
        {
            // Unity cannot start a coroutine on an inactive object, so the call is dropped when
            // the station is hidden.
            if (!isActiveAndEnabled) return;
            StartCoroutine(DropEggs());
        }

        private IEnumerator DropEggs()
        {
            // Counter and scale update in the same step as each spawn, so after egg i they read i
            // + 1 and (i + 1) × eggMassGrams.
            for (var i = 0; i < eggsPerDozen; i++)
            {
                SpawnEgg(i);
                if (_eggCounter != null) _eggCounter.SetValue(i + 1);
                if (_groceryScale != null) _groceryScale.SetMass((i + 1) * eggMassGrams);
                yield return new WaitForSeconds(eggDropInterval);
            }
            // Raised once the last egg has spawned and its wait is over; that egg may still be
            // falling, since each fall runs in its own coroutine.
            DozenPlaced?.Invoke();
        }

        private void SpawnEgg(int index)
        {
            if (_eggAnchor == null) return;
            const int cols = 4;
            // Worked case: index 6 gives row 1, col 2, so x = (2 − 1.5) × 0.055 ≈ 0.028 and z = 0;
            // row 0 sits at z −0.06 and row 2 at +0.06.
            var row = index / cols;
            var col = index % cols;
            // Eggs land in a four-wide grid centred on the pan.
            var target = new Vector3((col - (cols - 1) / 2f) * 0.055f, 0.016f,
                (row - 1f) * 0.06f);

            // An assigned egg material is used as is; otherwise a new opaque material is built
            // from eggColour on each spawn.
            var mat = _art.eggMaterial != null ? _art.eggMaterial
                : _kit.Forge.Opaque("egg", _art.eggColour, 0.28f, 0f);

            GameObject egg;
            // Each egg is created 0.25 above its grid spot and then falls onto it.
            if (_art.eggMesh != null)
                egg = _kit.Forge.FromMesh("Egg" + index, _eggAnchor, _art.eggMesh, mat,
                    target + Vector3.up * 0.25f);
            else
                egg = _kit.Forge.Sphere("Egg" + index, _eggAnchor, target + Vector3.up * 0.25f,
                    new Vector3(0.050f, 0.034f, 0.038f), mat);

            // Random yaw so the eggs do not all face the same way.
            egg.transform.localRotation = Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f);
            _eggs.Add(egg);
            StartCoroutine(DropTo(egg.transform, target));
        }

        private IEnumerator DropTo(Transform t, Vector3 target)
        {
            var from = t.localPosition;
            var p = 0f;
            // The null check ends the fall quietly if the egg is destroyed while falling.
            while (p < 1f && t != null)
            {
                // p advances by 5.5 per second, so each fall lasts about 0.18 s regardless of
                // frame rate.
                p += Time.deltaTime * 5.5f;
                t.localPosition = Vector3.Lerp(from, target, Ease.OutQuad(p));
                yield return null;
            }
            // Snaps to the exact target, since the last eased step is not guaranteed to land
            // exactly on it.
            if (t != null) t.localPosition = target;
        }

        /// <summary>Add one mole's worth of carbon: the odometer rolls while the pile grows beside it.</summary>
        public void PlaceOneMoleCarbon()
        {
            if (!isActiveAndEnabled) return;
            StartCoroutine(GrowCarbonPile());
        }

        private IEnumerator GrowCarbonPile()
        {
            // The odometer is started first so it runs alongside the pile growth instead of after
            // it.
            if (_moleCounter != null) _moleCounter.Play();

            var p = 0f;
            while (p < 1f)
            {
                // With the default 1.1 s, p reaches 1 after about 1.1 s; the clamp keeps the eased
                // value within 0 to 1 on the final frame.
                p += Time.deltaTime / Mathf.Max(0.05f, pileGrowDuration);
                var e = Ease.OutCubic(Mathf.Clamp01(p));
                if (_carbonPile != null) _carbonPile.localScale = Vector3.one * e;
                // Mass follows the same eased factor as the pile, so when the pile is at half size
                // the scale shows half of the molar mass.
                if (_techScale != null) _techScale.SetMass(_carbon.MolarMass * e);
                yield return null;
            }
            // Final values are set outright so the pile and scale end exactly at full size and one
            // molar mass, whatever the last frame's step.
            if (_carbonPile != null) _carbonPile.localScale = Vector3.one;
            if (_techScale != null) _techScale.SetMass(_carbon.MolarMass);
            MolePlaced?.Invoke();
        }

        /// <summary>Clear both sides so the phase can be shown again from the start.</summary>
        public void ResetStation()
        {
            // Stopping coroutines first keeps DropEggs from spawning more eggs into the list being
            // cleared, and keeps either completion event from firing after the reset.
            StopAllCoroutines();
            for (var i = 0; i < _eggs.Count; i++)
                if (_eggs[i] != null) Destroy(_eggs[i]);
            _eggs.Clear();
            if (_eggCounter != null) _eggCounter.SetValue(0f, immediate: true);
            if (_groceryScale != null) _groceryScale.ClearPan();
            if (_techScale != null) _techScale.ClearPan();
            if (_carbonPile != null) _carbonPile.localScale = Vector3.zero;
            if (_moleCounter != null) _moleCounter.ResetDisplay();
        }

        /// <summary>
        /// Halts any drop or growth in progress when the object is disabled; pieces stay where they
        /// stopped until ResetStation runs.
        /// </summary>
        private void OnDisable() { StopAllCoroutines(); }
    }
}
