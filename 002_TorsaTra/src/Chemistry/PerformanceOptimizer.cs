/*
 * Lowers rendering and physics cost while enabled and puts the earlier settings back when
 * disabled. OnEnable records the current shadow, anti-aliasing, anisotropic, mipmap, vsync,
 * fixed-timestep and frame-rate values, then applies the inspector choices. OnDisable calls
 * myReset to write those recorded values back. Screen resolution is changed but not recorded, so
 * it is not restored.
 */
using UnityEngine;

namespace Chemistry
{
    public class PerformanceOptimizer : MonoBehaviour
    {
        [Header("Screen Settings")]
        public bool applyResolution = true;
        public int resolutionWidth = 1920;
        public int resolutionHeight = 1080;
        public FullScreenMode screenMode = FullScreenMode.FullScreenWindow;

        [Header("Frame Settings")]
        public bool applyTargetFrameRate = true;
        public int targetFrameRate = 60;
        public bool disableVSync = true;

        [Header("Quality Settings")]
        public bool disableShadows = true;
        public bool disableAntiAliasing = true;
        public bool disableAnisotropicFiltering = true;
        [Range(0, 2)]
        public int textureMipmapLimit;

        [Header("Physics Settings")]
        public bool applyFixedDeltaTime = true;
        public float fixedDeltaTime = 0.033f;

        private UnityEngine.ShadowQuality originalShadows;
        private int originalAntiAliasing;
        private AnisotropicFiltering originalAniso;
        private int originalMipmapLimit;
        private int originalVSync;
        private float originalFixedDeltaTime;
        private int originalTargetFrameRate;

        void OnEnable()
        {
            optimize();
        }

        

        /// <summary>
        /// The originals are captured on every enable, so a re-enable records whatever is in force
        /// at that time, including values set by other code.
        /// </summary>
        void optimize()
        {
            // Save original settings
            originalShadows = QualitySettings.shadows;
            originalAntiAliasing = QualitySettings.antiAliasing;
            originalAniso = QualitySettings.anisotropicFiltering;
            originalMipmapLimit = QualitySettings.globalTextureMipmapLimit;
            originalVSync = QualitySettings.vSyncCount;
            originalFixedDeltaTime = Time.fixedDeltaTime;
            originalTargetFrameRate = Application.targetFrameRate;

            // Apply temporary optimizations


            if (applyResolution && Application.isMobilePlatform == false)
            {
                // Skipped on mobile platforms.
                Screen.SetResolution(resolutionWidth, resolutionHeight, screenMode);
            }



            if (applyTargetFrameRate)
            {
                Application.targetFrameRate = targetFrameRate;
            }

            if (disableVSync)
            {
                // Unity ignores targetFrameRate on most platforms while vSyncCount is above 0, so
                // clearing it lets the frame-rate cap above take effect.
                QualitySettings.vSyncCount = 0;
            }

            // Quality Settings
            if (disableShadows)
            {
                QualitySettings.shadows = UnityEngine.ShadowQuality.Disable;
            }

            if (disableAntiAliasing)
            {
                QualitySettings.antiAliasing = 0;
            }

            if (disableAnisotropicFiltering)
            {
                QualitySettings.anisotropicFiltering = AnisotropicFiltering.Disable;
            }

            // Applied without a toggle: 0 keeps full-size textures, 1 halves their resolution and
            // 2 quarters it.
            QualitySettings.globalTextureMipmapLimit = textureMipmapLimit;

            // Physics Settings
            if (applyFixedDeltaTime)
            {
                // The default 0.033 gives about 30 physics steps per second instead of Unity's
                // default of 50.
                Time.fixedDeltaTime = fixedDeltaTime;
            }

            Debug.Log("[PerformanceOptimizer] Optimizations applied (temporary).");
        }

        void OnDisable()
        {
          myReset();
        }

        /// <summary>
        /// Public so it can also be called directly; it writes back whatever the most recent
        /// optimize recorded.
        /// </summary>
        public void myReset()
        {
            // Restore original settings
            QualitySettings.shadows = originalShadows;
            QualitySettings.antiAliasing = originalAntiAliasing;
            QualitySettings.anisotropicFiltering = originalAniso;
            QualitySettings.globalTextureMipmapLimit = originalMipmapLimit;
            QualitySettings.vSyncCount = originalVSync;
            Time.fixedDeltaTime = originalFixedDeltaTime;
            Application.targetFrameRate = originalTargetFrameRate;

            Debug.Log("[PerformanceOptimizer] Original settings restored.");
        }
    }
}
