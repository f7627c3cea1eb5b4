/*
 * A component whose Start and Update hooks have empty bodies.
 */
using UnityEngine;

public class Sec7HuygensPrincipleandRefractionofLightController : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
