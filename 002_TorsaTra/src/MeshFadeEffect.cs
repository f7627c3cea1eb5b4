/*
 * Fades a mesh hierarchy in and out by driving the alpha of its materials. Awake records the
 * starting scale, gathers renderers and switches each material to alpha-blended transparency,
 * filling the material list that SetAlpha and GetAlpha share. Every enable restores the scale,
 * sets alpha to 0 and fades it to 1 over fadeDuration. FadeOutAndHide fades to 0 and then hides
 * the object, either by zeroing its scale or by deactivating it. Because Awake runs before the
 * first OnEnable, the materials are ready before the first fade-in.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[DisallowMultipleComponent]
public class MeshFadeEffect : MonoBehaviour
{
    [Header("Fade")]
    [SerializeField] private float fadeDuration = 0.5f;

    [Header("Renderer Collection")]
    [SerializeField] private bool includeChildren = true;
    /// <summary>
    /// CollectRenderers clears this list and refills it in Awake, so entries assigned in the
    /// Inspector are replaced. When includeChildren is false, the list stays empty and no material
    /// is faded.
    /// </summary>
    [SerializeField] private List<Renderer> targetRenderers = new List<Renderer>();

    [Header("Animation Compatibility")]
    [Tooltip("Uses scale instead of disabling object so animation clips won't break fade")]
    [SerializeField] private bool useScaleHide = true;

    /// <summary>
    /// Holds each material only once. It is shared by SetAlpha and GetAlpha, so both act on the
    /// same instances.
    /// </summary>
    private readonly List<Material> materials = new List<Material>();
    private Coroutine fadeRoutine;
    private Vector3 originalScale;

    private void Awake()
    {
        // Captured before any hide, so the zero-scale hide can later be undone by restoring this
        // value in OnEnable.
        originalScale = transform.localScale;

        CollectRenderers();
        PrepareMaterials();
    }

    // Always reset state on show
    private void OnEnable()
    {
        // Stops a fade-out that may still be running, so it cannot zero the scale or deactivate
        // the object after the object has been shown again.
        StopAllCoroutines();

        if (useScaleHide)
            transform.localScale = originalScale;

        SetAlpha(0f);

        fadeRoutine = StartCoroutine(Fade(1f));
    }

    // === PUBLIC ===

    public void FadeOutAndHide()
    {
        StopAllCoroutines();
        fadeRoutine = StartCoroutine(FadeOutRoutine());
    }

    private IEnumerator FadeOutRoutine()
    {
        yield return Fade(0f);

        if (useScaleHide)
        {
            transform.localScale = Vector3.zero;
        }
        else
        {
            // Once the object is deactivated, reactivating it runs OnEnable, which fades it back
            // in from alpha 0.
            gameObject.SetActive(false);
        }
    }

    // === RENDERERS ===

    [ContextMenu("Collect Renderers")]
    private void CollectRenderers()
    {
        targetRenderers.Clear();

        if (includeChildren)
        {
            targetRenderers.AddRange(
                GetComponentsInChildren<Renderer>(true)
            );
        }
    }

    // === MATERIAL SETUP ===

    private void PrepareMaterials()
    {
        materials.Clear();

        foreach (var r in targetRenderers)
        {
            if (r == null) continue;

            // Renderer.materials returns per-renderer material instances, so the changes to
            // blending and alpha affect only this object and not the shared material assets.
            foreach (var m in r.materials)
            {
                SetupTransparent(m);
                if (!materials.Contains(m))
                    materials.Add(m);
            }
        }
    }

    private void SetupTransparent(Material mat)
    {
        // URP Transparent setup
        if (mat.HasProperty("_Surface"))
            mat.SetFloat("_Surface", 1);

        if (mat.HasProperty("_Mode"))
            mat.SetFloat("_Mode", 3); // transparent

        mat.SetOverrideTag("RenderType", "Transparent");

        mat.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
        mat.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
        mat.SetInt("_ZWrite", 0);

        mat.EnableKeyword("_ALPHABLEND_ON");
        // 3000 is Unity's Transparent render queue, so these materials draw after opaque geometry.
        mat.renderQueue = 3000;
    }

    // === FADE ===

    private IEnumerator Fade(float targetAlpha)
    {
        // The fade starts from the current alpha, so an interrupted fade continues from where it
        // stopped. For example, going from 0.4 to 0 with a fadeDuration of 0.5, at time 0.25 t is
        // 0.5 and a is 0.2.
        float startAlpha = GetAlpha();
        float time = 0f;

        while (time < fadeDuration)
        {
            time += Time.deltaTime;

            float t = Mathf.Clamp01(time / fadeDuration);
            float a = Mathf.Lerp(startAlpha, targetAlpha, t);

            SetAlpha(a);
            yield return null;
        }

        // Sets the exact target after the loop ends. If fadeDuration is 0 or less, the loop is
        // skipped and the alpha snaps straight to the target.
        SetAlpha(targetAlpha);
    }

    /// <summary>
    /// Writes the alpha to both _Color and _BaseColor when a material has both, so Standard-style
    /// and URP-style shaders fade alike.
    /// </summary>
    private void SetAlpha(float alpha)
    {
        foreach (var mat in materials)
        {
            if (mat == null) continue;

            // Standard
            if (mat.HasProperty("_Color"))
            {
                var c = mat.color;
                c.a = alpha;
                mat.color = c;
            }

            // URP Lit
            if (mat.HasProperty("_BaseColor"))
            {
                var c = mat.GetColor("_BaseColor");
                c.a = alpha;
                mat.SetColor("_BaseColor", c);
            }
        }
    }

    /// <summary>
    /// Reads the alpha of the first non-null material that has _Color or _BaseColor, checking
    /// _Color first. It returns 1 when no material has either property.
    /// </summary>
    private float GetAlpha()
    {
        foreach (var mat in materials)
        {
            if (mat == null) continue;

            if (mat.HasProperty("_Color"))
                return mat.color.a;

            if (mat.HasProperty("_BaseColor"))
                return mat.GetColor("_BaseColor").a;
        }

        return 1f;
    }
}
