using UnityEngine;

/// <summary>
/// Scene component for this chapter; it holds no state and does no work on start.
/// </summary>
public class PhysPart1Ch5Pdf : MonoBehaviour
{
    void Start()
    {
        
    }   
}
