/*
 * Sorts the renderers under its object into line and non-line lists. It fades the colour alpha of
 * the non-line materials with DOTween and switches the line renderers on and off. Each fade first
 * switches the material to transparent blending. Only a completed fade in switches it back to
 * opaque, so a faded-out material stays transparent.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class SubSectionMatarialController : MonoBehaviour
{
    [SerializeField] protected List<LineRenderer> m_LineRenderers= new List<LineRenderer>();
    [SerializeField] protected List<Renderer> m_MeshRenders= new List<Renderer>();
    
     [ContextMenu("Get Mesh Renderers")]
    public void GetAllSubSectionsMatarial()
    {
        m_LineRenderers.Clear();
        m_MeshRenders.Clear();
        
        // Renderers on inactive objects are skipped because includeInactive is not passed. The
        // object's own renderers are included.
        Renderer[] allRenderers = GetComponentsInChildren<Renderer>();
        
        foreach (Renderer renderer in allRenderers)
        {
            // Check if the renderer is actually a LineRenderer (a subclass of Renderer)
            if (renderer is LineRenderer lineRenderer)
            {
                m_LineRenderers.Add( lineRenderer);
            }
            else
            {
                m_MeshRenders.Add(renderer);
            }
        }
    }

    /// <summary>
    /// Reading materials creates per-renderer instances, so only this renderer's copies fade.
    /// </summary>
    public void DissolveSubSectionRenderers(float duration)
    {
        foreach (Renderer renderer in m_MeshRenders)
        {
            foreach(Material material in renderer.materials)
            {
                FadeOut(material,duration);
            }
        }
    }
    
    /// <summary>
    /// Line renderers are switched off at once rather than faded.
    /// </summary>
    public void DissolveSubSectionLineRenderers()
    {
        foreach (LineRenderer material in m_LineRenderers)
        {
            material.enabled = false;
        }
    }

    public void ActiveSubSectionRenderers(float duration)
    {
        foreach (Renderer renderer in m_MeshRenders)
        {
            foreach(Material material in renderer.materials)
            {
                FadeIn(material,duration);
            }
        }

        foreach (LineRenderer material in m_LineRenderers)
        {
            if (material != null)
            {
                material.enabled = true;
            }
        }
    }


    /// <summary>
    /// Materials without a _Color property are left alone. The tween starts from the current alpha.
    /// For example, alpha 0.4 with a duration of 1 reaches 1 after one second, and then opaque mode
    /// is restored.
    /// </summary>
    public void FadeIn(Material material, float duration)
    {
        if (material.HasProperty("_Color"))
        {
            SetTransperentMode(material);
            DOTween.To(
                getter: () => material.color.a,
                setter: alphaValue => 
                {
                    Color color = material.color;
                    color.a = alphaValue;

                    material.color = color;
                    },
                endValue: 1f,
                duration: duration).OnComplete(() => SetOpaqueMode(material));
        }
    }

    /// <summary>
    /// There is no completion callback, so the material stays in transparent mode at alpha 0.
    /// </summary>
    public void FadeOut(Material material, float duration)
    {
        if (material.HasProperty("_Color"))
        {
            SetTransperentMode(material);
            DOTween.To(
                getter: () => material.color.a,
                setter: alphaValue => 
                {
                    Color color = material.color;
                    color.a = alphaValue;

                    material.color = color;
                },
                endValue: 0f,
                duration: duration);
        }
    }
    
    /// <summary>
    /// Sets alpha blend factors, turns off depth writes, moves the material to the transparent
    /// queue 3000 and enables the transparent surface keywords.
    /// </summary>
    private void SetTransperentMode(Material material)
    {
        material.SetInt("_SrcBlend",(int)UnityEngine.Rendering.BlendMode.SrcAlpha);
        material.SetInt("_DstBlend",(int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
        material.SetInt("_ZWrite",0);
        material.SetInt("_Surface",1);
        material.renderQueue = 3000;
        material.SetShaderPassEnabled("DepthOnly",false);
        material.SetShaderPassEnabled("SHADOWCATER",true);
        material.SetOverrideTag("RenderType","Transparent");
        material.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
        material.EnableKeyword("_ALPHAPREMULTIPLY_ON");
    }
    
    /// <summary>
    /// Restores one/zero blending, depth writes, the geometry queue 2000 and the opaque render
    /// type.
    /// </summary>
    private void SetOpaqueMode(Material material)
    {
        material.SetInt("_SrcBlend",(int)UnityEngine.Rendering.BlendMode.One);
        material.SetInt("_DstBlend",(int)UnityEngine.Rendering.BlendMode.Zero);
        material.SetInt("_ZWrite",1);
        material.SetInt("_Surface",0);
        material.renderQueue = 2000;
        material.SetShaderPassEnabled("DepthOnly",true);
        material.SetShaderPassEnabled("SHADOWCASTER",true);
        material.SetOverrideTag("RenderType","Opaque");
        material.DisableKeyword("_SURFACE_TYPE_TRANSPARENT");
        material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
    }
    
}
