/*
 * Runs a gas-in-a-box simulation: a pump handle spawns particles of the selected heavy or light
 * type, a volume handle moves the box's left wall, and a temperature controller heats or cools the
 * gas. Each frame, pressure is computed from particle count, temperature and wall distance in
 * ideal-gas form, then shown on a dial and as text. Past a threshold it pushes the lid off. A
 * constant-pressure mode moves the wall to hold pressure, and a constant-volume mode locks the
 * handle. Particle lists and per-type counts drive the pump indicator and the speed and
 * kinetic-energy histograms, which callers rebuild on demand.
 */
using System.Collections.Generic;
using UnityEngine;

public class GasProperties : MonoBehaviour
{
    public enum GasType
    {
        HEAVY,
        LIGHT
    }

    public enum PressureUnit
    {
        NM,
        ATM
    }

    public GameObject gasItem;

    public PumpHandle gasHandle;
    public Transform gasReleasePoint;
    public int fullPercentGasAmount = 50;

    public SpriteRenderer selectedGasTypeRenderer;

    public float randomGasInitXRange = 0.5f;
    public float randomGasInitYRange = 0.5f;

    public VolumeHandle volumeHandle;
    public Transform volumeRightSidePosition;
    public Transform volumeBottomPosition;
    /// <summary>
    /// Wall distance captured when the volume handle is grabbed; VolumeUpdateEnd divides particle
    /// offsets by it to rescale their positions.
    /// </summary>
    private float prevLeftSideDistanceFromRightSide;

    /// <summary>
    /// Every spawned particle still in the box; entries leave only through CountGasExit or
    /// ResetSimulation.
    /// </summary>
    private List<GameObject> gas = new List<GameObject>();

    private float currentTempInKelvin;
    public float initTempInKelvin = 300f;

    public TemperatureController temperatureController;
    public GameObject temperatureMeter;
    public TMPro.TextMeshPro temperatureText;
    public float fullTemperatureInMeter = 1000;
    public float temperatureMeterUpdateFactor = 1f;
    public float temperatureUpdateFactor = 300;

    public GameObject pressureMeter;
    public TMPro.TextMeshPro pressureText;
    public float pressure;
    public float R = 8.31f;

    /// <summary>
    /// Distance from the movable wall to the right side; UpdatePressure multiplies it by 10 for the
    /// volume term, and it starts at 10.
    /// </summary>
    private float currentLeftSideDistanceFromRightSide;

    public GameObject lid;
    private LidController lidController;
    public float maxPressure = 20400;
    public float lidRemoveForce = 2f;

    /// <summary>
    /// Total used for pressure; CountGas resyncs it to the list size and CountGasExit decrements
    /// it.
    /// </summary>
    private int gasCount;

    public GasExit gasExit;

    public GameObject lidTrigger;
    /// <summary>
    /// removeLid latches once the lid is pushed so the force is applied only once; setting
    /// returnLid clears both flags and resets the lid animation on the next frame.
    /// </summary>
    public bool returnLid;
    public bool removeLid;

    public PressureUnit currentPressureUnit;

    public GameObject gasAmountIndicator;
    public GameObject lightGasItem;
    public GameObject heavyGasItem;

    public int maxHeavyGasCount = 1000;
    public int maxLightGasCount = 1000;
    private int lightGasCount;
    private int heavyGasCount;

    public GasType currentGasType;
    public GasSelector heavyGasSelector;
    public GasSelector lightGasSelector;
    public Color heavyGasSelectionColor = Color.blue;
    public Color lightGasSelectionColor = Color.red;

    /// <summary>
    /// Histograms with particle counts as values, keyed by truncated speed or kinetic-energy
    /// bucket, rebuilt by CalculateParticlesSpeed and CalculateParticlesKineticEnergy.
    /// </summary>
    public Dictionary<int, int> heavyGasSpeeds = new Dictionary<int, int>();
    public Dictionary<int, int> lightGasSpeeds = new Dictionary<int, int>();
    public Dictionary<int, int> heavyGasKEs = new Dictionary<int, int>();
    public Dictionary<int, int> lightGasKEs = new Dictionary<int, int>();

