/*
 * Holds a definition text and exposes its serialized LorentzParticle through a read-only property.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Sec2MagneticFieldController : MonoBehaviour
{
    public string definition;
    [SerializeField] LorentzParticle lorentzParticle;
    public LorentzParticle LorentzParticle { get => lorentzParticle; }
}
