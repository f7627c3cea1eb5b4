/*
 * Plays four one-shot sound effects through a single AudioSource that survives scene loads. Awake
 * makes the first instance the shared Instance and destroys any later copy, so the static Pop,
 * Whoosh, Error and Success helpers always reach one object. Those helpers do nothing while no
 * instance exists. Every sound goes through Play, which sets the source pitch and plays the clip
 * at sfxVolume.
 */
using UnityEngine;

namespace DalnoTo
{
    /// <summary>
    /// Game-wide audio: UI pop, electron whoosh, error, success.
    /// Singleton.
    /// </summary>
    [RequireComponent(typeof(AudioSource))]
    public class AudioManager : MonoBehaviour
    {
        public static AudioManager Instance { get; private set; }

        [Header("Clips — assign in Inspector (কোড দিয়ে নয়)")]
        [Tooltip("প্রোটন/নিউট্রন বসানোর সময় — solid 'pop'")]
        [SerializeField] private AudioClip popClip;
        [Tooltip("ইলেকট্রন লাফ দেওয়ার সময় — sci-fi 'whoosh'")]
        [SerializeField] private AudioClip whooshClip;
        [Tooltip("ভুল মুভ / বাউন্স ব্যাক")]
        [SerializeField] private AudioClip errorClip;
        [Tooltip("পরমাণু ব্যালেন্স / মৌল সম্পূর্ণ")]
        [SerializeField] private AudioClip successClip;

        [Header("Volume")]
        [Range(0f, 1f)]
        [SerializeField] private float sfxVolume = 0.9f;

        private AudioSource _source;

        private void Awake()
        {
            // A second manager, such as one placed in a scene loaded later, removes its whole
            // GameObject and returns before it can overwrite Instance or the source.
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
            DontDestroyOnLoad(gameObject);

            _source = GetComponent<AudioSource>();
            // Clips play only on request through PlayOneShot, never automatically when the object
            // starts.
            _source.playOnAwake = false;
        }

        private void Play(AudioClip clip, float pitch = 1f)
        {
            // A clip that was never assigned, or a source that Awake never set, makes the call
            // silent rather than an error.
            if (clip == null || _source == null)
            {
                return;
            }

            // The pitch stays set on the source until the next Play call, so PlayError and
            // PlaySuccess pass the default of 1 to reset it.
            _source.pitch = pitch;
            _source.PlayOneShot(clip, sfxVolume);
        }

        /// <summary>আলতো 'pop' — proton বা neutron সফলভাবে বসার পর।</summary>
        public void PlayPop()
        {
            // Each pop gets a random pitch between 0.96 and 1.06, so repeated pops sound slightly
            // different.
            Play(popClip, UnityEngine.Random.Range(0.96f, 1.06f));
        }

        /// <summary>হালকা sci-fi 'whoosh' — electron অরবিট বদলানোর সময়।</summary>
        public void PlayWhoosh()
        {
            Play(whooshClip, UnityEngine.Random.Range(0.98f, 1.04f));
        }

        /// <summary>নরম 'error' — invalid move, bounce back।</summary>
        public void PlayError()
        {
            Play(errorClip);
        }

        /// <summary>ঝলমলে success — atom সম্পূর্ণ হওয়ার পর।</summary>
        public void PlaySuccess()
        {
            Play(successClip);
        }

        // --- Static helpers for quick calls from any script ---

        public static void Pop()
        {
            if (Instance != null)
            {
                Instance.PlayPop();
            }
        }

        public static void Whoosh()
        {
            if (Instance != null)
            {
                Instance.PlayWhoosh();
            }
        }

        public static void Error()
        {
            if (Instance != null)
            {
                Instance.PlayError();
            }
        }

        public static void Success()
        {
            if (Instance != null)
            {
                Instance.PlaySuccess();
            }
        }
    }
}
