/*
 * A partial class that adds one public Transform field.
 */
using UnityEngine;

public partial class ViscosityController : MonoBehaviour
{
    public Transform desportoForm;
   
}