    public float heavyParticlesAvgSpeed;
    public float lightParticlesAvgSpeed;
    private float heavyParticleTotalSpeed;
    private float lightParticleTotalSpeed;

    public Transform moleculesParent;

    public float volumeUpdateRateX = 0.1f;

    void OnEnable()
    {
        // Each enable runs Init, which subscribes handlers to the handles, temperature controller,
        // exit trigger and both selectors.
        Init();
    }

    private void Init()
    {
        gasHandle.OnHandlePushPercent += ReleaseGas;

        volumeHandle.OnHandleGrabLeftSidePosition += VolumeUpdateStart;
        volumeHandle.OnHandleReleaseLeftSidePosition += VolumeUpdateEnd;
        volumeHandle.OnHandleMove += VolumeUpdate;

        currentTempInKelvin = initTempInKelvin;
        UpdateTemperatureMeter();
        temperatureController.OnTemperatureUpdate += UpdatingTemperature;

        currentLeftSideDistanceFromRightSide = 10;

        gasExit.OnGasExit += CountGasExit;
        lidController = lid.GetComponent<LidController>();

        // Both selectors switch the prefab that ReleaseGasByCount spawns and the swatch colour,
        // then refresh the pump indicator for the chosen type.
        heavyGasSelector.OnGasTypeSelection += (GasType type) =>
        {
            currentGasType = type;
            selectedGasTypeRenderer.color = heavyGasSelectionColor;
            gasItem = heavyGasItem;

            UpdateGasPercentOnPump();
        };

        lightGasSelector.OnGasTypeSelection += (GasType type) =>
        {
            currentGasType = type;
            selectedGasTypeRenderer.color = lightGasSelectionColor;
            gasItem = lightGasItem;

            UpdateGasPercentOnPump();
        };

        // Heavy gas stays the default until a selector is clicked.
        selectedGasTypeRenderer.color = heavyGasSelectionColor;
        gasItem = heavyGasItem;
    }

    public void VolumeUpdate(Vector3 vector)
    {
        var volumeConstant = 8f;
        // The wall's x maps to the lid trigger's width: x = -5 gives 3 - (-5) = 8 and a scale of 8
        // / 8 = 1, while x = -1 gives 0.5.
        var newVolume = 3f - vector.x;
        lidTrigger.transform.localScale = new Vector3(newVolume / volumeConstant, lidTrigger.transform.localScale.y,
            lidTrigger.transform.localScale.z);
    }

    private void CountGasExit(GameObject gasItem)
    {
        // Decrements the count for the exiting particle's own type, read from its GasItem rather
        // than from the current selection.
        var g = gasItem.GetComponent<GasItem>();
        if (g.type == GasType.HEAVY)
        {
            heavyGasCount--;
        }
        else if (g.type == GasType.LIGHT)
        {
            lightGasCount--;
        }

        gasCount--;
        gas.Remove(gasItem);
        UpdateGasPercentOnPump();
    }

    void Update()
    {
        // Pressure is updated before ControlLid so the lid check sees this frame's value.
        UpdatePressure();
        ControlLid();

        // Each frame the handle is nudged by volumeUpdateRateX in the direction that brings
        // pressure back to constantPressure. The wall distance is then re-read from the handle for
        // the next pressure.
        if (pressureConstant)
        {
            if (pressure > constantPressure)
            {
                volumeHandle.UpdateVolume(volumeUpdateRateX, true);
            }
            else if (pressure < constantPressure)
            {
                volumeHandle.UpdateVolume(volumeUpdateRateX, false);
            }

            currentLeftSideDistanceFromRightSide = Mathf.Abs(volumeRightSidePosition.position.x -
                                                             volumeHandle.gameObject.transform.position.x);
        }
        else
        {
            // Otherwise constantPressure tracks the live pressure, so switching the mode on holds
            // whatever pressure was current at that moment.
            constantPressure = pressure;
        }

        // Constant volume locks the handle against dragging and volume updates; this state is
        // reapplied every frame.
        if (volumeConstant)
        {
            volumeHandle.volumeUpdate = false;
            volumeHandle.EnableHandle(false);
        }
        else
        {
            volumeHandle.volumeUpdate = true;
            volumeHandle.EnableHandle(true);
        }
    }

