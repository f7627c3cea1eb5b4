using UnityEngine;

/// <summary>
/// Fades the renderers of a section or sub-section: the names that SubSectionInfoHolder,
/// BiologySectionData, BiologySequenceController and MatarialTransparentController call for
/// SubSectionMatarialController's work.
/// </summary>
public class MaterialController : SubSectionMatarialController
{
    public void GetAllMaterials() => GetAllSubSectionsMatarial();

    public void DissolveMeshRenderers(float duration) => DissolveSubSectionRenderers(duration);

    public void DissolveLineRenderers() => DissolveSubSectionLineRenderers();

    public void ActivateAllRenderers(float duration) => ActiveSubSectionRenderers(duration);

    /// <summary>Snaps every mesh material to alpha 0 and hides the line renderers, with no fade.</summary>
    public void HideRenderers()
    {
        foreach (Renderer meshRenderer in m_MeshRenders)
        {
            foreach (Material material in meshRenderer.materials)
            {
                if (!material.HasProperty("_Color"))
                    continue;
                FadeOut(material, 0f);
                Color color = material.color;
                color.a = 0f;
                material.color = color;
            }
        }

        DissolveLineRenderers();
    }
}
