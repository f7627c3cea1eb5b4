using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Ixlatia.ChemSpeedrun.Build;
using Ixlatia.ChemSpeedrun.Chem;
using Ixlatia.ChemSpeedrun.Devices;
using Ixlatia.ChemSpeedrun.Localization;

namespace Ixlatia.ChemSpeedrun.M01
{
    /// <summary>
    /// THE Phase-2 instrument (§6.1, C-08). A continuous slider 0.00–2.00 mole, snapping at 0.05, hard
    /// snap to exactly 1.000 within magnetism. The chosen mole count drives EVERY station vessel's
    /// fill level, balloon inflation and digital-scale mass simultaneously, each computed from the
    /// station's formula. At moles = 1.000 the "1 mole" lock indicator goes green; the first
    /// time that happens, OneMoleReached fires (the M01S3 hint-skip hook).
    /// </summary>
    public class MolarMassBench : MonoBehaviour
    {
        /// <summary>What a station is made of and which card/observation the read is for.</summary>
        public class StationSpec
        {
            public string Id;              // "iron"
            public string Formula;         // "Fe"
            public string LabelKey;        // loc key for the on-model name  e.g. "m01.s2.station.iron"
            public string DataKey;         // matches a ChemData/M01/table_stations.csv row
            public string ObservationKey;  // observation written when it is weighed (M01.S2.BENCH_READY)
            public string OpenStep;        // coach-mark step revealed when the station is tapped/hovered
            public Color Colour = Color.white;  // sand colour for a beaker, plate colour for a solid
            public float X;                // x position along the bench rail
            public bool IsGas;             // O2/CO2 fill a balloon instead of a beaker
            /// <summary>Beaker fill fraction at exactly 1 mole; the rest scales linearly with the dial.</summary>
            public float FillAtOneMole = 0.55f;
        }

        /// <summary>A built station. The scene uses the reference to register observations on read.</summary>
        public class Station
        {
            public StationSpec Spec;
            public MolecularFormula Parsed;     // the station's parsed formula
            public Vessel Vessel;               // null for gases
            public GasVessel Gas;               // O2 / CO2 — null for solids
            public DigitalScale Scale;
            public bool HasBeenRead;
            public string Id => Spec.Id;
        }

        // ----------------------------------------------------------------- selector state

        /// <summary>Fires once, the first time the selector reads exactly 1 mole (M01S3 may hide its button).</summary>
        public event Action OneMoleReached;
        /// <summary>Fires when a station is read on a scale (the scene holds the reading panel open after this).</summary>
        public event Action<Station> StationRead;

        /// <summary>Current mole count, after snapping + magnetism.</summary>
        public float Moles { get; private set; }
        /// <summary>True when the dial reads exactly 1.000 (the '1 mole' indicator is green).</summary>
        public bool IsExactlyOneMole => Mathf.Abs(Moles - 1f) < 0.001f;

        [Header("Mole selector")]
        [Tooltip("Slider snaps to this increment.")]
        public float snapIncrement = 0.05f;
        [Tooltip("Within this distance of 1.00 the slider hard-snaps to exactly 1.00.")]
        public float oneMoleMagnetism = 0.04f;

        private readonly List<Station> _stations = new List<Station>();
        private BenchKit _kit;
        private Slider _slider;
        private TMP_Text _valueLabel;     // "1.00 mol" readout
        private Image _lockDot;           // "1 mole" indicator colour
        private bool _announcedOneMole;

        // ================================================================================= build

        /// <summary>
        /// Build the shared Phase-2 mole-counter bench: one station per spec, laid out along the rail,
        /// all driven by the mole dial (call BindSelector once the scene's UI exists). Pointing at a
        /// vessel reveals the spec's coach-mark step node; clicking it (onStationClicked, may be null)
        /// is the harness's deterministic station access.
        /// </summary>
        public static MolarMassBench Build(BenchKit kit, Transform parent, M01Visuals art,
                                           StationSpec[] specs, Action<string> onStationClicked)
        {
            GameObject root = kit.Scope.New("Phase2_MolarMass", parent);
            MolarMassBench bench = root.AddComponent<MolarMassBench>();
            bench._kit = kit;

            // Stations keep the order of specs, and that order is the order ApplyToStations
            // updates them in.
            foreach (StationSpec spec in specs)
                bench._stations.Add(bench.BuildStation(root.transform, spec, art, onStationClicked));

            return bench;
        }

