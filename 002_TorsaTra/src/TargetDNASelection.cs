using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening; // Make sure to include the DOTween namespace

/// <summary>
/// OnMouseDown only fires when this object has a collider.
/// </summary>
public class TargetDNASelection : MonoBehaviour
{
    private Vector3 originalScale;
    private Tween scaleTween;
    private Tween colorTween;

    [Header("Particle Effect")]
    public GameObject highlightParticlesPrefab; // Assign a particle prefab in the Inspector

    private void Start()
    {
        // The scale captured at Start is the rest scale that every pulse returns to.
        originalScale = transform.localScale; // Store original scale
    }

    private void OnMouseDown()
    {
        HighlightDna();
        SpawnParticles();
    }

    private void HighlightDna()
    {
        Renderer rend = GetComponent<Renderer>();

        // Stop any existing tween
        scaleTween?.Kill();
        // Kill does not run OnComplete, so the new tween's own OnComplete restores the rest scale.
        colorTween?.Kill();

        // Smooth scaling effect using DOTween
        scaleTween = transform.DOScale(originalScale * 1.2f, 0.25f)
            .SetLoops(2, LoopType.Yoyo)
            .SetAutoKill(true)
            .OnComplete(() => transform.localScale = originalScale);

        // Renderer.material gives this object its own material instance. The pulse always ends on
        // white, not on the starting color.
        if (rend != null)
        {
            // Smooth color transition
            colorTween = rend.material.DOColor(Color.green, 0.25f)
                .SetLoops(2, LoopType.Yoyo)
                .SetAutoKill(true)
                .OnComplete(() => rend.material.color = Color.white);
        }
    }

    private void SpawnParticles()
    {
        if (highlightParticlesPrefab != null)
        {
            GameObject particles = Instantiate(highlightParticlesPrefab, transform.position, Quaternion.identity);
            // The particles are parented so they follow this object, and they are removed after
            // one second.
            particles.transform.SetParent(transform); // Parent to this object
            Destroy(particles, 1.0f); // Destroy after 1 second
        }
    }

}
