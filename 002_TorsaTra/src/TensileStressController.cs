/*
 * While isStretching is set, advances a timer each frame and picks one of four catapult sprites
 * from the timer raised to the power 1.5. Enabling shows the first sprite and starts stretching,
 * and ResetSimulation stops it and zeroes the timer.
 */
using UnityEngine;

public class TensileStressController : MonoBehaviour
{
    [SerializeField] SpriteRenderer catapultSR;
    [SerializeField] Sprite catapult1;
    [SerializeField] Sprite catapult2;
    [SerializeField] Sprite catapult3;
    [SerializeField] Sprite catapult4;

    float t;

    float stretchingValue;

    public bool isStretching;

    void OnEnable()
    {
        // t is not cleared here, so enabling again resumes from the stored time unless
        // ResetSimulation ran first.
        catapultSR.sprite = catapult1;

        isStretching = true;
    }

    void Update()
    {
        if(isStretching)
        { 
            t += Time.deltaTime;
            stretchingValue = GetStretchingValue();
            UpdateCatapultSR(stretchingValue);
        }
    }

    /// <summary>
    /// A value of 0 gives sprite 1, up to 4 gives sprite 2 (t up to about 2.52 s), below 13 gives
    /// sprite 3 (t below about 5.53 s), and anything higher gives sprite 4.
    /// </summary>
    void UpdateCatapultSR(float value)
    {
        if(value==0)
        {
            catapultSR.sprite = catapult1;
        }
        else if(value<=4)
        {
            catapultSR.sprite = catapult2;
        }
        else if(value<13)
        {
            catapultSR.sprite = catapult3;
        }
        else
        {
            catapultSR.sprite = catapult4;
        }
    }

    public float GetStretchingValue()
    { 
       return Mathf.Pow(t,1.5f);
    }

    public void ResetSimulation()
    {
        isStretching = false;
        t = 0;
    }
}
