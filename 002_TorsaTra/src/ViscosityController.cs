using UnityEngine;

/// <summary>
/// Holds a transform reference only.
/// </summary>
public class ViscosityController : MonoBehaviour
{
    public Transform desportoForm;
   
}
