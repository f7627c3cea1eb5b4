// Stand-in for the Addressables package (UnityEngine.AddressableAssets, UnityEngine.ResourceManagement.*).
// No content catalog or remote bundle exists here: everything counts as local (download size 0), and a
// scene load goes through the stand-in's SceneManager.LoadSceneAsync, the scene named by the key's file name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None, Succeeded, Failed }

    public struct DownloadStatus
    {
        public long TotalBytes;
        public long DownloadedBytes;
        public bool IsDone;
        public float Percent => TotalBytes > 0 ? (float)DownloadedBytes / TotalBytes : IsDone ? 1f : 0f;
    }

    // The state behind handles: one operation, finished once.
    internal sealed class Operation
    {
        private readonly TaskCompletionSource<object> _tcs = new TaskCompletionSource<object>();
        public object Result;
        public AsyncOperationStatus Status;
        public Exception Exception;
        public bool Done, Released;
        public Func<float> Progress;
        public event Action Completed;
        public Task<object> Task => _tcs.Task;

        public void Finish(object result, Exception error = null)
        {
            if (Done) return;
            Result = result;
            Exception = error;
            Status = error == null ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed;
            Done = true;
            _tcs.TrySetResult(result);
            var handlers = Completed;
            Completed = null;
            if (handlers != null) UnityStandIn.Engine.Guard(handlers);
        }
        public void OnCompleted(Action a) { if (Done) UnityStandIn.Engine.Guard(a); else Completed += a; }
    }

    public struct AsyncOperationHandle : IEnumerator
    {
        internal readonly Operation op;
        internal AsyncOperationHandle(Operation op) { this.op = op; }

        public bool IsValid() => op != null && !op.Released;
        public bool IsDone => Op.Done;
        public AsyncOperationStatus Status => Op.Status;
        public object Result => Op.Result;
        public Exception OperationException => Op.Exception;
        public float PercentComplete => Op.Done ? 1f : Op.Progress?.Invoke() ?? 0f;
        public Task Task => Op.Task;
        public DownloadStatus GetDownloadStatus() => new DownloadStatus { IsDone = Op.Done };
        /// <summary>
        /// Returns the current result without waiting in this stub, so an unfinished scene load
        /// gives null, whereas Addressables blocks until the operation completes.
        /// </summary>
        public object WaitForCompletion() => Op.Result;
        public event Action<AsyncOperationHandle> Completed
        {
            add { var h = this; Op.OnCompleted(() => value(h)); }
            // Removing a handler does nothing in this stub, unlike Addressables, where it
            // unsubscribes the handler.
            remove { }
        }
        private Operation Op => IsValid() ? op : throw new Exception("Attempting to use an invalid operation handle");

        bool IEnumerator.MoveNext() => !Op.Done;
        void IEnumerator.Reset() { }
        object IEnumerator.Current => null;
    }

    public struct AsyncOperationHandle<TObject> : IEnumerator
    {
        internal readonly Operation op;
        internal AsyncOperationHandle(Operation op) { this.op = op; }

        public bool IsValid() => op != null && !op.Released;
        public bool IsDone => Op.Done;
        public AsyncOperationStatus Status => Op.Status;
        public TObject Result => Op.Result is TObject t ? t : default;
        public Exception OperationException => Op.Exception;
        public float PercentComplete => Op.Done ? 1f : Op.Progress?.Invoke() ?? 0f;
        public Task<TObject> Task { get { var o = Op; return o.Task.ContinueWith(t => o.Result is TObject r ? r : default, TaskContinuationOptions.ExecuteSynchronously); } }
        public DownloadStatus GetDownloadStatus() => new DownloadStatus { IsDone = Op.Done };
        /// <summary>
        /// As with the untyped handle, nothing waits here: an unfinished operation gives default
        /// instead of blocking until done.
        /// </summary>
        public TObject WaitForCompletion() => Result;
        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add { var h = this; Op.OnCompleted(() => value(h)); }
            remove { }
        }
        private Operation Op => IsValid() ? op : throw new Exception("Attempting to use an invalid operation handle");

        public static implicit operator AsyncOperationHandle(AsyncOperationHandle<TObject> h) => new AsyncOperationHandle(h.op);

        bool IEnumerator.MoveNext() => !Op.Done;
        void IEnumerator.Reset() { }
        object IEnumerator.Current => null;
    }
}

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    public struct SceneInstance
    {
        internal AsyncOperation load;
        internal string name;
        public Scene Scene => SceneManager.GetSceneByName(name);
        // Lets a scene loaded with activateOnLoad false become active.
        public AsyncOperation ActivateAsync()
        {
            if (load != null) load.allowSceneActivation = true;
            return load;
        }
    }
}

