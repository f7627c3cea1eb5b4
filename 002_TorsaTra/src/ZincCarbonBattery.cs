/*
 * Slides the HalfBattery object toward openPos or closePos each frame, depending on open, which
 * openBattery and closeBattery set.
 */
using UnityEngine;

public class ZincCarbonBattery : MonoBehaviour
{
    public GameObject HalfBattery;
    public Transform openPos;
    public Transform closePos;
    public bool open;  
    
    void Start()
    {
        
    }

    
    void Update()
    {
        if(open)
        {
           // Each frame covers a deltaTime fraction of the remaining gap, so the movement slows as
           // it nears the target.
           HalfBattery.transform.position = Vector3.Lerp(HalfBattery.transform.position,openPos.position,Time.deltaTime); 
        }
        else
        {
            HalfBattery.transform.position = Vector3.Lerp(HalfBattery.transform.position,closePos.position,Time.deltaTime);  
        }
    }

    public void openBattery()
    {
        open = true;
    }

    public void closeBattery()
    {
        open = false;
    }

}