        /// <summary>The shared station template (§4.5): vessel on the scale pan, a name label,
        /// tap target. Gas stations get a balloon instead of a beaker.</summary>
        private Station BuildStation(Transform parent, StationSpec spec, M01Visuals art, Action<string> onClicked)
        {
            GameObject st = _kit.Scope.New("Station_" + spec.Id, parent);
            st.transform.localPosition = new Vector3(spec.X, 0f, 0f);

            // The formula is parsed once at build time; ApplyToStations and MassOf rely on Parsed
            // being set for every station.
            Station result = new Station { Spec = spec, Parsed = MolecularFormula.Parse(spec.Formula) };

            // Digital scale sits under the rail with its pan flush at y=0 (model geometry; see Devices.Scale).
            result.Scale = _kit.Devices.Scale(st.transform, "Scale", Vector3.zero, 0, 0.3f,
                art.scaleBodyMesh, art.deviceMaterial);

            // The vessel and balloon are parented to the pan so they sit on the scale rather than
            // on the station root.
            Transform pan = _kit.Devices.PanOf(result.Scale);

            if (spec.IsGas)
            {
                // A balloon on the pan.
                result.Gas = _kit.Devices.Balloon(pan, "Balloon", new Vector3(0f, 0.20f, 0f), 0.30f, ChemConstants.MolarVolumeStpLitres,
                                                  art.balloonMesh);
                // The gas branch leaves Vessel null and the solid branch leaves Gas null;
                // ApplyToStations checks each for null and so drives only the one that exists.
                _kit.Devices.Clickable(result.Gas.gameObject,
                    colliderSize: new Vector3(0.3f, 0.3f, 0.3f), colliderCentre: new Vector3(0f, 0f, 0f),
                    openDuringSteps: new[] { spec.OpenStep },
                    onClick: () => onClicked?.Invoke(spec.Id),
                    ringHeight: 0.19f);
            }
            else
            {
                result.Vessel = _kit.Devices.Beaker(pan, "Beaker", Vector3.zero, spec.Colour,
                                                    capacityMl: 250f, radius: 0.045f, height: 0.12f,
                                                    glassMesh: art.beakerMesh, glassMaterial: art.glassMaterial);
                _kit.Devices.Clickable(result.Vessel.gameObject,
                    colliderSize: new Vector3(0.1f, 0.14f, 0.1f), colliderCentre: new Vector3(0f, 0.07f, 0f),
                    openDuringSteps: new[] { spec.OpenStep },
                    onClick: () => onClicked?.Invoke(spec.Id),
                    ringHeight: 0.072f);
            }

            // On-model name tag above the vessel.
            _kit.Devices.WorldLabel(st.transform, "NameLabel", new Vector3(0f, 0.42f, 0f),
                                    ChemLoc.T(spec.LabelKey), size: 24f, width: 340f);

            return result;
        }

        /// <summary>
        /// Wire the screen-space mole dial. Called by the scene once its selector UI exists.
        /// </summary>
        public void BindSelector(Slider slider, TMP_Text valueLabel, Image lockDot)
        {
            _slider = slider;
            _valueLabel = valueLabel;
            _lockDot = lockDot;
            if (_slider != null)
            {
                _slider.minValue = 0f;
                _slider.maxValue = 2f;
                _slider.wholeNumbers = false;
                // The slider is not clamped here beyond 0–2, so Moles stays in that range only
                // while the slider stays the source.
                _slider.onValueChanged.AddListener(HandleSlider);
            }
            // Applies the slider's starting value at once so scales, vessels and the readout match
            // the dial before the first change; with no slider the bench shows zero moles.
            HandleSlider(_slider != null ? _slider.value : 0f);
        }

        private void OnDestroy()
        {
            // Removing the listener stops a slider that outlives the bench from calling back into
            // a destroyed component.
            if (_slider != null) _slider.onValueChanged.RemoveListener(HandleSlider);
        }

        // ------------------------------------------------------------- selector behaviour