namespace UnityEngine.AddressableAssets
{
    [Serializable]
    public class AssetReference
    {
        [SerializeField] private string m_AssetGUID = "";
        public AssetReference() { }
        public AssetReference(string guid) { m_AssetGUID = guid; }
        public string AssetGUID => m_AssetGUID;
        public virtual object RuntimeKey => m_AssetGUID ?? "";
        public virtual bool RuntimeKeyIsValid() => !string.IsNullOrEmpty(m_AssetGUID);
        public override string ToString() => "[" + m_AssetGUID + "]";
    }

    public static class Addressables
    {
        private static AsyncOperationHandle<T> Done<T>(T result)
        {
            var op = new Operation();
            op.Finish(result);
            return new AsyncOperationHandle<T>(op);
        }

        public static AsyncOperationHandle InitializeAsync(bool autoReleaseHandle = true) => Done<object>(null);
        /// <summary>
        /// Always reports 0 bytes in this stub, unlike Addressables, which returns the size of the
        /// remote bundles the key still has to download.
        /// </summary>
        public static AsyncOperationHandle<long> GetDownloadSizeAsync(object key) => Done(0L);
        public static AsyncOperationHandle DownloadDependenciesAsync(object key, bool autoReleaseHandle = false) => Done<object>(null);

        public static AsyncOperationHandle<SceneInstance> LoadSceneAsync(object key, LoadSceneMode loadMode = LoadSceneMode.Single, bool activateOnLoad = true, int priority = 100)
        {
            var name = System.IO.Path.GetFileNameWithoutExtension(KeyOf(key));
            var load = SceneManager.LoadSceneAsync(name, loadMode);
            var instance = new SceneInstance { load = load, name = name };
            var op = new Operation { Progress = () => load.progress };
            // With activateOnLoad false the handle finishes at once in this stub, before the scene
            // has loaded. Addressables completes it only when the scene is loaded and waiting for
            // ActivateAsync.
            if (activateOnLoad) load.completed += _ => op.Finish(instance);
            else { load.allowSceneActivation = false; op.Finish(instance); }
            return new AsyncOperationHandle<SceneInstance>(op);
        }

        public static AsyncOperationHandle<SceneInstance> UnloadSceneAsync(SceneInstance scene, bool autoReleaseHandle = true)
        {
            var op = new Operation();
            var unload = SceneManager.UnloadSceneAsync(scene.Scene);
            if (unload == null) op.Finish(scene, new ArgumentException("Scene " + scene.name + " is not loaded"));
            else unload.completed += _ => op.Finish(scene);
            return new AsyncOperationHandle<SceneInstance>(op);
        }
        public static AsyncOperationHandle<SceneInstance> UnloadSceneAsync(AsyncOperationHandle<SceneInstance> handle, bool autoReleaseHandle = true)
        {
            var result = UnloadSceneAsync(handle.Result, autoReleaseHandle);
            if (autoReleaseHandle) Release(handle);
            return result;
        }

        /// <summary>
        /// Only marks the handle invalid in this stub. Addressables also decrements the reference
        /// count and releases the asset once nothing holds it.
        /// </summary>
        public static void Release(AsyncOperationHandle handle) { if (handle.op != null) handle.op.Released = true; }
        public static void Release<TObject>(AsyncOperationHandle<TObject> handle) { if (handle.op != null) handle.op.Released = true; }

        private static string KeyOf(object key) => key is AssetReference r ? r.RuntimeKey?.ToString() ?? "" : key?.ToString() ?? "";
    }
}
