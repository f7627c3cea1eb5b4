/*
 * Shows a pair of amplitude arrows for a few seconds each time point 5 of the red wave reaches its
 * crest. A crest event resets both arrows to their starting local positions, shifted 0.12 left,
 * and shows them. Update then slides them right, and a countdown hides them together.
 */
using UnityEngine;
using static ObjectDestroyEventHandler;
using static ProgressiveWaveRenderar;

public class SubAmplitudeSimDefition : MonoBehaviour
{

    [SerializeField] private SuperPositionofWaves superPositionofWaves;
    [SerializeField] private Transform upArrow;
    [SerializeField] private Transform downArrow;
    [SerializeField] private float translateSpeed = 2.4f;
    [SerializeField] private float elapsedTime = 3.5f;
    Vector3 upPos;
    Vector3 downPos;
    private void Start()
    {
        superPositionofWaves.OnWaveRPoint5ReachedTop += SuperPositionofWaves_OnWaveRPoint5ReachedTop;
        upPos = upArrow.localPosition;
        downPos = downArrow.localPosition;
    }
    /// <summary>
    /// Despite its name, true means the countdown is running. It starts true, so the first
    /// countdown begins at once, and crest events are ignored until the arrows have hidden.
    /// </summary>
    bool isDeactivated = true;
    private void SuperPositionofWaves_OnWaveRPoint5ReachedTop(Vector3 obj)
    {
        if (gameObject.activeInHierarchy)
        {
            InstantiateIndicatorBar(obj);
        }
    }
    private void InstantiateIndicatorBar(Vector3 e)
    {
        if (!isDeactivated)
        {
            upArrow.localPosition = upPos + new Vector3(-0.12f, 0f, 0f);
            downArrow.localPosition = downPos + new Vector3(-0.12f, 0f, 0f);

            upArrow.gameObject.SetActive(true);
            downArrow.gameObject.SetActive(true);
            isDeactivated = true;
        }




    }

    // Update is called once per frame
    void Update()
    {
        // Countdown runs only while arrows are active or pending hide.
        if (isDeactivated) elapsedTime -= Time.deltaTime;
        if (upArrow != null) BarTextTransformation(upArrow);
        if (downArrow != null) BarTextTransformation(downArrow);
    }

    private void BarTextTransformation(Transform transform)
    {
        transform.Translate(Vector3.right * translateSpeed * Time.deltaTime);
        // Both arrows hide together when time runs out.
        if (elapsedTime <= 0 && isDeactivated == true)
        {
            if (upArrow != null) upArrow.gameObject.SetActive(false);
            if (downArrow != null) downArrow.gameObject.SetActive(false);
            isDeactivated = false;
            // The reset uses the literal 3.5, so the serialized elapsedTime only sets the first
            // countdown. At the default translateSpeed of 2.4, the arrows move 8.4 units during
            // one countdown.
            elapsedTime = 3.5f;
        }
    }
}
