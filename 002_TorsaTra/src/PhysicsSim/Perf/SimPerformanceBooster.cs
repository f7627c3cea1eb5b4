using Cinemachine;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;

namespace PhysicsSim.Perf
{
    /// <summary>
    /// Keeps the heavy simulation rooms smooth on phones without changing how
    /// they look or how they behave.
    ///
    /// Three levers, each gated so nothing changes when it is not needed:
    ///  1. Frame rate - on a mobile build the target frame rate is raised to
    ///     <c>mobileTargetFps</c>, capped at the screen's native refresh rate.
    ///  2. Render resolution - intentionally left alone, see
    ///     <see cref="ApplyRenderScale"/>.
    ///  3. Camera / UI cost - see <see cref="ApplyCameraSettings"/>.
    /// </summary>
    [DisallowMultipleComponent]
    [AddComponentMenu("Physics Lab/Sim Performance Booster")]
    public sealed class SimPerformanceBooster : MonoBehaviour
    {
        [Header("Frame rate (phones / Android boards)")]
        [SerializeField] private bool applyMobileFrameRate = true;
        [SerializeField, Range(30, 120)] private int mobileTargetFps = 60;

        [Header("Render resolution (Android only)")]
        [Tooltip("When the short side of the screen is bigger than this, the 3D view renders at this size. 0 = off.")]
        [SerializeField, Min(0)] private int maxRenderShortSide = 1440;
        [SerializeField, Range(0.5f, 1f)] private float minRenderScale = 0.6f;

        [Header("Camera")]
        [SerializeField] private bool disableOpaqueAndDepthCopies = true;

        [Header("UI")]
        [SerializeField] private bool trimTextRaycastTargets = true;

        private int _originalFps;
        private bool _fpsChanged;

        private UniversalRenderPipelineAsset _urp;
        private float _originalRenderScale;
        private bool _renderScaleChanged;

        // Scenes that get a booster attached automatically when they load.
        private static readonly string[] AutoScenes = { "SSC_PHY_CHA_03" };

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void Hook()
        {
            // Unsubscribing first keeps the handler registered once, even if this runs more than
            // once in a session.
            SceneManager.sceneLoaded -= OnSceneLoaded;
            SceneManager.sceneLoaded += OnSceneLoaded;
            // Scenes already loaded before the hook was installed never raise sceneLoaded, so they
            // are checked here directly.
            for (int i = 0; i < SceneManager.sceneCount; i++)
                TryAttach(SceneManager.GetSceneAt(i));
        }

        private static void OnSceneLoaded(Scene scene, LoadSceneMode _) => TryAttach(scene);

        private static void TryAttach(Scene scene)
        {
            // An unloaded or invalid scene has no root objects to search, and a host moved into it
            // would have nowhere to live.
            if (!scene.IsValid() || !scene.isLoaded) return;
            // Only scenes named in AutoScenes get a booster; every other scene is left untouched.
            if (System.Array.IndexOf(AutoScenes, scene.name) < 0) return;

            foreach (var root in scene.GetRootGameObjects())
            {
                // A scene that already carries one (e.g. was authored with it)
                // wins; ours is only a safety net.
                if (root.GetComponentInChildren<SimPerformanceBooster>(true) != null) return;
            }

            // The new object is created in the active scene, so it is moved into the target scene
            // to be unloaded along with it.
            var host = new GameObject("[Sim Performance Booster]");
            SceneManager.MoveGameObjectToScene(host, scene);
            host.AddComponent<SimPerformanceBooster>();
        }

        private void Start()
        {
            ApplyFrameRate();
            ApplyRenderScale();
            ApplyCameraSettings();
            if (trimTextRaycastTargets) TrimRaycastTargets();
        }

        private void OnDestroy()
        {
            // Put the settings back rather than leaving the next scene with
            // the changed frame rate / resolution.
            if (_fpsChanged) Application.targetFrameRate = _originalFps;
            // The null check covers an asset that was never captured; the flag alone is not enough
            // to know _urp is set.
            if (_renderScaleChanged && _urp != null) _urp.renderScale = _originalRenderScale;
        }

        // ------------------------------------------------------------------

        private void ApplyFrameRate()
        {
            if (!applyMobileFrameRate || !Application.isMobilePlatform) return;

            _originalFps = Application.targetFrameRate;
            // A build already targeting this rate or higher is never slowed down, and _fpsChanged
            // stays false so OnDestroy restores nothing.
            if (_originalFps >= mobileTargetFps) return; // already fast enough

            // Never ask for more than the panel can give - it just wastes work.
            int target = mobileTargetFps;
            // The refresh can report 0 or 1 when unknown, so only values above 1 are trusted as a
            // cap. Example: target 60 on a 50 Hz panel becomes 50.
            double refresh = Screen.currentResolution.refreshRateRatio.value;
            if (refresh > 1d && refresh < target) target = Mathf.RoundToInt((float)refresh);

            Application.targetFrameRate = target;
            _fpsChanged = true;
        }

        private void ApplyRenderScale()
        {
            // Render resolution is intentionally left alone here.
            //
            // ApplyRenderScale / _renderScaleChanged are kept so this can be
            // turned back on without rebuilding the OnDestroy bookkeeping.
        }

        private void ApplyCameraSettings()
        {
            if (!disableOpaqueAndDepthCopies) return;

            // URP otherwise copies the whole colour buffer and the whole depth
            // buffer into textures every frame. Each camera pays that
            // independently, so both copies are switched off per camera.
            var scene = gameObject.scene;
            foreach (var cam in FindObjectsByType<Camera>(FindObjectsInactive.Include, FindObjectsSortMode.None))
            {
                // FindObjectsByType searches all loaded scenes; only ever touch
                // cameras from this booster's own scene.
                if (cam.gameObject.scene != scene) continue;

                // Cameras without URP data, such as built-in or overlay helpers, are skipped
                // rather than given the component.
                if (!cam.TryGetComponent<UniversalAdditionalCameraData>(out var data)) continue;
                data.requiresColorOption = CameraOverrideOption.Off;
                data.requiresDepthOption = CameraOverrideOption.Off;
            }
        }

        private void TrimRaycastTargets()
        {
            var scene = gameObject.scene;

            // Every TMP / TEXDraw label is hit-tested by the UI raycaster,
            // whether or not it ever catches a click.
            //
            // Only label graphics are affected, and only ones that are not
            // under an event handler (a label that a Button is built on keeps
            // its target).
            foreach (var text in FindObjectsByType<TMPro.TMP_Text>(FindObjectsInactive.Include, FindObjectsSortMode.None))
                TrimIfDecorative(text, scene);

            foreach (var text in FindObjectsByType<TexDrawLib.TEXDraw>(FindObjectsInactive.Include, FindObjectsSortMode.None))
                TrimIfDecorative(text, scene);
        }

        private static void TrimIfDecorative(UnityEngine.UI.Graphic graphic, Scene scene)
        {
            if (graphic == null || !graphic.raycastTarget) return;

            // A search over all scenes reaches labels that belong to other
            // scenes; leave those alone.
            if (graphic.gameObject.scene != scene) return;

            // The search includes inactive parents, so a label under a disabled Button still keeps
            // its raycast target.
            if (graphic.GetComponentInParent<UnityEngine.EventSystems.IEventSystemHandler>(true) != null)
                return;

            // Once cleared this is never restored in OnDestroy; it lives and dies with the scene's
            // own objects.
            graphic.raycastTarget = false;
        }
    }
}
