/*
 * Fades every material on a list of renderers in or out over one second by passing each material
 * to the referenced MaterialController.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MatarialTransparentController : MonoBehaviour
{
    [SerializeField] private MaterialController materialController;
    [SerializeField] private List<Renderer> m_MeshRenders;

    public void ActivatedMeshRenderer()
    {
        // Reading the materials property gives each renderer its own material instances, so the
        // fades do not change shared material assets.
        foreach (Material material in m_MeshRenders
                     .SelectMany(meshRenderer => meshRenderer.materials))
        {
            materialController.FadeIn(material, 1f);
        }
    }

    public void DeactivatedMeshRenderer()
    {
        foreach (Material material in m_MeshRenders
                     .SelectMany(meshRenderer => meshRenderer.materials))
        {
            materialController.FadeOut(material, 1f);
        }
    }
}
