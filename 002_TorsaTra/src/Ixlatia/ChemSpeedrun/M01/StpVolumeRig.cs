using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Ixlatia.ChemSpeedrun.Build;
using Ixlatia.ChemSpeedrun.Devices;
using Ixlatia.ChemSpeedrun.Localization;

namespace Ixlatia.ChemSpeedrun.M01
{
    /// <summary>
    /// Phase 3 — STP & molar volume.
    ///
    /// Built in code. The one mesh binding, the balloon, is handed in from the scene,
    /// so this class never assumes an asset path. Toggling STP animates the balloon's
    /// volume and moves the conditions on the readout.
    /// </summary>
    public class StpVolumeRig : MonoBehaviour
    {
        [Header("Physics")]
        public float roomTemperatureC = 25f;
        public float   pressureAtm       = 1f;
        [Tooltip("Moles of gas in the balloon.")]
        public float   moles             = 1f;

        public bool  IsStp  { get; private set; }
        public float CurrentLitres { get; private set; }

        /// <summary>Listeners — e.g. the phase coroutine waiting for the toggle.</summary>
        public event System.Action<bool> StpChanged;

        BenchKit _kit;
        GasVessel    _balloon;
        LineRenderer _marker;       // the "is this STP?" ring
        SteamPuff    _vapour;
        DigitalReadout _temperature, _pressure;
        Toggle      _toggle;
        TMP_Text    _conditionLabel;

        /// <summary>Diameter of an ideal 22.4 L sphere; the balloon scales from here.</summary>
        const float BalloonDiameterAt22L = 0.30f;

        /// <summary>
        /// Builds the whole phase under one scope: the grid, the balloon, the fixed 22.4 L ring,
        /// the vapour and two readouts. It finishes in room conditions.
        /// </summary>
        public static StpVolumeRig Build(BenchKit kit, Transform parent, M01Visuals art)
        {
            var go = kit.Scope.New("Phase3_STP", parent);
            var rig = go.AddComponent<StpVolumeRig>();
            rig._kit = kit;

            var home = new Vector3(0, 0.34f, 0.12f);

            // A reference grid, always present and unmistakably 22.4 L, so "stretched
            // to the same size" has something to be measured against.
            var grid = kit.Forge.GridMaterial("stp", 8, kit.Theme.gridLine, new Color(0,0,0,0), new Vector2(1, 1));
            // The back and floor grids share one material and size, so both read as the same
            // reference scale.
            kit.Forge.Quad("GridBack",  go.transform, home + new Vector3(0, 0, 0.36f), new Vector3(0.9f, 0.9f, 1), grid);
            kit.Forge.Quad("GridFloor", go.transform, new Vector3(0, 0.001f, 0.12f),
                           new Vector3(0.9f, 0.9f, 1), grid, new Vector3(90, 0, 0));

            // ---- The balloon -------------------------------------------------
            rig._balloon = kit.Devices.Balloon(go.transform, "Balloon", home,
                                              BalloonDiameterAt22L, 22.4f, art.balloonMesh);

            // A ring marks the 22.4 L position — the same scale, never moving.
            var ringRoot = kit.Scope.New("StpMarker", go.transform);
            // The ring sits at the balloon's own home, and its radius is half the 22.4 L diameter.
            // Its outline therefore matches the balloon exactly when the balloon holds 22.4 L.
            ringRoot.transform.localPosition = home;
            rig._marker = kit.Forge.Circle("Ring", ringRoot.transform,
                                           BalloonDiameterAt22L / 2f, kit.Theme.inkMuted, 0.004f, 96, flatOnXZ: false);

            // The cooling burst that plays when "at STP" is switched on.
            rig._vapour = SteamPuff.Build(kit.Forge, go.transform, "CoolingVapour",
                                          home + new Vector3(0, -0.14f, 0), new Color(0.85f, 0.94f, 1f, 0.5f), 16);

            // ---- Conditions readout -----------------------------------------
            rig._temperature = kit.Devices.Readout(go.transform, "TemperatureReadout",
                new Vector3(-0.62f, 0.40f, 0.12f), "nb.observation", "unit.celsius");
            rig._pressure = kit.Devices.Readout(go.transform, "PressureReadout",
                new Vector3(0.62f, 0.40f, 0.12f), "nb.observation", "unit.atm");

            // The rig starts at room conditions, applied immediately so nothing animates and no
            // vapour plays while it is being built. The toggle and label are not bound yet, so
            // those branches are skipped.
            rig.ApplyConditions(stp: false, immediate: true);
            return rig;
        }