    public bool volumeConstant;
    public bool pressureConstant;
    private float constantPressure;

    public void CalculateParticlesKineticEnergy()
    {
        heavyGasKEs.Clear();
        lightGasKEs.Clear();

        foreach (var p in gas)
        {
            CalculateParticleKineticEnergy(p);
        }
    }

    /// <summary>
    /// Uses the ke that GasItem.Update computed on its last frame and counts the particle in its
    /// type's bucket.
    /// </summary>
    void CalculateParticleKineticEnergy(GameObject g)
    {
        var go = g.GetComponent<GasItem>();
        var ke = go.ke;

        // In float arithmetic the divide and multiply by 3 cancel, so the key is ke + 2 truncated:
        // a kinetic energy of 4.5 gives 6.5, stored under 6.
        var equDivision = (int) ((ke + 2) / 3 * 3);

        if (go.type == GasType.HEAVY)
        {
            if (!heavyGasKEs.ContainsKey(equDivision))
                heavyGasKEs[equDivision] = 1;
            else
            {
                heavyGasKEs[equDivision]++;
            }
        }
        else if (go.type == GasType.LIGHT)
        {
            if (!lightGasKEs.ContainsKey(equDivision))
                lightGasKEs[equDivision] = 1;
            else
            {
                lightGasKEs[equDivision]++;
            }
        }
    }

    public void CalculateParticlesSpeed()
    {
        heavyParticleTotalSpeed = 0;
        lightParticleTotalSpeed = 0;

        heavyGasSpeeds.Clear();
        lightGasSpeeds.Clear();

        foreach (var p in gas)
        {
            CalculateParticleSpeed(p);
        }

        // Divides the truncated speed totals by the per-type counts that CountGas and CountGasExit
        // maintain.
        heavyParticlesAvgSpeed = heavyParticleTotalSpeed / heavyGasCount;
        lightParticlesAvgSpeed = lightParticleTotalSpeed / lightGasCount;
    }

    void CalculateParticleSpeed(GameObject g)
    {
        var go = g.GetComponent<GasItem>();
        var velocity = go.velocity;

        if (go.type == GasType.HEAVY)
        {
            if (!heavyGasSpeeds.ContainsKey((int) velocity))
                heavyGasSpeeds[(int) velocity] = 1;
            else
            {
                heavyGasSpeeds[(int) velocity]++;
            }

            // Speeds are truncated both for the histogram key and the running total, so 3.9 counts
            // as 3.
            heavyParticleTotalSpeed += (int) velocity;
        }
        else if (go.type == GasType.LIGHT)
        {
            if (!lightGasSpeeds.ContainsKey((int) velocity))
                lightGasSpeeds[(int) velocity] = 1;
            else
            {
                lightGasSpeeds[(int) velocity]++;
            }

            lightParticleTotalSpeed += (int) velocity;
        }
    }

    void ControlLid()
    {
        // Crossing maxPressure pushes the lid once; removeLid stays true until returnLid is
        // raised, so the force isn't reapplied every frame.
        if (pressure >= maxPressure && !removeLid)
        {
            removeLid = true;
            lidController.ApplyPressure(lidRemoveForce);
        }

        if (returnLid)
        {
            returnLid = false;
            removeLid = false;
            lidController.ResetAnimation();
        }
    }

