/*
 * Plays a staged wavefront animation by growing transforms and an image fill while not paused.
 * Each Update advances only the earliest unfinished stage and returns. The stages run in this
 * order: this object's own scale, the main circle, activating and then growing the secondary
 * wavefronts, and finally the secondary circle and the image fill. Start and ResetSimulation reset
 * every element to the same starting values.
 */
using UnityEngine;
using UnityEngine.UI;

public class ParticleWaveHuygensPrinciple : MonoBehaviour
{
    [SerializeField] private Transform mainWaveCircle;
    [SerializeField] private Transform secondaryWaveCircle;
    [SerializeField] private Transform[] secondaryWaveFrontsCircle;
    [SerializeField] private Image secondwaveFrontImage;


    [SerializeField] private float scaleSpeed = 10f;
    [SerializeField] private bool isPaused = true;

    private void Start()
    {
        mainWaveCircle.localScale = new Vector3(3f, 3f, 3f);

        secondwaveFrontImage.fillAmount = 0.01f;
        secondwaveFrontImage.gameObject.SetActive(false);

        secondaryWaveCircle.localScale = Vector3.one;

        foreach (var secondaryWaveCircle in secondaryWaveFrontsCircle)
        {
            secondaryWaveCircle.parent.gameObject.SetActive(false);
            secondaryWaveCircle.parent.localScale = new Vector3(0.01f, 0.01f, 0.01f);
            secondaryWaveCircle.localScale = new Vector3(2.5f, 2.5f, 2.5f);
        }

        transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
    }

    void Update()
    {
        if (isPaused) return;

        // Growth is proportional to the current scale, a factor of 1 + deltaTime × scaleSpeed per
        // frame. At speed 10 with 0.02 s frames, going from 0.01 to 0.03 takes seven frames.
        if (transform.localScale.x < 0.03f)
        {
            transform.localScale += transform.localScale * Time.deltaTime * scaleSpeed;
            return;
        }

        if (mainWaveCircle.localScale.x < 51f)
        {
            mainWaveCircle.localScale += mainWaveCircle.localScale * Time.deltaTime * scaleSpeed;

            // Later stages wait until the main circle reaches 31, then run while it keeps growing
            // toward 51.
            if (mainWaveCircle.localScale.x < 31f) return;
        }

        // Only the first wavefront is checked, so the array must not be empty and all wavefronts
        // are treated as one group.
        if (!secondaryWaveFrontsCircle[0].transform.parent.gameObject.activeInHierarchy)
        {
            foreach (var waveFront in secondaryWaveFrontsCircle)
            {
                waveFront.parent.gameObject.SetActive(true);
            }

            return;
        }


        if (secondaryWaveFrontsCircle[0].transform.parent.localScale.x < 0.02f)
        {
            foreach (var waveFront in secondaryWaveFrontsCircle)
            {
                waveFront.parent.localScale += waveFront.parent.localScale * Time.deltaTime * scaleSpeed * 2f;
            }

            return;
        }

        if (secondaryWaveFrontsCircle[0].transform.localScale.x < 39.5f)
        {
            foreach (var waveFront in secondaryWaveFrontsCircle)
            {
                if (waveFront.localScale.x < 39.5f)
                    waveFront.localScale += waveFront.localScale * Time.deltaTime * scaleSpeed;
            }

            // The secondary circle and the image begin once the first wavefront reaches 15, while
            // the wavefronts keep growing to 39.5.
            if (secondaryWaveFrontsCircle[0].transform.localScale.x < 15f) return;
        }


        if (secondaryWaveCircle.localScale.x < 1.75f)
        {
            secondaryWaveCircle.localScale += secondaryWaveCircle.localScale * Time.deltaTime * scaleSpeed / 4f;
        }

        if (secondwaveFrontImage.fillAmount < 1)
        {
            secondwaveFrontImage.gameObject.SetActive(true);
            // The fill grows in proportion to itself, which is why it is reset to 0.01 rather than
            // 0.
            secondwaveFrontImage.fillAmount += secondwaveFrontImage.fillAmount * Time.deltaTime * scaleSpeed * 2;
        }
    }

    public bool IsPaused()
    {
        return isPaused;
    }

    /// <summary>
    /// Passing true pauses the simulation, and false runs it.
    /// </summary>
    public void SetSimulationStatus(bool status)
    {
        isPaused = status;
    }

    public void ResetSimulation()

    {
        mainWaveCircle.localScale = new Vector3(3f, 3f, 3f);

        secondwaveFrontImage.fillAmount = 0.01f;
        secondwaveFrontImage.gameObject.SetActive(false);

        secondaryWaveCircle.localScale = Vector3.one;

        foreach (var secondaryWaveCircle in secondaryWaveFrontsCircle)
        {
            secondaryWaveCircle.parent.gameObject.SetActive(false);
            secondaryWaveCircle.parent.localScale = new Vector3(0.01f, 0.01f, 0.01f);
            secondaryWaveCircle.localScale = new Vector3(2.5f, 2.5f, 2.5f);
        }

        transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
    }
}
