using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Greetings
{
    /// <summary>
    /// The entry point: the login screen calls <see cref="Queue"/> once with the
    /// chapter it is about to open, and the toast plays once that scene has
    /// loaded.
    /// </summary>
    public static class LoginGreeting
    {
        // Resources path the prefab sits at; it is loaded per greeting.
        public const string PrefabPath = "Greetings/GreetingToast";

        static string _scene;
        static string _name;
        /// <summary>
        /// Passed to the toast as its teacher flag.
        /// </summary>
        static bool _formal;

        /// <summary>True while a queued greeting has not yet finished, from
        /// <see cref="Queue"/> through the toast's last frame. Cleared from the
        /// toast's completion callback, or when the greeting is dropped.</summary>
        public static bool IsBusy { get; private set; }

        /// <param name="sceneName">The chapter scene the login is about to load,
        /// as given to <c>LoadSceneAsync</c> — with or without its path, since
        /// Unity reports the bare name back.</param>
        public static void Queue(string sceneName, string displayName, bool formal)
        {
            // Compared against Scene.name, which is the bare name. "Chapters/Bio.unity" and "Bio"
            // both become "Bio".
            _scene = Path.GetFileNameWithoutExtension(sceneName);
            _name = displayName;
            _formal = formal;
            IsBusy = true;

            // Removing first keeps repeated Queue calls from subscribing twice. The latest call's
            // scene and name win.
            SceneManager.sceneLoaded -= OnSceneLoaded;
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // Handles exactly one load, whichever scene it turns out to be.
            SceneManager.sceneLoaded -= OnSceneLoaded;

            // A load that reaches some other scene is not the chapter arriving,
            // so the greeting is dropped rather than deferred.
            if (scene.name != _scene)
            {
                IsBusy = false;
                return;
            }

            var prefab = Resources.Load<GreetingToast>(PrefabPath);
            if (prefab == null)
            {
                Debug.LogWarning($"[LoginGreeting] No toast prefab at Resources/{PrefabPath}.");
                IsBusy = false;
                return;
            }

            GreetingToast toast = Object.Instantiate(prefab);

            // Ties the toast to the chapter scene, so it goes away with it and
            // its completion callback still releases IsBusy.
            SceneManager.MoveGameObjectToScene(toast.gameObject, scene);

            // This callback is the only path that clears IsBusy once a toast exists. The toast
            // invokes it from OnDestroy, whether it fades out or its scene unloads.
            toast.Play(_name, _formal, () => IsBusy = false);
        }

        // Resets the statics at the start of each play session, so nothing
        // carries over when domain reload is disabled.
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ResetStatics()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
            IsBusy = false;
            _name = null;
            _scene = null;
        }
    }
}
