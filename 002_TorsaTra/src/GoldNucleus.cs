/*
 * Keeps a static list of the nuclei that are currently enabled, updated on enable and disable.
 */
using System.Collections.Generic;
using UnityEngine;

public class GoldNucleus : MonoBehaviour
{
    public static List<GoldNucleus> All = new List<GoldNucleus>();

    void OnEnable() => All.Add(this);
    void OnDisable() => All.Remove(this);
}
