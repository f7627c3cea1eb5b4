/*
 * Declares the weight value, a dropped flag and the basket-collision event that
 * PoissonsRatioController subscribes to.
 */
using System;
using UnityEngine;

public partial class WeightController : MonoBehaviour
{
    public float weight = 5f;
    public event Action<bool> OnCollideWithBusket;
    private bool isDropped;

}