    void UpdatePressure()
    {
        // Example: 50 particles at 300 K with the wall 10 units away give 50 × 8.31 × 300 / 100 =
        // 1246.5, shown as 1246 in Nm⁻² mode.
        var realWorldDistance = 10f * currentLeftSideDistanceFromRightSide;
        pressure = gasCount * R * currentTempInKelvin / realWorldDistance;

        var unitStr = currentPressureUnit == PressureUnit.NM ? "Nm<sup>-2" : "atm";
        var displayPressure = currentPressureUnit == PressureUnit.NM ? pressure : GasUtils.NmToAtm(pressure);

        pressureText.text = $"{(int) displayPressure}{unitStr}";

        // The angle uses the displayed value, so 1246.5 turns the needle to 102 - 12.465 ≈ 89.5
        // degrees, and the needle sits differently in atm mode.
        var rot = 102 - displayPressure / 100f;
        pressureMeter.transform.rotation = Quaternion.Euler(0, 0, rot);
    }

    private void UpdatingTemperature(bool update, TemperatureController.TemperatureType type, float percent)
    {
        // The temperature change is applied first so the meter and particle speeds see the new
        // value.
        if (update)
        {
            UpdateTemperature(type, percent);
            UpdateTemperatureMeter();
            UpdateGasItemsSpeed(type, percent);
        }
    }

    private void UpdateGasItemsSpeed(TemperatureController.TemperatureType type, float percent)
    {
        // Speed changes scale with temperature: at 600 K each HEAT event adds 600 / 300 = 2 to
        // every particle, and COOL subtracts 2 only while below 950 K; other types leave speeds
        // alone.
        var speed = currentTempInKelvin / temperatureUpdateFactor;

        foreach (var g in gas)
        {
            var gasItem = g.GetComponent<GasItem>();
            if (type == TemperatureController.TemperatureType.HEAT)
            {
                gasItem.UpdateSpeed(speed);
                continue;
            }

            if (type == TemperatureController.TemperatureType.COOL)
            {
                if (currentTempInKelvin < 950)
                {
                    gasItem.UpdateSpeed(-speed);
                }
            }
        }
    }

    private void UpdateTemperature(TemperatureController.TemperatureType type, float percent)
    {
        // The step is truncated to whole kelvin, so with a factor of 1 a percent of 0.7 changes
        // nothing and 5.4 changes the temperature by 5.
        var updatePercentage = (int) (temperatureMeterUpdateFactor * percent);
        if (type == TemperatureController.TemperatureType.HEAT)
        {
            currentTempInKelvin += updatePercentage;
        }
        else if (type == TemperatureController.TemperatureType.COOL)
        {
            currentTempInKelvin -= updatePercentage;
            if (currentTempInKelvin < 0)
                currentTempInKelvin = 0;
        }
        else
        {
            // Any type other than HEAT or COOL resets to initTempInKelvin; SetSTP relies on this.
            currentTempInKelvin = initTempInKelvin;
        }
    }

    private void UpdateTemperatureMeter()
    {
        // Unit 0 shows kelvin and any other unit shows Celsius; the bar fills by the displayed
        // value over fullTemperatureInMeter, so 300 K gives a height of 0.3.
        var temp = (int) temperatureController.currentUnit == 0
            ? currentTempInKelvin
            : GasUtils.KelvinToCelcius(currentTempInKelvin);
        var unitStr = (int) temperatureController.currentUnit == 0 ? "K" : "°C";
        temperatureText.text = $"{(int) temp}{unitStr}";

        var amount = Mathf.Clamp(temp, 0, fullTemperatureInMeter) / fullTemperatureInMeter;
        temperatureMeter.transform.localScale = new Vector3(1, amount, 1);
    }

