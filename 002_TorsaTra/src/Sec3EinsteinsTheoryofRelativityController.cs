/*
 * Holds the section's main, general and special definition texts.
 */
using UnityEngine;

public class Sec3EinsteinsTheoryofRelativityController : MonoBehaviour
{ 
    public string definition;

    public string generalDef;

    public string specialDef;
}