        /// <summary>
        /// Wires the control that was generated with the panel. Called by the module
        /// once, after both this rig and the panel exist.
        /// </summary>
        public void BindControls(Toggle toggle, TMP_Text conditionLabel)
        {
            _toggle         = toggle;
            _conditionLabel = conditionLabel;

            if (_toggle != null)
            {
                // The toggle is set to off before the listener is added, so this assignment cannot
                // call SetStp.
                _toggle.isOn = false;
                _toggle.onValueChanged.AddListener(SetStp);
            }
            // Conditions are re-applied so the newly bound label gets its text and colour.
            ApplyConditions(false, immediate: true);
        }

        void OnDestroy()
        {
            // The listener is removed so a toggle that outlives this rig cannot call into a
            // destroyed component.
            if (_toggle != null) _toggle.onValueChanged.RemoveListener(SetStp);
        }

        public void SetStp(bool on)
        {
            ApplyConditions(on, immediate: false);
            // Listeners are raised after ApplyConditions, so IsStp and CurrentLitres already hold
            // the new state when they run.
            StpChanged?.Invoke(on);
        }

        void ApplyConditions(bool stp, bool immediate)
        {
            IsStp = stp;

            // V = nRT/P — at STP the explicit conditions become true, so the volume
            // collapses to its canonical value.
            float tempC = stp ? 0f : roomTemperatureC;
            // Celsius is converted to kelvin; the ratio to T0 only makes sense on an absolute
            // scale.
            float tempK = tempC + 273.15f;
            const float T0 = 273.15f;
            // Worked example: at 25 °C the factor is 298.15 / 273.15 ≈ 1.0915, so 1 mol at 1 atm
            // gives about 24.45 L. The 0.01 atm floor keeps a zero or negative pressure from
            // dividing by zero or flipping the sign.
            float litres = 22.4f * moles * (tempK / T0) / Mathf.Max(0.01f, pressureAtm);

            // At STP the two nominal conditions are 0 °C and 1 atm; the data the
            // learner records is defined then, so snap to 22.4 L exactly.
            if (stp) litres = 22.4f * moles;
            CurrentLitres = litres;

            if (_balloon != null) _balloon.SetVolumeLitres(litres, immediate);

            // The temperature readout shows 0 °C at STP. The pressure readout always shows the
            // field value, because the STP branch does not change pressure.
            if (_temperature != null) _temperature.SetValue(tempC, immediate);
            if (_pressure    != null) _pressure.SetValue(pressureAtm, immediate);

            if (_conditionLabel != null)
            {
                _conditionLabel.text = ChemLoc.T(stp ? "m01.p3.stp.on" : "m01.p3.stp.off");
                if (_kit != null && _kit.Theme != null)
                    _conditionLabel.color = stp ? _kit.Theme.accent : _kit.Theme.accentWarm;
            }

            if (_marker != null && _kit != null && _kit.Theme != null)
            {
                var c = stp ? _kit.Theme.success : _kit.Theme.inkMuted;
                _marker.startColor = _marker.endColor = c;
            }

            // A cooling burst reinforces "0 °C" — played on switching STP ON only,
            // and never while the panel is still assembling.
            if (_vapour != null)
            {
                // Any immediate apply stops the vapour, so building or rebinding never leaves a
                // burst running.
                if (stp && !immediate) _vapour.Play();
                else                   _vapour.Stop();
            }
        }
    }
}
