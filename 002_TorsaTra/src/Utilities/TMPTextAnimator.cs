/*
 * Animates each visible character of a TextMeshPro text every frame by editing its mesh vertices
 * or vertex colours directly, using one of four effects. A coroutine started on enable rebuilds
 * the mesh and shifts the four vertices of each visible character by a time offset that lags
 * further with each character index. It then pushes the edited arrays back into every sub-mesh,
 * and it loops until StopAnimation clears the flag.
 */
using UnityEngine; 
using TMPro;

namespace Utilities 
{ 
    public class TMPTextAnimator : MonoBehaviour 
    { 
        [Header("References")] 
        public TMP_Text tmpText; // Assign in Inspector

        [Header("Animation Settings")] 
        public AnimationType animationType; 
        [Tooltip("Overall animation speed multiplier.")] 
        public float speed = 1f; 
        [Tooltip("Delay offset between each character.")] 
        public float perCharacterDelay = 0.1f;

        [Header("Colors")] 
        public Color startColor = Color.white; 
        public Color endColor = Color.red;

        [Header("Wave Settings")] 
        public float waveAmplitude = 5f; 
        public float waveFrequency = 2f;

        [Header("Scale Settings")] 
        public Vector3 scaleAmount = Vector3.one * 1.2f;

        // Internal cache 
        private TMP_TextInfo textInfo; 
        private bool isAnimating = false;

        void Start() 
        { 
            if (!tmpText) tmpText = GetComponent<TMP_Text>(); 
            if (tmpText) 
            { 
                textInfo = tmpText.textInfo; 
                StartCoroutine(AnimateText()); 
            } 
        } 
        
        void OnEnable() 
        { 
            if (!tmpText) tmpText = GetComponent<TMP_Text>(); 
            if (tmpText) 
            { 
                textInfo = tmpText.textInfo; 
                StartCoroutine(AnimateText()); 
            } 
        }

        System.Collections.IEnumerator AnimateText() 
        { 
            isAnimating = true; 
            tmpText.ForceMeshUpdate(); 
            
            // cache 
            int characterCount = tmpText.textInfo.characterCount; 
            // The character count is read only once, here, and an empty text ends the coroutine at
            // once.
            if (characterCount == 0) yield break;

            while (isAnimating) 
            { 
                // Rebuilding the mesh each frame resets vertices and colours to rest, so the
                // effects below start from rest instead of adding up frame after frame.
                tmpText.ForceMeshUpdate(); 
                textInfo = tmpText.textInfo; 

                for (int i = 0; i < characterCount; i++) 
                { 
                    if (!textInfo.characterInfo[i].isVisible) continue;

                    int vertexIndex = textInfo.characterInfo[i].vertexIndex; 
                    int materialIndex = textInfo.characterInfo[i].materialReferenceIndex; 
                    Vector3[] vertices = textInfo.meshInfo[materialIndex].vertices; 
                    Color32[] colors32 = textInfo.meshInfo[materialIndex].colors32; 
                    // Later characters lag behind: at Time.time 2 with speed 1 and a delay of 0.1,
                    // character 5 gets 1.5.
                    float timeOffset = Time.time * speed - i * perCharacterDelay;

                    switch (animationType) 
                    { 
                        case AnimationType.Fade: 
                            // Alpha climbs 255 per unit of timeOffset and then falls back, so at
                            // speed 1 a full fade in takes one second. The colour uses endColor's
                            // RGB.
                            byte alpha = (byte)Mathf.PingPong(timeOffset * 255, 255); 
                            for (int j = 0; j < 4; j++) 
                                colors32[vertexIndex + j] = new Color32( (byte)(endColor.r * 255), (byte)(endColor.g * 255), (byte)(endColor.b * 255), alpha ); 
                            break;

                        case AnimationType.ColorShift: 
                            // PingPong over 1 swings the colour from startColor to endColor and
                            // back every 2 units of timeOffset.
                            Color animatedColor = Color.Lerp(startColor, endColor, Mathf.PingPong(timeOffset, 1f)); 
                            Color32 color32 = new Color32((byte)(animatedColor.r * 255), (byte)(animatedColor.g * 255), (byte)(animatedColor.b * 255), (byte)(animatedColor.a * 255)); 
                            for (int j = 0; j < 4; j++) 
                                colors32[vertexIndex + j] = color32; 
                            break;

                        case AnimationType.Wave: 
                            Vector3 waveOffset = Vector3.up * Mathf.Sin(timeOffset * waveFrequency) * waveAmplitude; 
                            for (int j = 0; j < 4; j++) 
                                vertices[vertexIndex + j] += waveOffset; 
                            break;

                        case AnimationType.Scale: 
                            // Vertices 0 and 2 are opposite corners of the character quad, so
                            // their midpoint is the quad's centre.
                            Vector3 center = (vertices[vertexIndex] + vertices[vertexIndex + 2]) / 2; 
                            // Only scaleAmount.x is used: with 1.2 the factor swings between 0.8
                            // and 1.2.
                            float scaleFactor = 1 + Mathf.Sin(timeOffset) * (scaleAmount.x - 1); 
                            for (int j = 0; j < 4; j++) 
                                vertices[vertexIndex + j] = center + (vertices[vertexIndex + j] - center) * scaleFactor; 
                            break; 
                    } 
                }

                // Apply mesh changes 
                for (int i = 0; i < textInfo.meshInfo.Length; i++) 
                { 
                    // The edited arrays reach the screen only once they are copied into each mesh
                    // and passed to UpdateGeometry with its sub-mesh index.
                    textInfo.meshInfo[i].mesh.vertices = textInfo.meshInfo[i].vertices; 
                    textInfo.meshInfo[i].mesh.colors32 = textInfo.meshInfo[i].colors32; 
                    tmpText.UpdateGeometry(textInfo.meshInfo[i].mesh, i); 
                }

                yield return null; 
            } 
        }

        /// <summary>
        /// The loop sees the cleared flag after its current frame and ends; the next OnEnable
        /// starts a coroutine that sets the flag true again.
        /// </summary>
        public void StopAnimation() => isAnimating = false;

        public enum AnimationType { Fade, Wave, ColorShift, Scale } } }