    private void VolumeUpdateEnd(Vector3 vector)
    {
        // Particles are rescaled proportionally toward the right side: if the wall moves from 10
        // to 5 units away, a particle 4 units from the right ends up 2 away. VolumeUpdateStart
        // must have run first.
        currentLeftSideDistanceFromRightSide = Mathf.Abs(volumeRightSidePosition.position.x - vector.x);

        for (var i = 0; i < gas.Count; i++)
        {
            var pos = gas[i].transform.position;

            var xDist = Mathf.Abs(volumeRightSidePosition.position.x - pos.x);
            var percentage = xDist / prevLeftSideDistanceFromRightSide;
            var relativeLeftSideDistanceFromRightSide = currentLeftSideDistanceFromRightSide * percentage;
            pos.x = volumeRightSidePosition.position.x - relativeLeftSideDistanceFromRightSide;
            gas[i].transform.position = pos;
        }

        // Releases the pause set when the handle was grabbed.
        Time.timeScale = 1;
    }

    private void VolumeUpdateStart(Vector3 vector)
    {
        // Freezes the simulation while the handle is dragged, so particles stay put until they are
        // rescaled on release.
        Time.timeScale = 0;
        prevLeftSideDistanceFromRightSide = Mathf.Abs(volumeRightSidePosition.position.x - vector.x);
    }

    void ReleaseGas(float percent)
    {
        // A push of 0.5 with the default 50 releases 25 particles; the product is truncated.
        var gasItemToRelease = (int) (fullPercentGasAmount * percent);
        ReleaseGasByCount(gasItemToRelease);
    }

    public void ReleaseGasByCount(int gasItemToRelease)
    {
        // The loop runs count times, matching what CountGas adds to the per-type total.
        for (var i = 0; i < gasItemToRelease; i++)
        {
            var randomX = Random.Range(-randomGasInitXRange, randomGasInitXRange);
            var randomY = Random.Range(-randomGasInitYRange, randomGasInitYRange);

            // Spawns whichever prefab the last selector chose, scattered around the release point
            // within the random ranges.
            var newGas = Instantiate(gasItem,
                new Vector3(gasReleasePoint.position.x + randomX, gasReleasePoint.position.y + randomY,
                    gasReleasePoint.position.z), Quaternion.identity);
            newGas.transform.parent = moleculesParent;

            gas.Add(newGas);
        }

        CountGas(gasItemToRelease);

        UpdateGasPercentOnPump();
    }

    private void CountGas(int amount)
    {
        // gasCount is resynced from the list, while the whole amount is credited to the currently
        // selected type.
        gasCount = gas.Count;
        if (currentGasType == GasType.HEAVY)
        {
            heavyGasCount += amount;
        }
        else if (currentGasType == GasType.LIGHT)
        {
            lightGasCount += amount;
        }
    }

    private void UpdateGasPercentOnPump()
    {
        // Shows only the selected type's share of its maximum: 250 heavy particles out of 1000
        // give a height of 0.25.
        var percent = currentGasType == GasType.HEAVY
            ? heavyGasCount * 1f / maxHeavyGasCount
            : lightGasCount * 1f / maxLightGasCount;

        gasAmountIndicator.transform.localScale = new Vector3(1, percent, 1);
    }

    public void ResetSimulation()
    {
        // The gas list and gasCount are cleared here after destroying, so pressure starts from
        // zero particles.
        foreach (var g in gas)
        {
            Destroy(g);
        }

        gas.Clear();
        gasCount = 0;

        // Restores the starting wall distance, unit, temperature and type counts; the swatch and
        // the prefab chosen by a selector are left as they are.
        currentGasType = GasType.HEAVY;
        currentLeftSideDistanceFromRightSide = 10;
        currentPressureUnit = PressureUnit.NM;
        currentTempInKelvin = 300f;
        heavyGasCount = 0;
        lightGasCount = 0;
        Time.timeScale = 1;
    }

    public void SetSTP()
    {
        // The NEUTRAL call below takes the reset branch of UpdateTemperature, so the temperature
        // becomes 273 K and the meter updates; particle speeds stay unchanged.
        initTempInKelvin = 273;
        pressure = 101300;

        UpdatingTemperature(true, TemperatureController.TemperatureType.NEUTRAL, 1f);
    }
}
