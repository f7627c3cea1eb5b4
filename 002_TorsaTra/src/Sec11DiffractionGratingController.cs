/*
 * Adjusts a diffraction grating's slit models from UI values: how many slits show, how wide each
 * is and how far apart they sit, all mapped onto x-scales. It also exposes the assigned
 * DiffractionGrating read-only.
 */
using UnityEngine;

public class Sec11DiffractionGratingController : MonoBehaviour
{
    [SerializeField]
    private DiffractionGrating diffractionGrating;
    public DiffractionGrating DiffractionGrating => diffractionGrating;
    [SerializeField]
    private Transform[] slits;
    [SerializeField]
    private Transform slitsHolder;

    public string definition;

    public void SetSlitNumbers(float slitNumbers)
    {
        for (int i = 0; i < slits.Length; i++)
        {
            // Slits with index below slitNumbers are shown: 2 shows slits 0 and 1, 2.5 shows slits
            // 0 to 2, and 0 hides all.
            if (slitNumbers == 0)
                slits[i].gameObject.SetActive(false);
            else
            {
                if (slitNumbers <= i)
                    slits[i].gameObject.SetActive(false);
                else
                    slits[i].gameObject.SetActive(true);
            }
        }
    }

    public void SetSlitSeperation(float seperationVal)
    {

        // Separations 0.01 to 0.5 map to holder x-scale 0.8 to 1.15, clamped at both ends; 0.255
        // gives 0.975.
        var scaleAmount = Mathf.Lerp(0.8f, 1.15f, Mathf.InverseLerp(0.01f, 0.5f, seperationVal));
        slitsHolder.localScale = new Vector3(scaleAmount, slitsHolder.localScale.y, slitsHolder.localScale.z);
    }

    public void SlitWidth(float slidWidthVal)
    {
        // Widths 0.001 to 0.05 map to each slit's x-scale 0.2 to 0.4, clamped; 0.0255 gives 0.3.
        var scaleAmount = Mathf.Lerp(0.2f, 0.4f, Mathf.InverseLerp(0.001f, 0.05f, slidWidthVal));

        for (int i = 0; i < slits.Length; i++)
        {
            slits[i].localScale = new Vector3(scaleAmount, slits[i].localScale.y, slits[i].localScale.z);
        }
    }
}
