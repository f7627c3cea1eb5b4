using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.UIElements;

namespace Script.Audio
{
    /// <summary>
    /// Persistent singleton that owns the BGM and SFX sources, keeps mute and volume settings in
    /// PlayerPrefs, binds UI sounds per scene and runs the looping voices.
    /// </summary>
    public class AudioManager : MonoBehaviour
    {
        /// <summary>
        /// These are PlayerPrefs keys; renaming one drops that setting for existing installs.
        /// </summary>
        private const string MasterMutedPref = "audio.masterMuted";
        private const string SfxMutedPref    = "audio.sfxMuted";
        private const string BgmMutedPref    = "audio.bgmMuted";
        private const string VolumePref      = "audio.volume";
        private const string MusicVolumePref = "audio.musicVolume";

        public static AudioManager Instance;

        [SerializeField] private AudioSource bgmSource;
        [SerializeField] private AudioSource sfxSource;
        [SerializeField] private AudioConfig commonConfig;

        // One entry per scene that has audio. To enable sound in a scene, add its
        // name and AudioConfig asset to this list in the Unity inspector.
        [SerializeField] private List<SceneAudio> sceneConfigs = new List<SceneAudio>();

        [System.Serializable]
        public class SceneAudio
        {
            public string sceneName;
            public AudioConfig config;
            // When true, buttons, toggles, dropdowns and sliders in this scene play
            // sounds automatically (click for buttons/toggles, a panel sound for
            // dropdowns, a throttled tick for sliders). Turn off for scenes that
            // wire sounds by hand to keep total control.
            public bool autoUiSounds = true;
        }

        [SerializeField, Range(0f, 1f)]
        private float sliderTickVolume = 0.45f;

        [SerializeField, Range(0f, 1f)]
        private float loopVolume = 0.8f;

        private AudioConfig _currentConfig;

        private bool _masterMuted;
        private bool _sfxMuted;
        private bool _bgmMuted;
        private bool _savedMasterMuted;
        private bool _savedSfxMuted;
        private bool _savedBgmMuted;
        private float _savedVolume = 1f;
        private float _lastAudibleVolume = 1f;
        private float _savedMusicVolume = 1f;
        private float _lastAudibleMusicVolume = 1f;
        private bool _settingsDirty;
        private AudioClip _currentPlayingClip;

        public float SfxVolume => sfxSource.volume;
        public float MusicVolume => bgmSource.volume;

        public bool IsMasterMuted => _masterMuted;
        public bool IsSfxMuted => _sfxMuted;
        public bool IsBgmMuted => _bgmMuted;

        // Audibility from the manager's own state, not the AudioSource.mute flag.
        public bool IsBgmAudible => !_masterMuted && !_bgmMuted && bgmSource.volume > 0f;
        public bool IsSoundOn => !_masterMuted && sfxSource.volume > 0f;
        public bool IsSfxAudible => IsSoundOn && !_sfxMuted;

        public event System.Action Changed;

