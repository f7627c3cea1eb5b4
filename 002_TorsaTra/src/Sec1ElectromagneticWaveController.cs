/*
 * Places arrow markers along an electromagnetic wave's two curves and moves them each frame. Start
 * clones one arrow per wave point under each curve's parent, leaving only every fourth pair
 * visible, and Update copies the matching point's x into the arrow's position and its y into the
 * arrow's z-scale. The arrow lists are filled by index, so they must start empty for entry i to
 * belong to point i, and the point count must not grow after Start.
 */
using System.Collections.Generic;
using UnityEngine;

public class Sec1ElectromagneticWaveController : MonoBehaviour
{
    [SerializeField]
    private Transform arrowB;
    [SerializeField]
    private Transform arrowR;

    [SerializeField]
    private ElectroMagneticWaves electroMagneticWaves;
    public ElectroMagneticWaves ElectroMagneticWaves => electroMagneticWaves;
    

    [SerializeField]
    private List<Transform> EMWaveObjs;
    [SerializeField]
    private List<Transform> arrows;
    [SerializeField]
    private List<Transform> arrowsR;

    public string definition;

    void Start()
    {
        InitializeArrow();
    }

    private void InitializeArrow()
    {
        for (int i = 0; i < electroMagneticWaves.GetPointCount(); i++)
        {
            Transform pos = Instantiate(arrowB, electroMagneticWaves.GetBlueLineRendered());
            pos.localPosition = Vector3.zero;
            pos.localEulerAngles = new Vector3(90f, 0, 0);
            arrows.Add(pos);

            Transform posR = Instantiate(arrowR, electroMagneticWaves.GetRedLineRendered());
            posR.localPosition = Vector3.zero;
            posR.localEulerAngles = new Vector3(90f, 0, 0);
            arrowsR.Add(posR);

            // Every fourth point keeps its arrows: 20 points leave 5 visible pairs, at 0, 4, 8, 12
            // and 16.
            if (i % 4 != 0)
            {
                pos.gameObject.SetActive(false);
                posR.gameObject.SetActive(false);
            }
                
            
        }
    }

    private void Update()
    {
        for (int i = 0; i < electroMagneticWaves.GetPointCount(); i++)
        {
            if (i % 4 == 0)
            {
                // Item1 drives the arrows under the blue curve; the position's y and z stay as
                // set.
                arrows[i].transform.localPosition = new Vector3(electroMagneticWaves.GetWaveRPositions().Item1[i].x, arrows[i].transform.localPosition.y, arrows[i].transform.localPosition.z);
                arrows[i].transform.localScale = new Vector3(arrows[i].transform.localScale.x, arrows[i].transform.localScale.y, electroMagneticWaves.GetWaveRPositions().Item1[i].y);
                // Item2 drives the arrows under the red curve in the same way.
                arrowsR[i].transform.localPosition = new Vector3(electroMagneticWaves.GetWaveRPositions().Item2[i].x, arrowsR[i].transform.localPosition.y, arrowsR[i].transform.localPosition.z);
                arrowsR[i].transform.localScale = new Vector3(arrowsR[i].transform.localScale.x, arrowsR[i].transform.localScale.y, electroMagneticWaves.GetWaveRPositions().Item2[i].y);
            }
        }
    }

    /// <summary>
    /// objID is 1-based: 1 targets EMWaveObjs[0].
    /// </summary>
    public void SetEMWaveObjsActiveStatus(int objID, bool status)
    {
        EMWaveObjs[objID - 1].gameObject.SetActive(status);
    }
}
