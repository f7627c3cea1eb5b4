/*
 * Swaps in a scene's environment while this component is enabled. OnEnable snapshots the global
 * RenderSettings and the optional sun light, then applies each section of the EnvironmentProfile
 * in turn. OnDisable writes the snapshot back and destroys everything created. Objects the
 * controller builds itself (backdrop, runtime Volume, particle instances) go into one list, while
 * context objects are placed and owned by the EnvironmentSpawner, so teardown clears both. The
 * _isApplied flag pairs each teardown with a finished apply. Each profile section that is null is
 * skipped on its own.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace EnvironmentSystem
{
    /// <summary>
    /// Per-scene entry point; Enable/Disable drives the swap.
    /// OnEnable caches the current global environment state and applies the profile's background,
    /// lighting, atmosphere, particles, audio and context objects; OnDisable restores the cached
    /// state and removes everything that was spawned.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(EnvironmentSpawner))]
    public class EnvironmentController : MonoBehaviour
    {
        /// <summary>
        /// Required: when it is null, OnEnable logs a warning and applies nothing, leaving
        /// _isApplied false.
        /// </summary>
        [SerializeField] private EnvironmentProfile profile;
        /// <summary>Center element spawns are positioned relative to. Null = this object's own transform is used.</summary>
        [SerializeField] private EnvironmentAnchor subjectAnchor;
        /// <summary>The scene's primary directional Light — overridden in place, then cached/restored across toggles. Leave null to skip sun-light overriding.</summary>
        [SerializeField] private Light sunLight;
        /// <summary>Optional explicit reference; falls back to this object's own EnvironmentSpawner component via RequireComponent/GetComponent.</summary>
        [SerializeField] private EnvironmentSpawner spawner;

        /// <summary>
        /// Holds what the Apply methods instantiate or create, all parented under this transform.
        /// ClearSpawnedExtras destroys these and empties the list. Spawner-owned context objects
        /// are not kept here.
        /// </summary>
        private readonly List<GameObject> _spawnedExtras = new List<GameObject>();
        /// <summary>
        /// Set only after every Apply step has run, so OnDisable never restores from a cache that
        /// was never filled.
        /// </summary>
        private bool _isApplied;
        /// <summary>
        /// Added lazily by ApplyAudio and destroyed at teardown, so it exists only while an ambient
        /// loop is applied.
        /// </summary>
        private AudioSource _audioSource;

        // Cached "previous" global state for RestoreGlobalState — never trust a hardcoded reset value.
        private Material _previousSkybox;
        private bool _previousFogEnabled;
        private FogMode _previousFogMode;
        private Color _previousFogColor;
        private float _previousFogDensity, _previousFogStart, _previousFogEnd;
        private AmbientMode _previousAmbientMode;
        private Color _previousAmbientSky, _previousAmbientEquator, _previousAmbientGround;
        private float _previousAmbientIntensity;
        /// <summary>
        /// The three sun values are captured only when sunLight is assigned, and RestoreGlobalState
        /// checks the same condition, so unset values are never written back.
        /// </summary>
        private Color _previousSunColor;
        private float _previousSunIntensity;
        private Quaternion _previousSunRotation;

        private void OnEnable()
        {
            if (profile == null) { Debug.LogWarning("[EnvironmentController] No EnvironmentProfile assigned.", this); return; }
            // Falls back to the sibling component guaranteed by RequireComponent.
            if (spawner == null) spawner = GetComponent<EnvironmentSpawner>();

            // The snapshot has to come before any Apply call. Otherwise the overridden values
            // would be cached, and restoring would keep them.
            CacheGlobalState();

            ApplyBackground();
            ApplyLighting();
            ApplyAtmosphere();
            ApplyParticles();
            ApplyAudio();
            ApplyContextObjects();

            _isApplied = true;
        }

        private void OnDisable()
        {
            // Skips teardown when OnEnable returned early, for example with no profile, since
            // nothing was cached or spawned.
            if (!_isApplied) return;

            RestoreGlobalState();
            ClearSpawnedExtras();
            // Destroys the context objects placed by spawner.Spawn in ApplyContextObjects.
            if (spawner != null) spawner.Clear();

            _isApplied = false;
        }

        private void CacheGlobalState()
        {
            _previousSkybox = RenderSettings.skybox;
            _previousFogEnabled = RenderSettings.fog;
            _previousFogMode = RenderSettings.fogMode;
            _previousFogColor = RenderSettings.fogColor;
            _previousFogDensity = RenderSettings.fogDensity;
            _previousFogStart = RenderSettings.fogStartDistance;
            _previousFogEnd = RenderSettings.fogEndDistance;
            _previousAmbientMode = RenderSettings.ambientMode;
            _previousAmbientSky = RenderSettings.ambientSkyColor;
            _previousAmbientEquator = RenderSettings.ambientEquatorColor;
            _previousAmbientGround = RenderSettings.ambientGroundColor;
            _previousAmbientIntensity = RenderSettings.ambientIntensity;
            if (sunLight != null)
            {
                _previousSunColor = sunLight.color;
                _previousSunIntensity = sunLight.intensity;
                _previousSunRotation = sunLight.transform.rotation;
            }
        }

        /// <summary>
        /// Writes back every cached value, including fields the profile never touched. Those values
        /// were cached too, so writing them back leaves them unchanged.
        /// </summary>
        private void RestoreGlobalState()
        {
            RenderSettings.skybox = _previousSkybox;
            RenderSettings.fog = _previousFogEnabled;
            RenderSettings.fogMode = _previousFogMode;
            RenderSettings.fogColor = _previousFogColor;
            RenderSettings.fogDensity = _previousFogDensity;
            RenderSettings.fogStartDistance = _previousFogStart;
            RenderSettings.fogEndDistance = _previousFogEnd;
            RenderSettings.ambientMode = _previousAmbientMode;
            RenderSettings.ambientSkyColor = _previousAmbientSky;
            RenderSettings.ambientEquatorColor = _previousAmbientEquator;
            RenderSettings.ambientGroundColor = _previousAmbientGround;
            RenderSettings.ambientIntensity = _previousAmbientIntensity;
            if (sunLight != null)
            {
                sunLight.color = _previousSunColor;
                sunLight.intensity = _previousSunIntensity;
                sunLight.transform.rotation = _previousSunRotation;
            }
        }

        private void ApplyBackground()
        {
            var bg = profile.background;
            if (bg == null) return;

            // A null skybox material leaves the current skybox in place instead of clearing it.
            if (bg.skyboxMaterial != null) RenderSettings.skybox = bg.skyboxMaterial;

            if (bg.backdropPrefab != null)
            {
                // The offset is added in world axes to the anchor's position. For example, an
                // anchor at (0,1,0) with offset (0,0,20) puts the backdrop at (0,1,20), with
                // identity rotation whatever the anchor's rotation.
                Vector3 center = subjectAnchor != null ? subjectAnchor.transform.position : transform.position;
                var backdrop = Instantiate(bg.backdropPrefab, center + bg.backdropLocalOffset, Quaternion.identity, transform);
                _spawnedExtras.Add(backdrop);
            }
        }

        private void ApplyLighting()
        {
            var lighting = profile.lighting;
            if (lighting == null) return;

            // Both the profile flag and an assigned light are needed. Without a light, the sun
            // settings are silently ignored.
            if (lighting.overrideSunLight && sunLight != null)
            {
                sunLight.color = lighting.sunColor;
                sunLight.intensity = lighting.sunIntensity;
                // Sets an absolute world rotation, replacing the light's rotation rather than
                // adding to it.
                sunLight.transform.rotation = Quaternion.Euler(lighting.sunRotationEuler);
            }

            if (lighting.overrideAmbient)
            {
                // Forces Trilight mode so that the sky, equator and ground colors below are all
                // used.
                RenderSettings.ambientMode = AmbientMode.Trilight;
                RenderSettings.ambientSkyColor = lighting.ambientSkyColor;
                RenderSettings.ambientEquatorColor = lighting.ambientEquatorColor;
                RenderSettings.ambientGroundColor = lighting.ambientGroundColor;
                RenderSettings.ambientIntensity = lighting.ambientIntensity;
            }
        }

        private void ApplyAtmosphere()
        {
            var atmo = profile.atmosphere;
            if (atmo == null) return;

            // A URP volume profile takes precedence. The global Volume is created and the method
            // returns, so the simple fog settings are ignored when both are set.
            if (atmo.urpVolumeProfile != null)
            {
                var volumeGo = new GameObject("EnvironmentVolume (Runtime)");
                // Parenting under this object keeps it beside the other spawned extras. It is
                // still destroyed explicitly through _spawnedExtras.
                volumeGo.transform.SetParent(transform, false);
                var volume = volumeGo.AddComponent<Volume>();
                volume.isGlobal = true;
                // sharedProfile references the asset directly instead of creating a per-volume
                // copy.
                volume.sharedProfile = atmo.urpVolumeProfile;
                _spawnedExtras.Add(volumeGo);
                return;
            }

            // Fog is only written when enabled. A false flag leaves the scene's current fog as it
            // is rather than turning fog off.
            if (atmo.enableSimpleFog)
            {
                RenderSettings.fog = true;
                RenderSettings.fogMode = atmo.simpleFogMode;
                RenderSettings.fogColor = atmo.simpleFogColor;
                RenderSettings.fogDensity = atmo.simpleFogDensity;
                RenderSettings.fogStartDistance = atmo.simpleFogStart;
                RenderSettings.fogEndDistance = atmo.simpleFogEnd;
            }
        }

        private void ApplyParticles()
        {
            var particles = profile.particles;
            if (particles == null) return;

            // Each particle prefab takes both the anchor's position and its rotation, unlike the
            // backdrop, which uses identity rotation.
            Transform center = subjectAnchor != null ? subjectAnchor.transform : transform;
            foreach (var entry in particles.entries)
            {
                if (entry.prefab == null) continue;
                var instance = Instantiate(entry.prefab, center.position, center.rotation, transform);
                // Zero or less keeps the prefab's own limits. A positive value caps every
                // ParticleSystem in the instance, children included.
                if (entry.maxParticlesOverride > 0)
                {
                    foreach (var ps in instance.GetComponentsInChildren<ParticleSystem>())
                    {
                        // Setters on the main module write through to the particle system, so
                        // assigning on this local copy takes effect.
                        var main = ps.main;
                        main.maxParticles = entry.maxParticlesOverride;
                    }
                }
                _spawnedExtras.Add(instance);
            }
        }

        private void ApplyAudio()
        {
            var audio = profile.audio;
            // Without a clip there is nothing to play, so no AudioSource is added.
            if (audio == null || audio.ambientLoop == null) return;

            // Reuses an existing source. ClearSpawnedExtras destroys it and nulls the field, so
            // the next enable adds a fresh one.
            if (_audioSource == null) _audioSource = gameObject.AddComponent<AudioSource>();
            _audioSource.clip = audio.ambientLoop;
            _audioSource.loop = true;
            _audioSource.volume = audio.volume;
            // 1 makes the loop fully positional in 3D; 0 plays it as 2D, equally loud wherever the
            // listener is.
            _audioSource.spatialBlend = audio.spatialize ? 1f : 0f;
            _audioSource.Play();
        }

        private void ApplyContextObjects()
        {
            if (profile.contextObjects == null) return;
            if (spawner == null) { Debug.LogWarning("[EnvironmentController] ContextObjectProfile assigned but no EnvironmentSpawner found.", this); return; }
            // Instances go under this transform, but the spawner tracks them itself, and OnDisable
            // removes them through spawner.Clear.
            spawner.Spawn(profile.contextObjects, transform);
        }

        private void ClearSpawnedExtras()
        {
            foreach (var go in _spawnedExtras)
            {
                // The null check skips objects already destroyed elsewhere, which Unity's
                // overloaded equality reports as null.
                if (go != null) Destroy(go);
            }
            _spawnedExtras.Clear();

            if (_audioSource != null)
            {
                // Removes only the component added in ApplyAudio; this GameObject stays.
                Destroy(_audioSource);
                _audioSource = null;
            }
        }
    }
}