        /// <summary>Slider change → snap + magnetise → drive every station (§6.1, C-08).</summary>
        private void HandleSlider(float raw)
        {
            // Rounds to the nearest increment first, so the magnetism test sees a grid value; with
            // the defaults 0.97 rounds to 0.95 and is not pulled in, while 0.98 rounds to 1.00 and
            // stays. Keep oneMoleMagnetism below snapIncrement or the pull reaches neighbouring
            // grid steps.
            float snapped = Mathf.Round(raw / snapIncrement) * snapIncrement;
            // Assigning the literal 1f makes IsExactlyOneMole hold despite float error from the
            // multiply above (20 × 0.05 need not be exactly 1).
            if (Mathf.Abs(snapped - 1f) <= oneMoleMagnetism) snapped = 1f;   // hard snap to exact 1.000
            Moles = snapped;

            // SetValueWithoutNotify moves the handle to the snapped value without raising
            // onValueChanged again, so this handler never re-enters itself.
            if (_slider != null && !Mathf.Approximately(_slider.value, snapped))
                _slider.SetValueWithoutNotify(snapped);

            // Stations are driven before the UI refresh and the event, so a OneMoleReached
            // listener already sees every scale and vessel at one mole.
            ApplyToStations();
            RefreshSelectorUi();

            // C-08: the 1-mole event the hint system listens for.
            if (IsExactlyOneMole && !_announcedOneMole)
            {
                // Set before invoking so a listener that moves the slider and comes back to one
                // mole cannot fire the event a second time; the flag is never reset, making it
                // once per bench.
                _announcedOneMole = true;
                OneMoleReached?.Invoke();
            }
        }

        /// <summary>One mole count drives mass + volume on every vessel simultaneously (§6.1).</summary>
        private void ApplyToStations()
        {
            for (int i = 0; i < _stations.Count; i++)
            {
                Station s = _stations[i];
                float mass = s.Parsed.MassForMoles(Moles);
                if (s.Scale != null) s.Scale.SetMass(mass);
                // The fill scales linearly with the spec's one-mole fraction; at the default 0.55
                // and 2 moles this asks for 1.10.
                if (s.Vessel != null) s.Vessel.SetFillFraction(s.Spec.FillAtOneMole * Moles, false);
                // At 0.5 mol the balloon asks for 11.2 L, matching the 22.4 passed when the
                // balloon was built.
                if (s.Gas != null) s.Gas.SetVolumeLitres(ChemConstants.MolarVolumeStpLitres * Moles, false);   // 1 mol ideal gas ≈ 22.4 L (STP)
            }
        }

        /// <summary>'1 mole' lock indicator + the mole readout colour flip to green at exactly 1 mol.</summary>
        private void RefreshSelectorUi()
        {
            if (_valueLabel != null)
            {
                _valueLabel.text = BnNum.Fixed(Moles, 2) + " " + ChemLoc.T("unit.mol");
                // Colour changes need the kit theme; without it the text still updates but keeps
                // its last colour.
                if (_kit != null && _kit.Theme != null)
                    _valueLabel.color = IsExactlyOneMole ? _kit.Theme.success : _kit.Theme.inkPrimary;
            }
            if (_lockDot != null && _kit != null && _kit.Theme != null)
                _lockDot.color = IsExactlyOneMole ? _kit.Theme.success : _kit.Theme.inkMuted;
        }

        // ------------------------------------------------------------------------ queries

        /// <summary>Station by id (null for an unknown id).</summary>
        public Station GetStation(string id)
        {
            // Linear search returns the first match, so with duplicate ids the later stations can
            // never be found by id.
            for (int i = 0; i < _stations.Count; i++)
                if (_stations[i].Id == id) return _stations[i];
            return null;
        }

        /// <summary>
        /// Weigh a station: marks it read and raises StationRead. Returns false until the reading is
        /// legitimate — exactly 1 mole on the dial and the pan settled (§5.3, §6.1).
        /// </summary>
        public bool TryRead(string id)
        {
            Station station = GetStation(id);
            if (station == null) return false;
            // Reads are refused off one mole so every recorded reading is the molar mass itself.
            if (!IsExactlyOneMole) return false;                          // the phase question hinges on exact 1.000 mol
            // Only a scale still settling blocks the read; a station without a scale is read as
            // soon as the dial is at one mole.
            if (station.Scale != null && !station.Scale.IsStable) return false;

            // HasBeenRead is set on every successful call, and StationRead fires again on repeat
            // reads.
            station.HasBeenRead = true;
            StationRead?.Invoke(station);
            return true;
        }

        /// <summary>Current mass of a station vessel at the dial's mole count (0 for an unknown id).</summary>
        public float MassOf(string id)
        {
            Station station = GetStation(id);
            // Computed from Moles rather than read from the scale, so it gives the target mass
            // even while the scale display is still settling.
            return station != null ? station.Parsed.MassForMoles(Moles) : 0f;
        }
    }
}
