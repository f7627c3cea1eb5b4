/*
 * Holds the section definition text and exposes the serialized Compton-effect simulator through a
 * read-only property.
 */
using UnityEngine;

public class Sec16ComptonEffectController : MonoBehaviour
{
    public string definition;

    [SerializeField] ComptonEffectSimulator comptonEffectSimulator;
    public ComptonEffectSimulator ComptonEffectSimulator => comptonEffectSimulator;
}
