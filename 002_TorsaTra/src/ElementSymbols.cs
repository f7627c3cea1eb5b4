/*
 * Holds an inspector-filled array of element symbol strings.
 */
using UnityEngine;

public class ElementSymbols : MonoBehaviour
{
    public string[] symbols;

}
