using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Censor
{
    /// <summary>
    /// Global runtime switch for scene parts covered by thin black bands.
    ///
    /// Two pieces:
    ///   - <see cref="CensorBand"/> components in the scene (visibility toggle)
    ///   - one UI prefab loaded from Resources when the first band registers, so the
    ///     UI only exists once a scene actually contains bands.
    ///
    /// Adding bands in a new scene is just: drop a CensorBand on each part to cover.
    /// </summary>
    public static class CensorSystem
    {
        public const string UiPrefabPath = "Censor/CensorUI";

        /// <summary>
        /// The list holds only enabled bands, because each band unregisters when it is disabled.
        /// Register also ignores duplicates.
        /// </summary>
        private static readonly List<CensorBand> Bands = new List<CensorBand>();
        private static GameObject _ui;

        /// <summary>
        /// The state starts on. ResetStatics and each single-mode scene load set it back to on.
        /// </summary>
        public static bool IsOn { get; private set; } = true;
        public static bool HasActiveBands => Bands.Count > 0;

        /// <summary>Fires after every switch, with the new state.</summary>
        public static event Action<bool> OnStateChanged;

        /// <summary>Fires when the first band registers or the last one unregisters.</summary>
        public static event Action OnAvailabilityChanged;

        public static void SetOn(bool on)
        {
            // Nothing is applied and no event fires when the state is unchanged.
            if (IsOn == on) return;
            IsOn = on;
            foreach (var band in Bands) band.Apply(on);
            OnStateChanged?.Invoke(on);
        }

        internal static void Register(CensorBand band)
        {
            if (Bands.Contains(band)) return;
            Bands.Add(band);
            // The load is retried on every registration until the UI exists. If the prefab is
            // missing, each new band logs the warning again.
            EnsureUi(band);
            // Availability fires only on the transition from zero bands to one.
            if (Bands.Count == 1) OnAvailabilityChanged?.Invoke();
        }

        internal static void Unregister(CensorBand band)
        {
            if (Bands.Remove(band) && Bands.Count == 0) OnAvailabilityChanged?.Invoke();
        }

        private static void EnsureUi(UnityEngine.Object context)
        {
            if (_ui != null) return;
            var prefab = Resources.Load<GameObject>(UiPrefabPath);
            if (prefab == null)
            {
                Debug.LogWarning($"[CensorSystem] No UI prefab at Resources/{UiPrefabPath}; bands still cover, but there is no button to switch them.", context);
                return;
            }
            _ui = UnityEngine.Object.Instantiate(prefab);
            _ui.name = prefab.name;
            // _ui stays referenced after the last band unregisters, so the UI is loaded at most
            // once per play session.
            UnityEngine.Object.DontDestroyOnLoad(_ui); // the UI survives scene loads
        }

        private static void HandleSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (mode != LoadSceneMode.Single) return; // additive loads keep the current state
            SetOn(true); // a new scene always starts censored
        }

        // Domain reload disabled (project setting): statics persist across entering/exiting Play mode.
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetStatics()
        {
            Bands.Clear();
            _ui = null;
            IsOn = true;
            // Subscribers from a previous Play session are dropped, so they are never called with
            // new state.
            OnStateChanged = null;
            OnAvailabilityChanged = null;
            SceneManager.sceneLoaded -= HandleSceneLoaded; // never subscribe twice
            SceneManager.sceneLoaded += HandleSceneLoaded;
        }
    }
}
