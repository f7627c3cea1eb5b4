/*
 * Holds two Inspector-set strings, longiWaveDefinition and transverseWaveDefinition, and has no
 * behaviour.
 */
using UnityEngine;

public class TypesofWavesController : MonoBehaviour
{
    public string longiWaveDefinition;
    public string transverseWaveDefinition;
}