        private void Awake()
        {
            // Absorb duplicate copies that show up later; they would each reset
            // the volume to their own leftovers.
            if (Instance != null)
            {
                // The whole GameObject goes, so a duplicate never subscribes to sceneLoaded or
                // loads settings.
                Destroy(gameObject);
                return;
            }

            Instance = this;
            DontDestroyOnLoad(gameObject);
            LoadSettings();
            // Only the surviving instance subscribes; OnDestroy unsubscribes under the same
            // Instance == this check.
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        private void OnApplicationPause(bool paused)
        {
            // Mobile builds get backgrounded more often than they quit.
            if (paused) SaveSettings();
        }

        private void OnApplicationQuit()
        {
            SaveSettings();
        }

        private void LoadSettings()
        {
            // Master mute defaults to on, so a first launch stays silent until the player turns
            // sound on.
            _savedMasterMuted = PlayerPrefs.GetInt(MasterMutedPref, 1) == 1;
            _savedSfxMuted    = PlayerPrefs.GetInt(SfxMutedPref, 0) == 1;
            _savedBgmMuted    = PlayerPrefs.GetInt(BgmMutedPref, 0) == 1;
            // Clamped in case a stored value lies outside 0..1.
            _savedVolume      = Mathf.Clamp01(PlayerPrefs.GetFloat(VolumePref, 1f));
            // Music defaults to the SFX level.
            _savedMusicVolume = Mathf.Clamp01(PlayerPrefs.GetFloat(MusicVolumePref, _savedVolume));

            _masterMuted = _savedMasterMuted;
            _sfxMuted    = _savedSfxMuted;
            _bgmMuted    = _savedBgmMuted;

            ApplyVolume(_savedVolume);
            ApplyMusicVolume(_savedMusicVolume);
            ApplyMutes();
        }

        private void SaveSettings()
        {
            // Only the singleton owns the persisted preferences; leftover duplicates
            // saving their own (stale) in-memory copies would overwrite them.
            if (Instance != this || !_settingsDirty) return;

            PlayerPrefs.SetInt(MasterMutedPref, _savedMasterMuted ? 1 : 0);
            PlayerPrefs.SetInt(SfxMutedPref, _savedSfxMuted ? 1 : 0);
            PlayerPrefs.SetInt(BgmMutedPref, _savedBgmMuted ? 1 : 0);
            PlayerPrefs.SetFloat(VolumePref, _savedVolume);
            PlayerPrefs.SetFloat(MusicVolumePref, _savedMusicVolume);
            PlayerPrefs.Save();
            _settingsDirty = false;
        }

        private void ApplyVolume(float value)
        {
            sfxSource.volume = value;
            // A zero level is not remembered, so MakeAudible can bring back the last level the
            // player could actually hear.
            if (value > 0f) _lastAudibleVolume = value;
        }

        private void ApplyMusicVolume(float value)
        {
            bgmSource.volume = value;
            if (value > 0f) _lastAudibleMusicVolume = value;
        }

        // The master toggle mutes both sources and silences the AudioListener;
        // the SFX and BGM toggles mute their own source.
        private void ApplyMutes()
        {
            sfxSource.mute = _masterMuted || _sfxMuted;
            bgmSource.mute = _masterMuted || _bgmMuted;
            // AudioListener.volume scales all audio in the app, including the loop voices and
            // sources this manager does not own.
            AudioListener.volume = _masterMuted ? 0f : 1f;
        }

        // Switching an audible channel on restores a real level if the player had
        // muted it to zero — otherwise it would come back on at 0.
        private void MakeAudible(bool music = false)
        {
            // Turning on any channel also lifts the master mute.
            _masterMuted = false;
            if (music)
            {
                if (bgmSource.volume <= 0f) ApplyMusicVolume(_lastAudibleMusicVolume);
            }
            else if (sfxSource.volume <= 0f) ApplyVolume(_lastAudibleVolume);
        }

        private void CommitUserChange()
        {
            ApplyMutes();
            // The _saved* fields are the only values SaveSettings writes. Live panel changes stay
            // out of them until the next CommitUserChange, which copies the current source
            // volumes.
            _savedMasterMuted = _masterMuted;
            _savedSfxMuted    = _sfxMuted;
            _savedBgmMuted    = _bgmMuted;
            _savedVolume      = sfxSource.volume;
            _savedMusicVolume = bgmSource.volume;
            _settingsDirty    = true;
            Changed?.Invoke();
        }

        public void LoadAudioConfig(AudioConfig config)
        {
            if (!config) return;
            _currentConfig = config;

            if (config.bgm == null) return;
            // Never restart a track that is already playing and loaded —
            // this is what lets us safely re-apply BGM when a scene loads.
            if (bgmSource.clip == config.bgm && bgmSource.isPlaying) return;

            bgmSource.clip = config.bgm;
            // Tracked so AmbientBGMSet can tell whether a switch is needed.
            _currentPlayingClip = config.bgm;
            bgmSource.loop = true;
            bgmSource.Play();
        }

        public void PlaySfx(SoundType type) => PlaySfx(type, 1f);

        /// <summary>
        /// Plays a one-shot sound scaled by its per-sound volume; nothing plays
        /// while the SFX source is muted or at zero volume.
        /// </summary>
        public void PlaySfx(SoundType type, float volumeScale)
        {
            // Checks the source's own mute and volume, which ApplyMutes keeps in line with the
            // master and SFX flags. A scale of 0 or below plays nothing.
            if (sfxSource.mute || sfxSource.volume <= 0f || volumeScale <= 0f) return;
            var clip = GetClip(type);
            if (clip) sfxSource.PlayOneShot(clip, volumeScale);
        }

        private AudioClip GetClip(SoundType type)
        {
            // The scene's config wins; the common config fills in sounds the scene does not
            // define.
            var clip = _currentConfig ? _currentConfig.GetClip(type) : null;
            if (!clip && commonConfig) clip = commonConfig.GetClip(type);
            return clip;
        }

        public void MuteUnmuteBGM()
        {
            // Audible state, not the raw flag: after a master mute the checkbox
            // reads unticked while the hard master mute is still in force, and a
            // re-tick then must make music audible again.
            _bgmMuted = IsBgmAudible;
            if (!_bgmMuted) MakeAudible(music: true);
            CommitUserChange();
        }

        public void MuteUnmuteSfx()
        {
            // Same rule as BGM: a tick after a master mute must make SFX audible, not leave it
            // muted.
            _sfxMuted = IsSfxAudible;
            if (!_sfxMuted) MakeAudible();
            CommitUserChange();
        }

        // Header speaker toggle — one click silences or restores everything,
        // including any volume value left at 0.
        public void ToggleSound()
        {
            // IsSoundOn ignores _sfxMuted. With only SFX muted and master on, a click therefore
            // mutes master rather than unmuting SFX.
            if (IsSoundOn)
            {
                _masterMuted = true;
            }
            else
            {
                // Clears the master mute and restores a zero SFX level; _sfxMuted is left as it
                // was.
                MakeAudible();
            }
            CommitUserChange();
        }

        public void SetUserVolume(float value)
        {
            // Out-of-range slider values are clamped. A level of 0 leaves every mute flag
            // untouched.
            ApplyVolume(Mathf.Clamp01(value));
            // Sliding it up is a clear "I want sound": audible again, regardless
            // of old checkbox state (only applies when the new level isn't 0).
            if (sfxSource.volume > 0f)
            {
                _masterMuted = false;
                _sfxMuted = false;
            }
            CommitUserChange();
        }

        // Dedicated music slider, saved with the other preferences.
        public void SetUserMusicVolume(float value)
        {
            ApplyMusicVolume(Mathf.Clamp01(value));
            if (bgmSource.volume > 0f)
            {
                _masterMuted = false;
                _bgmMuted = false;
            }
            CommitUserChange();
        }

        /// <summary>
        /// Volume-control panel slider, applied live only — nothing is saved.
        /// </summary>
        public void SetMasterVolume(float value)
        {
            // One value drives both sources.
            ApplyVolume(Mathf.Clamp01(value));
            ApplyMusicVolume(Mathf.Clamp01(value));
            Changed?.Invoke();
        }

        /// <summary>
        /// Volume-control panel checkboxes, applied live only — it does not
        /// touch the saved toggles.
        /// </summary>
        public void MuteUnmuteMaster(bool sfxStatus, bool bgmStatus)
        {
            // Also clears the master mute, so a player who had muted everything hears the panel's
            // choices.
            _masterMuted = false;
            _sfxMuted = sfxStatus;
            _bgmMuted = bgmStatus;
            ApplyMutes();
            Changed?.Invoke();
        }

        public void AmbientBGMSet(SoundType type, bool isAmbient)
        {
            if (!_currentConfig) return; // scene has no audio configured
            var clip = _currentConfig.GetClip(type);
            // Falls back to the scene's main track when not ambient, or when the ambient sound has
            // no clip.
            if (isAmbient && clip != null) bgmSource.clip = clip;
            else bgmSource.clip = _currentConfig.bgm;

            bgmSource.loop = true;
            // Same clip already playing → leave it rolling, no restart or click.
            if (bgmSource.clip == _currentPlayingClip) return;
            _currentPlayingClip = bgmSource.clip;
            bgmSource.Play();
        }

        public bool HasSceneConfig(string sceneName) => FindSceneAudio(sceneName) != null;

        private SceneAudio FindSceneAudio(string sceneName)
        {
            if (sceneConfigs == null) return null;
            foreach (var s in sceneConfigs)
                if (s != null && s.config && s.sceneName == sceneName) return s;
            return null;
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // Only the live singleton may touch shared state.
            if (Instance != this) return;
            // A single load replaces every scene; an additive load keeps the previous scene's
            // loops and bindings.
            if (mode == LoadSceneMode.Single)
            {
                // Loops from the previous scene must not keep droning into the
                // new one.
                StopAllLoops();
                // A fresh scene means fresh widgets: forget the previous scene's
                // bound UI. Additive loads keep their own UI bound.
                _boundUi.Clear();
            }
            var sa = FindSceneAudio(scene.name);
            if (sa == null) return; // scene has no audio configured
            // LoadAudioConfig leaves a track that is already playing alone, so scenes sharing a
            // BGM carry on without a restart.
            LoadAudioConfig(sa.config);
            // Bind on a later frame, after the scene's widgets have run Start().
            if (sa.autoUiSounds) StartCoroutine(BindUiNextFrame(scene));
        }

        private System.Collections.IEnumerator BindUiNextFrame(Scene scene)
        {
            yield return null;
            // The scene may have been unloaded in the meantime.
            if (scene.IsValid() && scene.isLoaded)
                BindUiSounds(scene);
        }

        // Each widget gets its listener only once; destroyed widgets are skipped.
        private bool MarkBound(Object o) => o && _boundUi.Add(o.GetInstanceID());

        private void BindUiSounds(Scene scene)
        {
            // Filled into reused lists, which are cleared at the end so they hold no references to
            // destroyed objects.
            scene.GetRootGameObjects(_roots);
            foreach (var root in _roots)
            {
                // Buttons — include inactive ones, which stay bound and answer
                // from the frame they first appear. Bottom-tab buttons are
                // skipped here so they don't get a second, generic click listener.
                root.GetComponentsInChildren(true, _buttons);
                foreach (var b in _buttons)
                    if (MarkBound(b) && !b.GetComponentInParent<BottomTabController>(true))
                        b.onClick.AddListener(PlayClick);

                root.GetComponentsInChildren(true, _toggles);
                foreach (var t in _toggles)
                {
                    if (!MarkBound(t)) continue;
                    var go = t.gameObject;
                    // Captures the GameObject, not the toggle, for the selection check.
                    t.onValueChanged.AddListener(_ => { if (IsUserInput(go)) PlayClick(); });
                }

                root.GetComponentsInChildren(true, _dropdowns);
                foreach (var d in _dropdowns)
                    if (MarkBound(d))
                        d.onValueChanged.AddListener(_ => PlaySfx(SoundType.PanelOpen, 0.6f));

                root.GetComponentsInChildren(true, _sliders);
                foreach (var sl in _sliders)
                {
                    if (!MarkBound(sl)) continue;
                    var go = sl.gameObject;
                    sl.onValueChanged.AddListener(_ => OnSliderMoved(go));
                }

                // UI Toolkit projects — existing UIDocuments only; menus that
                // arrive with a later additive load must wire their own sounds.
                root.GetComponentsInChildren(true, _documents);
                foreach (var doc in _documents)
                    if (MarkBound(doc) && doc.rootVisualElement != null)
                        doc.rootVisualElement.Query<UnityEngine.UIElements.Button>().ForEach(AddClick);
            }
            _roots.Clear();
            _buttons.Clear();
            _toggles.Clear();
            _dropdowns.Clear();
            _sliders.Clear();
            _documents.Clear();
        }

        private void PlayClick() => PlaySfx(SoundType.Click);

        private void AddClick(UnityEngine.UIElements.Button button)
            => button.clicked += _playClick ?? (_playClick = PlayClick);

        // Only changes on the selected object count as user input; changes
        // made by code play nothing.
        private static bool IsUserInput(GameObject go)
        {
            var es = EventSystem.current;
            // No EventSystem means no user input, so nothing plays.
            return es != null && es.currentSelectedGameObject == go;
        }

        // The throttle counts real seconds, whatever the timescale.
        private void OnSliderMoved(GameObject go)
        {
            if (!IsUserInput(go)) return;
            // 0.06 s allows at most about 16 ticks per second while dragging.
            if (Time.unscaledTime - _lastTick < 0.06f) return;
            _lastTick = Time.unscaledTime;
            PlaySfx(SoundType.SliderTick, sliderTickVolume);
        }

        private float _lastTick;
        // Cached once so every UI Toolkit button shares one delegate.
        private System.Action _playClick;

        private readonly HashSet<int> _boundUi = new HashSet<int>();
        private readonly List<GameObject> _roots = new List<GameObject>(32);
        private readonly List<UnityEngine.UI.Button> _buttons = new List<UnityEngine.UI.Button>(64);
        private readonly List<UnityEngine.UI.Toggle> _toggles = new List<UnityEngine.UI.Toggle>(16);
        private readonly List<TMP_Dropdown> _dropdowns = new List<TMP_Dropdown>(16);
        private readonly List<UnityEngine.UI.Slider> _sliders = new List<UnityEngine.UI.Slider>(32);
        private readonly List<UIDocument> _documents = new List<UIDocument>(4);

        // ------------------------------------------------------------------
        // Looping SFX — one per SoundType so different loops overlap, with
        // natural overlap made seamless by the source's built-in looping.
        // Callers re-request a loop every frame they want it; a voice that
        // stops being requested for a short hold window fades to silence, so
        // "request every frame while active" needs no matching stop call.
        // ------------------------------------------------------------------

        private LoopVoice[] _voices;
        /// <summary>
        /// A voice keeps its target level for 0.15 s after the last request, which covers frame
        /// hitches between requests.
        /// </summary>
        private const float LoopHold = 0.15f;
        /// <summary>
        /// At 4 units/s a voice at full level fades out in 0.25 s; at loopVolume 0.8 with SFX at 1
        /// it takes 0.2 s.
        /// </summary>
        private const float LoopFade = 4f; // units/s — ~0.25s full fade

        public void PlayLoop(SoundType type, float pitch = 1f, float volumeScale = 1f)
        {
            int i = (int)type;
            // Sized from SoundTypes.Count on first use. The unsigned cast rejects negative enum
            // values in the same comparison.
            _voices ??= new LoopVoice[SoundTypes.Count];
            if ((uint)i >= (uint)_voices.Length) return;
            var voice = _voices[i];
            if (voice == null || !voice.active)
            {
                var clip = GetClip(type);
                if (!clip) return;
                if (voice == null) voice = _voices[i] = CreateVoice(type);
                voice.source.clip = clip;
                // Starts at 0 so Update fades the voice in instead of letting it pop.
                voice.source.volume = 0f;
                voice.source.Play();
                voice.active = true;
                _activeVoices.Add(voice);
            }
            voice.lastRequest = Time.unscaledTime;
            // Kept apart from the SFX level; Update multiplies by the current SFX volume each
            // frame, so slider moves affect running loops.
            voice.target = Mathf.Clamp01(volumeScale) * loopVolume;
            // Pitch is held to 0.3..3 whatever the caller passes.
            voice.source.pitch = Mathf.Clamp(pitch, 0.3f, 3f);
        }

        private LoopVoice CreateVoice(SoundType type)
        {
            var go = new GameObject("Loop " + type);
            go.transform.SetParent(transform, false);
            var source = go.AddComponent<AudioSource>();
            source.loop = true;
            source.playOnAwake = false;
            source.spatialBlend = 0f;
            // In Unity a lower number means higher priority and the default is 128, so loops are
            // culled after ordinary sources.
            source.priority = 64;
            // Shares the SFX mixer group so mixer settings apply to loops too.
            source.outputAudioMixerGroup = sfxSource.outputAudioMixerGroup;
            return new LoopVoice { type = type, source = source };
        }

        /// <summary>Ends a loop's hold window early (e.g. reset stops the car).</summary>
        public void StopLoop(SoundType type)
        {
            int i = (int)type;
            if (_voices != null && (uint)i < (uint)_voices.Length && _voices[i] != null)
                _voices[i].lastRequest = -1f;
        }

        /// <summary>Silences every loop at once — scene and game switches.</summary>
        public void StopAllLoops()
        {
            // Silence stops each voice at once, with no fade.
            for (int k = _activeVoices.Count - 1; k >= 0; k--)
                Silence(_activeVoices[k]);
            _activeVoices.Clear();
        }

        private static void Silence(LoopVoice voice)
        {
            voice.active = false;
            voice.lastRequest = -1f;
            voice.source.Stop();
            voice.source.volume = 0f;
        }

        private void Update()
        {
            // Only the voices that are audible; the slot array holds one entry
            // per enum member.
            int n = _activeVoices.Count;
            if (n == 0) return;
            float now = Time.unscaledTime;
            float step = LoopFade * Time.unscaledDeltaTime;
            float sfx = sfxSource.volume;
            bool muted = sfxSource.mute;
            // Walking backwards lets the swap-remove below drop an entry without skipping the next
            // one.
            for (int k = n - 1; k >= 0; k--)
            {
                var v = _activeVoices[k];
                var voice = v.source;
                float goal = now - v.lastRequest <= LoopHold ? v.target * sfx : 0f;
                // Mirrors the SFX source's mute, so muting SFX or master also mutes running loops;
                // written only when it differs.
                if (voice.mute != muted) voice.mute = muted;
                voice.volume = Mathf.MoveTowards(voice.volume, goal, step);
                // A voice leaves the active list only after the hold has ended and the level has
                // reached 0.
                if (goal <= 0f && voice.volume <= 0f)
                {
                    Silence(v);
                    // Swap with the last entry for constant-time removal; the order of voices does
                    // not matter.
                    _activeVoices[k] = _activeVoices[_activeVoices.Count - 1];
                    _activeVoices.RemoveAt(_activeVoices.Count - 1);
                }
            }
        }

        // Voices the update loop visits: started on the first request, removed
        // again when the hold window has ended and the fade has finished.
        private readonly List<LoopVoice> _activeVoices = new List<LoopVoice>(8);

        private sealed class LoopVoice
        {
            public SoundType type;
            public AudioSource source;
            public float lastRequest;
            public float target;
            public bool active;
        }

        private void OnDestroy()
        {
            if (Instance == this)
                SceneManager.sceneLoaded -= OnSceneLoaded;
        }
    }
}
