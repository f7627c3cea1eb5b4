/*
 * Reverses every wire texture's scroll direction by negating scrollSpeedY; a second call restores
 * the original direction.
 */
using UnityEngine;
using Utilities;

public class Sec11KirchhoffsLawsController : MonoBehaviour {

    public string definition;
    public string firstLawKCL;
    public string secondLawKVL;

    [SerializeField] TextureScroller[] wireElectrics;
    public void SetElectricityDir() {
        for (int i = 0; i < wireElectrics.Length; i++) {
            wireElectrics[i].scrollSpeedY *= -1;
        }
    }
}
