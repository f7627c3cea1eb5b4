/*
 * Safety fuse scene. Toggling current restores the intact wire and flips the scrolling lines. A
 * current in amperes sets a status sign, the fuse light and the wire's emission, or swaps in the
 * blown wire once it reaches 10.
 */
using TMPro;
using UnityEngine;
using Utilities;
public class Sec5SafetyFuseController : MonoBehaviour {

    public string definition;
    [SerializeField] Light safetyFuseLight;
    [SerializeField] TextMeshPro fuseCurrent;
    [SerializeField] TextureScroller[] electricityLines;
    [SerializeField] Transform fuseWire;
    [SerializeField] Transform blownFuseWire;
    bool isCurrentOn;
    Material fuseWireMat;
    Color baseEmissionColor;

    [SerializeField] TextMeshPro fuseStatusSignText;
    [SerializeField] Transform[] fuseStatusSigns;


    void Awake() {
        fuseWireMat = fuseWire.GetComponent<Renderer>().material;
        // The emission set below is a multiple of this colour, read once in Awake.
        baseEmissionColor = fuseWireMat.GetColor("_Color");
    }

    /// <summary>
    /// Always shows the intact wire first, so a blown fuse is reset whenever current is toggled.
    /// </summary>
    public bool StartStopCurrent() {
        fuseWire.gameObject.SetActive(true);
        blownFuseWire.gameObject.SetActive(false);
        foreach (var item in electricityLines) {
            item.enabled = !item.enabled;
        }
        return isCurrentOn = !isCurrentOn;
    }

    public void SetElectricFlowEffects(float ampere) {
        fuseStatusSigns[0].gameObject.SetActive(ampere <= 10);
        fuseStatusSigns[1].gameObject.SetActive(ampere > 10);
        fuseStatusSignText.text = ampere <= 10 ? "mvwK©U myiwÿZ" : "wdDR cy‡o †M‡Q";

        // At 10 or more the fuse blows: the light goes off, the scrollers are disabled and
        // isCurrentOn becomes false.
        if (ampere >= 10) {
            safetyFuseLight.intensity = 0.0f;
            BlowFuse(true);
            return;
        }

        BlowFuse(false);

        // 0.1–15 maps to 0–1: 5 A gives about 0.329, so intensity is about 0.264 and emission
        // about 1.64.
        safetyFuseLight.intensity = Mathf.Lerp(0.001f, 0.8f, Mathf.InverseLerp(0.1f, 15f, ampere));

        float emission = Mathf.Lerp(
            0f,
            5f,
            Mathf.InverseLerp(0.1f, 15f, ampere)
        );
        fuseWireMat.EnableKeyword("_EMISSION");
        fuseWireMat.SetColor(
            "_EmissionColor",
            baseEmissionColor * emission
        );
    }
    /// <summary>
    /// Sets wire visibility, scrollers and isCurrentOn from one flag, so a later StartStopCurrent
    /// toggles from this state.
    /// </summary>
    void BlowFuse(bool states) {
        fuseWire.gameObject.SetActive(!states);
        blownFuseWire.gameObject.SetActive(states);
        foreach (var item in electricityLines) {
            item.enabled = !states;
        }
        isCurrentOn = !states;
    }
}
