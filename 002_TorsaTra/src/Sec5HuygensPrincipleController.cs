/*
 * Stores definition text and exposes the assigned ParticleWaveHuygensPrinciple to other code
 * read-only.
 */
using UnityEngine;

public class Sec5HuygensPrincipleController : MonoBehaviour
{

    [SerializeField]
    private ParticleWaveHuygensPrinciple particleWaveHuygensPrinciple;
    public ParticleWaveHuygensPrinciple ParticleWaveHuygensPrinciple => particleWaveHuygensPrinciple;

    public string definition;
}
