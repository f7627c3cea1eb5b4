/*
 * Animates a light-beam demo in stages. One beam sprite travels from the spawn point to the right
 * mirror, back to the half mirror, then on to the inspector. A second beam split off at the half
 * mirror goes to the upper mirror and then the inspector. SetHypoThesis and SetConviction turn on
 * the aether particles and choose the split beam's outbound speed (2.5 or 2) before relaunching
 * through StartStopLight.
 */
using UnityEngine;

public class Sec2MichelsonMorleyExperimentController : MonoBehaviour
{
    public string definition;

    [Header("References")]
    [SerializeField] private Transform lightBeamPrefab;
    [SerializeField] private Transform spawnpoint;
    [SerializeField] private Transform targetHalfReflect;
    [SerializeField] private Transform fullReflectRight;
    [SerializeField] private Transform fullReflectUp;
    [SerializeField] private Transform inspector;

    [Header("Settings")]
    [SerializeField] private float moveSpeed = 5f;
    [SerializeField] private float moveSpeed2 = 2f;
    [SerializeField] private float reachThreshold = 0.1f;

    private Transform currentTarget;
    private Transform currentTarget2;
    private Transform _go;
    private Transform _go2;
    /// <summary>
    /// Only StartStopLight sets this, so Update animates nothing until the launch made in Start.
    /// </summary>
    private bool isMoving = false;
    private bool isReflectedRight = false;
    private bool isHypothesis = false;

    [SerializeField] private ParticleSystem aether;

    ParticleSystem.EmissionModule emissionModule;

    private void Start()
    {
        emissionModule = aether.emission;
        emissionModule.rateOverTime = new ParticleSystem.MinMaxCurve(0f);

        isHypothesis = false;
        StartStopLight();

    }

    [ContextMenu("StartStopLight")]
    public void StartStopLight()
    {
        // Old beams are destroyed first, so a relaunch starts from a single fresh beam.
        if (_go != null)
            Destroy(_go.gameObject);
        if (_go2 != null)
            Destroy(_go2.gameObject);

        _go = null;
        _go = Instantiate(lightBeamPrefab, spawnpoint.position, Quaternion.identity, transform);
        currentTarget = fullReflectRight;
        isMoving = true;
        isReflectedRight = false;
        _go2 = null;
    }

    private void Update()
    {
        if (isMoving && _go != null && targetHalfReflect != null)
        {
            _go.position = Vector3.MoveTowards(_go.position, currentTarget.position, moveSpeed * Time.deltaTime);

            // This check runs against the half mirror on every leg, whatever the current target.
            // It also takes priority over the right-mirror check in the same frame.
            if (Vector3.Distance(_go.position, targetHalfReflect.position) <= reachThreshold)
            {
                _go.GetComponent<SpriteRenderer>().color = Color.green;

                // The split beam is created only once per launch, on the first frame the main beam
                // comes within reach of the half mirror.
                if (_go2 == null)
                {
                    _go2 = Instantiate(lightBeamPrefab, targetHalfReflect.position, Quaternion.Euler(_go.localEulerAngles.x, _go.localEulerAngles.y, 90f), transform);
                    _go2.GetComponent<SpriteRenderer>().color = Color.red;
                    currentTarget2 = fullReflectUp;
                }

                // The main beam is turned 90 degrees and sent to the inspector only on the return
                // leg, after it has reached the right mirror.
                if (isReflectedRight)
                {
                    _go.localEulerAngles = new Vector3(_go.localEulerAngles.x, _go.localEulerAngles.y, 90f);
                    currentTarget = inspector;
                }

            }
            else if (Vector3.Distance(_go.position, fullReflectRight.position) <= reachThreshold)
            {
                // Negating the x scale mirrors the sprite so it faces back toward the half mirror.
                _go.localScale = new Vector3(-_go.localScale.x, _go.localScale.y, _go.localScale.z);
                currentTarget = targetHalfReflect;
                isReflectedRight = true;
                Debug.Log("Beam reached right");
            }

            if (_go2 != null)
            {
                _go2.position = Vector3.MoveTowards(_go2.position, currentTarget2.position, moveSpeed2 * Time.deltaTime);

                if (Vector3.Distance(_go2.position, fullReflectUp.position) <= reachThreshold)
                {
                    // In hypothesis mode the split beam's return leg slows from 2.5 to 2; in the
                    // other mode the speed stays unchanged.
                    moveSpeed2 = isHypothesis ? 2f : moveSpeed2;
                    _go2.localScale = new Vector3(-_go2.localScale.x, _go2.localScale.y, _go2.localScale.z);
                    currentTarget2 = inspector;
                    Debug.Log("Beam reached up");
                }

            }
        }
    }

    public void SetHypoThesis()
    {
        isHypothesis = true;
        emissionModule.rateOverTime = new ParticleSystem.MinMaxCurve(100f);
        moveSpeed2 = 2.5f;
        StartStopLight();

    }

    public void SetConviction()
    {
        isHypothesis = false;
        emissionModule.rateOverTime = new ParticleSystem.MinMaxCurve(100f);
        moveSpeed2 = 2f;
        StartStopLight();
    }
}
