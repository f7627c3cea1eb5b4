/*
 * Dents a mesh around a tracked rod tip, either sending the tip's world position to the material
 * each frame or, on weak GPUs or unsupported shaders, moving vertices on the CPU from those cached
 * in Start.
 */
using UnityEngine;

public class UltraCompatibleCloth : MonoBehaviour
{
    public float indentRadius = 1f;
    public float indentDepth = 0.5f;
    public Transform rodTip;

    private Mesh mesh;
    private Vector3[] originalVertices;
    private Vector3[] displacedVertices;
    private bool useCPUFallback = false;
    private Material clothMat;

    void Start()
    {
        MeshFilter mf = GetComponent<MeshFilter>();
        mesh = mf.mesh;
        mesh.MarkDynamic();

        // Kept unchanged as the base, so each frame's dent is rebuilt from scratch instead of
        // piling up.
        originalVertices = mesh.vertices;
        displacedVertices = new Vector3[originalVertices.Length];

        Renderer rend = GetComponent<Renderer>();
        clothMat = rend.material;

        // --- GRAPHICS LEVEL CHECK ---
        // SystemInfo.graphicsShaderLevel relates to ShaderModel:
        // 30 = Shader Model 3.0
        if (SystemInfo.graphicsShaderLevel < 30 || !clothMat.shader.isSupported)
        {
            useCPUFallback = true;
            Debug.LogWarning("Low-end GPU detected. Switching to CPU vertex displacement.");
        }
    }

    void Update()
    {
        if (useCPUFallback)
        {
            DoCPUDisplacement();
        }
		else
		{
			clothMat.SetVector("_RodPos", rodTip.position);
		}
    }

    void DoCPUDisplacement()
    {
        // Vertices are in local space, so the tip is moved into local space before distances are
        // measured.
        Vector3 rodLocalPos = transform.InverseTransformPoint(rodTip.position);

        for (int i = 0; i < originalVertices.Length; i++)
        {
            Vector3 v = originalVertices[i];
            float dist = Vector3.Distance(v, rodLocalPos);

            if (dist < indentRadius)
            {
                // Quadratic falloff: with radius 1 and depth 0.5, a vertex 0.5 away sinks 0.25 ×
                // 0.5 = 0.125, while one at the tip sinks the full 0.5.
                float strength = Mathf.Pow(1f - (dist / indentRadius), 2);
                v.y -= strength * indentDepth;
            }
            displacedVertices[i] = v;
        }

        mesh.vertices = displacedVertices;
    }
}
