/*
 * Declares a Unity component whose Start and Update methods do nothing.
 */
using UnityEngine;
using TMPro;

public class StomachController : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
