/*
 * Runs a radioactivity scene. A NaturalRadioactivity model holds the nucleus state, a
 * NucleusGenerator supplies the nucleon objects, and a RadioActivityVisual spawns pooled alpha,
 * beta and gamma emissions from the emission point. A toggle switches between two modes. In
 * natural mode, Update fires random decay combinations on a timer. In artificial mode the public
 * decay methods and ShootNeutron act on demand, and the artificial controls are visible only then.
 * Each successful decay sets every nucleon vibrating, and element details arrive through the
 * OnRadioactivity event and are written to the text fields.
 */
using System;
using System.Collections;
using Chemistry;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RadioactivityController : MonoBehaviour
{
    public string definition;
    public string naturalDef;
    public string artificialDef;

    [Header("Nucleus Info")]
    #region Nucleus Info
    [SerializeField] NaturalRadioactivity naturalRadioactivity;
    [SerializeField] TextMeshProUGUI elementTitleText;
    [SerializeField] TextMeshProUGUI elementAtomicMassText;
    [SerializeField] TextMeshProUGUI elementProtonsText;
    [SerializeField] TextMeshProUGUI elementNeutronsText;
    [SerializeField] TextMeshProUGUI elementNuclearRadiusText;
    #endregion

    [Header("Radioactivity Controls")]
    #region Radioactivity Controls
    [SerializeField] Toggle naturalRadioactivityToggle;
    [SerializeField] GameObject artificialRadioactivityControls;
    [SerializeField] NucleusGenerator nucleusGenerator;
    [SerializeField] bool showNaturalRadioactivity;
    [SerializeField] float naturalRadioactivityDelay = 3;
    /// <summary>
    /// Seconds accumulated toward naturalRadioactivityDelay; it is reset to zero on each timed
    /// decay.
    /// </summary>
    float naturalRadioactivityDelayCount;
    #endregion

    [Header("Nucleus Vibration and Shake Controls")]
    #region Nucleus Vibration and Shake Controls
    [SerializeField] float vibrationSpeed = 50;
    [SerializeField] bool animationLoop = true;
    #endregion

    [Header("Neutron Shoot Settings")]
    #region Neutron Shoot Settings
    [SerializeField] float neutronSpeed = 5f; // Speed of the neutron towards the nucleus
    [SerializeField] Transform nutronsPrefab;
    [SerializeField] Transform nutronParentTransform;
    [SerializeField] float reachDistance = 0.1f; // Distance at which the neutron "reaches" the nucleus
    #endregion

    #region Nucleus Radioactivity Particle Emissions
    public GenericGameObjectPool alphaPool;
    public GenericGameObjectPool betaPool;
    public GenericGameObjectPool gammaPool;
    #endregion

    #region Radioactive Visual
    [SerializeField] RadioActivityVisual radioActivityVisual;
    [SerializeField] Transform pulsatingObjTransform;
    [SerializeField] Transform emissionPoint;
    ElementDataLoader loader;
    #endregion

    /// <summary>
    /// The event and toggle listeners added here are removed in OnDisable, so each enable is paired
    /// with one disable.
    /// </summary>
    private void OnEnable()
    {
        naturalRadioactivity.OnRadioactivity += UpdateNaturalRadioactivityInfo;
        naturalRadioactivityToggle.onValueChanged.AddListener(OnNaturalRadioactivity);
        // The loader is looked up again on every enable; if none exists, DataInvoker does nothing.
        loader = FindAnyObjectByType<ElementDataLoader>();
        DataInvoker();
        radioActivityVisual.SetEmissionPointPulsatingObject(emissionPoint, pulsatingObjTransform);
    }

    void Start()
    {
        // Start runs once, after the first OnEnable, so on first activation the load is requested
        // twice; later re-enables request it only from OnEnable.
        DataInvoker();
    }

    void DataInvoker()
    {
        if (loader == null) return;
        loader.ManualDataLoadInvoker();
    }

    void Update()
    {
        if (showNaturalRadioactivity)
        {
            // Time.deltaTime is scaled time, so the timer stops while Time.timeScale is 0.
            naturalRadioactivityDelayCount += Time.deltaTime;
            if (naturalRadioactivityDelayCount >= naturalRadioactivityDelay)
            {
                // The counter is zeroed rather than reduced by the delay, so any overshoot in the
                // frame is dropped; with the default 3 s delay, a decay fires on the first frame
                // at or past 3 s.
                naturalRadioactivityDelayCount = 0;
                // Integer Range excludes its maximum, so rand is 0, 1 or 2 with equal chance:
                // alpha only, alpha then beta, or all three. Each call re-checks the proton count,
                // so a later decay in the same case is skipped once that check fails.
                var rand = UnityEngine.Random.Range(0, 3);

                switch (rand)
                {
                    case 0:
                        AlphaDecay();
                        break;
                    case 1:
                        AlphaDecay();
                        BetaDecay();
                        break;
                    case 2:
                        AlphaDecay();
                        BetaDecay();
                        GammaDecay();
                        break;
                    default:
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Natural mode hides the artificial controls and lets Update run the timed decays; turning it
    /// off shows the controls again and freezes the nucleons.
    /// </summary>
    void OnNaturalRadioactivity(bool naturalRadioactivity)
    {
        showNaturalRadioactivity = naturalRadioactivity;
        artificialRadioactivityControls.SetActive(!naturalRadioactivity);
        if (naturalRadioactivity)
        {
            VibrateNucleons();
        }
        else
        {
            StopVibrateNucleons();
        }
    }

    /// <summary>
    /// Speed 0 makes SphereVibration's sine factor 0, so each nucleon sits at its stored position,
    /// while loop false leaves SquashAndStretch at whatever scale it had that frame. Every nucleon
    /// must carry both components.
    /// </summary>
    void StopVibrateNucleons()
    {
        var nList = nucleusGenerator.GetNucleons();
        foreach (var obj in nList)
        {
            obj.GetComponent<SphereVibration>().vibrationSpeed = 0f;
            obj.GetComponent<SquashAndStretch>().loop = false;
        }
    }

    /// <summary>
    /// Applies this controller's speed and loop flag to the nucleons the generator returns at this
    /// moment; nucleons created afterwards are untouched until the next call.
    /// </summary>
    void VibrateNucleons()
    {
        var nList = nucleusGenerator.GetNucleons();
        foreach (var obj in nList)
        {
            obj.GetComponent<SphereVibration>().vibrationSpeed = vibrationSpeed;
            obj.GetComponent<SquashAndStretch>().loop = animationLoop;
        }
    }

    /// <summary>
    /// This is an Artificial radioactivity method, decays nucleus by alpha particle emission
    /// </summary>
    public void AlphaDecay()
    {
        // Every decay path is gated by HasMoreThanOneProton, so once that check fails nothing
        // changes and no particle is shown.
        if (naturalRadioactivity.HasMoreThanOneProton())
        {
            naturalRadioactivity.AlphaDecay();
            VibrateNucleons();
            radioActivityVisual.AlphaDecay(alphaPool);
        }
    }

    /// <summary>
    /// This is an Artificial radioactivity method, decays nucleus by beta particle emission
    /// </summary>
    public void BetaDecay()
    {
        if (naturalRadioactivity.HasMoreThanOneProton())
        {
            naturalRadioactivity.BetaDecay();
            VibrateNucleons();
            radioActivityVisual.BetaDecay(betaPool);
        }
    }

    /// <summary>
    /// This is an Artificial radioactivity method, decays nucleus by gamma particle emission
    /// </summary>
    public void GammaDecay()
    {
        if (naturalRadioactivity.HasMoreThanOneProton())
        {
            naturalRadioactivity.AlphaDecay();
            VibrateNucleons();
            radioActivityVisual.GammaDecay(gammaPool);
        }
    }

    public void ShootNeutron()
    {
        // Without a prefab or a target there is nothing to fly, so the shot is ignored;
        // nutronParentTransform only supplies the start position and is not made the parent.
        if (nutronsPrefab == null || emissionPoint == null) return;
        Transform neutron = Instantiate(nutronsPrefab, nutronParentTransform.position, Quaternion.identity);
        StartCoroutine(MoveNeutronToNucleus(neutron));
    }

    /// <summary>
    /// Moves the neutron at neutronSpeed units per second. MoveTowards never overshoots, so the
    /// loop ends once the gap is within reachDistance; 5 units at the default speed of 5 take about
    /// one second. On arrival the neutron is destroyed and the decay is triggered.
    /// </summary>
    IEnumerator MoveNeutronToNucleus(Transform neutron)
    {
        while (Vector3.Distance(neutron.position, emissionPoint.position) > reachDistance)
        {
            neutron.position = Vector3.MoveTowards(neutron.position, emissionPoint.position, neutronSpeed * Time.deltaTime);
            yield return null;
        }
        Destroy(neutron.gameObject);
        TriggerAllDecays();
    }

    /// <summary>
    /// A neutron hit applies one alpha decay to the nucleus but plays all three emission visuals
    /// together.
    /// </summary>
    void TriggerAllDecays()
    {
        if (naturalRadioactivity.HasMoreThanOneProton())
        {
            naturalRadioactivity.AlphaDecay();
            VibrateNucleons();
            radioActivityVisual.AlphaDecay(alphaPool);
            radioActivityVisual.BetaDecay(betaPool);
            radioActivityVisual.GammaDecay(gammaPool);
        }
    }

    /// <summary>
    /// Null data leaves the previous text in place. The radius is multiplied by 1e15, so 7.2e-15
    /// displays as 7.2fm, and atomic mass shows one decimal.
    /// </summary>
    void UpdateNaturalRadioactivityInfo(PropertiesData data, float nuclearRadius)
    {
        if (data == null) return;
        elementTitleText.text = data.Name;
        elementAtomicMassText.text = string.Format("{0:F1}", data.AtomicMass);
        elementProtonsText.text = string.Format("{0}", data.ProtonNumber);
        elementNeutronsText.text = string.Format("{0}", data.NeutronNumber);
        elementNuclearRadiusText.text = string.Format("{0:F1}fm", nuclearRadius * 1e15f);
    }

    /// <summary>
    /// Besides unhooking the listeners, this destroys the generated nucleus so its nucleons do not
    /// persist while the scene is inactive.
    /// </summary>
    void OnDisable()
    {
        naturalRadioactivity.OnRadioactivity -= UpdateNaturalRadioactivityInfo;
        naturalRadioactivityToggle.onValueChanged.RemoveListener(OnNaturalRadioactivity);
        nucleusGenerator.DestroyNucleus();
    }

}
