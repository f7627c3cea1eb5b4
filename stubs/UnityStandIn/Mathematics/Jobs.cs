// Stand-in for the Unity.Jobs and UnityEngine.Jobs packages: a scheduled job runs at once on the calling
// thread (the work is really done), so every JobHandle is already complete.
using UnityEngine;

namespace Unity.Jobs
{
    public interface IJob { void Execute(); }
    public interface IJobParallelFor { void Execute(int index); }

    public struct JobHandle
    {
        public bool IsCompleted => true;
        public void Complete() { }
        public static void ScheduleBatchedJobs() { }
    }

    public static class IJobExtensions
    {
        public static JobHandle Schedule<T>(this T jobData, JobHandle dependsOn = default) where T : struct, IJob { jobData.Execute(); return default; }
        public static void Run<T>(this T jobData) where T : struct, IJob => jobData.Execute();
    }

    public static class IJobParallelForExtensions
    {
        /// <summary>
        /// innerloopBatchCount is ignored and indices run in ascending order, one after another,
        /// whereas Unity spreads batches over worker threads in no set order.
        /// </summary>
        public static JobHandle Schedule<T>(this T jobData, int arrayLength, int innerloopBatchCount, JobHandle dependsOn = default) where T : struct, IJobParallelFor
        {
            for (int i = 0; i < arrayLength; i++) jobData.Execute(i);
            return default;
        }
        public static void Run<T>(this T jobData, int arrayLength) where T : struct, IJobParallelFor
        {
            for (int i = 0; i < arrayLength; i++) jobData.Execute(i);
        }
    }
}

namespace UnityEngine.Jobs
{
    using Unity.Jobs;

    // A transform as a job sees it: reads and writes go to the Transform itself.
    public struct TransformAccess
    {
        private readonly Transform _t;
        internal TransformAccess(Transform t) { _t = t; }
        public bool isValid => _t != null;
        public Vector3 position { get => _t.position; set => _t.position = value; }
        public Quaternion rotation { get => _t.rotation; set => _t.rotation = value; }
        public Vector3 localPosition { get => _t.localPosition; set => _t.localPosition = value; }
        public Quaternion localRotation { get => _t.localRotation; set => _t.localRotation = value; }
        public Vector3 localScale { get => _t.localScale; set => _t.localScale = value; }
    }

    public struct TransformAccessArray : System.IDisposable
    {
        private Transform[] _transforms;
        public TransformAccessArray(Transform[] transforms, int desiredJobCount = -1) { _transforms = (Transform[])transforms.Clone(); }
        public bool isCreated => _transforms != null;
        public int length => _transforms?.Length ?? 0;
        public Transform this[int index] { get => _transforms[index]; set => _transforms[index] = value; }
        public void Dispose() { _transforms = null; }
    }

    public interface IJobParallelForTransform { void Execute(int index, TransformAccess transform); }

    public static class IJobParallelForTransformExtensions
    {
        /// <summary>
        /// desiredJobCount has no effect and indices run in ascending order; Unity shares the
        /// transforms out among worker threads.
        /// </summary>
        public static JobHandle Schedule<T>(this T jobData, TransformAccessArray transforms, JobHandle dependsOn = default) where T : struct, IJobParallelForTransform
        {
            for (int i = 0; i < transforms.length; i++)
                if (transforms[i] != null) jobData.Execute(i, new TransformAccess(transforms[i]));
            return default;
        }
    }
}
