/*
 * A MonoBehaviour whose Start and Update callbacks do nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class SubsectionTogle : MonoBehaviour
{
    
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
