/*
 * Renders one simulation step. It forwards ThermalData to the IVisualizer on the same GameObject,
 * which changes the shape, and tints the rod from cold to hot by T2. It then shows the formula and
 * result strings and passes T2 and the colour to the atomic vibration and microscope views when
 * they are assigned.
 */
using TexDrawLib;
using UnityEngine;
using UnityEngine.UI;
using _SSC.Script.Physic.Cha06Heat_On_Matter.NewUpdatedCode;
using _SSC.Script.Physic.Cha06Heat_On_Matter;

namespace _TALTANOR.Script.Physic.Cha06Heat_On_Matter.NewUpdatedCode
{
    public class ThermalVisualizer : MonoBehaviour
    {
        [Header("3D Representation")]
        public MeshRenderer rodRenderer;
        private IVisualizer _iVisualizer;
        
        [Header("Formula Display")]
        public TEXDraw mathText;
        public TEXDraw totalText;

        [Header("Settings")]
        [SerializeField] private Color coldColor = new Color(0.2f, 0.2f, 0.5f);
        [SerializeField] private Color hotColor = new Color(1.0f, 0.2f, 0.2f); 
        [SerializeField] private float exaggerationFactor = 0.5f;
        
        [Header("External Scripts")]
        public AtomicVibration atomicScript;
        public MicroscopeView microscopeView;
        
        private MaterialPropertyBlock _propBlock;

        private void Awake()
        {
            // Looked up once in Awake, so an IVisualizer added to the GameObject later is not
            // used.
            _iVisualizer = gameObject.GetComponent<IVisualizer>();
        }

        public void UpdateVisuals(ThermalData data, string mathStr, string resultStr, float fontSize, Slider t2Slider)
        {
            _iVisualizer.Apply(data);

            // T2 is mapped over 0 to 300 and clamped, so T2 = 150 gives the midpoint colour and
            // anything above 300 stays fully hot.
            float t = Mathf.InverseLerp(0, 300, data.T2);
            Color hot = Color.Lerp(coldColor, hotColor, t);
    
            // Reading Renderer.material gives this renderer its own material instance, so the tint
            // does not reach other renderers that share the asset.
            rodRenderer.material.color = hot;
            rodRenderer.material.SetColor("_EmissionColor", hot);
            
            if (mathText.text != mathStr)
            {
                mathText.text = mathStr;
            }
            if (totalText.text != resultStr) 
            {
                totalText.text = resultStr;
            }
            mathText.size = fontSize;
                
            if (atomicScript)
            {
                // The atomic view gets its own range of 0 to 200, unlike the 0 to 300 range used
                // for the colour.
                atomicScript.UpdateTemperature(data.T2, 0f, 200f, hot);
            }
            
            if (microscopeView)
            {
                microscopeView.UpdateZoomView(t2Slider, data.T2, hot);
            }
        }
    }
}
