/*
 * Spawns and manages two populations of gas particles, blue and red, each in its own list. Public
 * methods add or remove particles, with each list capped at 200, and adjust each colour's
 * temperature and mass within their Inspector ranges. InitGas places each new particle at a random
 * point in its colour's rectangle and sets its size and mass from the current settings, so mass
 * changes affect only particles spawned afterwards. Temperature changes are pushed to every
 * existing particle of that colour through GasItem.UpdateSpeed. The divider and scale objects are
 * simply shown or hidden.
 */
using System.Collections.Generic;
using UnityEngine;

public class DiffusionController : MonoBehaviour
{
    public float blueGasInitXMin = -9;
    public float blueGasInitXMax = -1;
    public float blueGasInitYMin = -4;
    public float blueGasInitYMax = 4;

    public float redGasInitXMin = 1;
    public float redGasInitXMax = 9;
    public float redGasInitYMin = -4;
    public float redGasInitYMax = 4;
    public float massFactor = 0.036f;

    public GameObject blueGasItem;
    public GameObject redGasItem;

    public Transform blueGasInitPosition;
    public Transform redGasInitPosition;

    /// <summary>
    /// Particles are kept in spawn order; the Decrease methods remove from the front, so the
    /// earliest spawned go first.
    /// </summary>
    private List<GameObject> blueParticles = new List<GameObject>();
    private List<GameObject> redParticles = new List<GameObject>();

    [Range(0, 200)] public int noOfBlueParticle;
    [Range(0, 200)] public int noOfRedParticle;

    [Range(4, 32)] public int blueParticleMass = 28;
    [Range(4, 32)] public int redParticleMass = 28;

    public float radiusFactor = 0.0002f;

    [Range(50, 250)] public int blueParticleRadius = 125;
    [Range(50, 250)] public int redParticleRadius = 125;

    public float volume = 100;
    public float R = 8.31f;

    [Range(50, 500)] public int blueParticleTemperature = 300;
    [Range(50, 500)] public int redParticleTemperature = 300;

    public GameObject scaleGO;
    public GameObject dividerGO;

    public enum ParticleType
    {
        BLUE,
        RED
    }

    public void ShowHideDivider(bool show)
    {
        dividerGO.SetActive(show);
    }

    public void IncreaseBlueParticle(int count)
    {
        // The whole batch is refused if it would pass 200: with 190 blue particles, adding 20 adds
        // none, while adding 10 fills the list to 200.
        if (blueParticles.Count + count <= 200)
        {
            for (var i = 0; i < count; i++)
            {
                InitGas(blueGasItem, ParticleType.BLUE, blueGasInitPosition);
            }
        }
    }

    /// <summary>
    /// Removes the oldest entries from the list and destroys their GameObjects.
    /// </summary>
    public void DecreaseBlueParticle(int count)
    {
        // Asking for more particles than exist removes nothing rather than clearing the list; the
        // GameObjects are destroyed before their entries are dropped.
        if (count <= blueParticles.Count)
        {
            for (var i = 0; i < count; i++) Destroy(blueParticles[i]);
            blueParticles.RemoveRange(0, count);
        }
    }

    public void IncreaseRedParticle(int count)
    {
        if (redParticles.Count + count <= 200)
        {
            for (var i = 0; i < count; i++)
            {
                InitGas(redGasItem, ParticleType.RED, redGasInitPosition);
            }
        }
    }

    public void DecreaseRedParticle(int count)
    {
        if (count <= redParticles.Count)
        {
            for (var i = 0; i < count; i++) Destroy(redParticles[i]);
            redParticles.RemoveRange(0, count);
        }
    }

    public void UpdateBlueParticleTemperature(int amount)
    {
        // A step that would leave the 50–500 range is ignored, but speeds are still reapplied to
        // every particle below.
        if (blueParticleTemperature + amount <= 500 && blueParticleTemperature + amount >= 50)
        {
            blueParticleTemperature += amount;
        }

        UpdateBlueParticlesSpeed();
    }

    public void UpdateRedParticleTemperature(int amount)
    {
        if (redParticleTemperature + amount <= 500 && redParticleTemperature + amount >= 50)
        {
            redParticleTemperature += amount;
        }

        UpdateRedParticlesSpeed();
    }

    /// <summary>
    /// Changes only the setting; existing particles keep their mass, and only particles spawned
    /// later through InitGas use the new value.
    /// </summary>
    public void UpdateBlueParticleMass(int amount)
    {
        if (blueParticleMass + amount <= 32 && blueParticleMass + amount >= 4)
        {
            blueParticleMass += amount;
        }
    }

    public void UpdateRedParticleMass(int amount)
    {
        if (redParticleMass + amount <= 32 && redParticleMass + amount >= 4)
        {
            redParticleMass += amount;
        }
    }

    public void UpdateBlueParticlesSpeed()
    {
        // The factor is relative to 300 K: 450 gives 1.5, which GasItem.UpdateSpeed adds to each
        // particle's current speed, so repeated calls keep raising it.
        var factor = blueParticleTemperature / 300f;
        foreach (var p in blueParticles)
        {
            p.GetComponent<GasItem>().UpdateSpeed(factor);
        }
    }


    public void UpdateRedParticlesSpeed()
    {
        var factor = redParticleTemperature / 300f;
        foreach (var p in redParticles)
        {
            p.GetComponent<GasItem>().UpdateSpeed(factor);
        }
    }

    void InitGas(GameObject gasParticle, ParticleType type, Transform initTransform)
    {
        // The transform's position is only a starting value; both branches replace it with a
        // random point, by default blue x in -9..-1, red x in 1..9, y in -4..4.
        var initPos = initTransform.position;
        if (type == ParticleType.BLUE)
        {
            initPos = new Vector2(Random.Range(blueGasInitXMin, blueGasInitXMax),
                Random.Range(blueGasInitYMin, blueGasInitYMax));
        }
        else
        {
            initPos = new Vector2(Random.Range(redGasInitXMin, redGasInitXMax),
                Random.Range(redGasInitYMin, redGasInitYMax));
        }

        var newParticle = Instantiate(gasParticle, initPos, Quaternion.identity);
        var gasItem = newParticle.GetComponent<GasItem>();

        if (type == ParticleType.BLUE)
        {
            // With the defaults, a radius of 125 gives a scale of 0.025 and a mass of 28 gives 28
            // × 0.036 = 1.008 on the Rigidbody2D.
            newParticle.transform.localScale = blueParticleRadius * radiusFactor * Vector3.one;
            gasItem.UpdateMass(blueParticleMass * massFactor);
            blueParticles.Add(newParticle);
        }
        else
        {
            newParticle.transform.localScale = radiusFactor * redParticleRadius * Vector3.one;
            gasItem.UpdateMass(redParticleMass * massFactor);
            redParticles.Add(newParticle);
        }
    }

    public void ShowHideScale(bool show)
    {
        scaleGO.SetActive(show);
    }
}
