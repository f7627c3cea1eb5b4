/*
 * Drives a set of registered AutonomousMover objects from one hidden manager. Each frame it moves
 * them in a single job over their transforms, and for those that allow it, it draws their meshes
 * itself in instanced batches. Register and Unregister only change the mover list and set a dirty
 * flag. The next LateUpdate then rebuilds the native job data, the transform array and the draw
 * batches before it schedules the job. After the job completes, SubmitDrawCalls reads the updated
 * transforms and issues the batched draws.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Jobs;
using UnityEngine.Rendering;

namespace Utilities
{
    /// <summary>
    /// Lazily created singleton. All static entry points act on _instance, which EnsureInstance
    /// creates on the first Register.
    /// </summary>
    public sealed class AutonomousMoverSystem : MonoBehaviour
    {
        /// <summary>
        /// Graphics.DrawMeshInstanced accepts at most 1023 instances per call, so larger batches
        /// are split into chunks of this size.
        /// </summary>
        private const int INSTANCE_LIMIT = 1023;

        private static AutonomousMoverSystem _instance;

        /// <summary>
        /// Holds the per-mover job data, in the same order as _transforms and _dataMovers. Index i
        /// of each refers to the same mover.
        /// </summary>
        private NativeArray<MoverData> _data;
        private TransformAccessArray _transforms;
        /// <summary>
        /// Set by Register and Unregister so that the next LateUpdate rebuilds everything once,
        /// however many changes came in during the frame.
        /// </summary>
        private bool _dirty;
        private AutonomousMover[] _dataMovers = System.Array.Empty<AutonomousMover>();

        /// <summary>
        /// SubsystemRegistration runs before the first scene loads. Clearing the static here keeps
        /// a stale instance from carrying over between play sessions when domain reload is off.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ResetStatics() {
            _instance = null;
        }
        
        /// <summary>
        /// Adding the same mover twice is ignored. List.Contains is a linear search over all
        /// registered movers.
        /// </summary>
        public static void Register(AutonomousMover mover)
        {
            EnsureInstance();
            if (_instance._movers.Contains(mover)) return;

            // The renderer is hidden right away, so the mover does not draw itself before the next
            // Rebuild adds it to a batch.
            if (!mover.UseDirectRendering && CanUseInstancing(mover))
            {
                var mr = mover.GetComponent<MeshRenderer>();
                if (mr != null)
                {
                    mr.enabled = false;
                    _instance._renderersTakenOver.Add(mover);
                }
            }

            _instance._movers.Add(mover);
            _instance._dirty = true;
        }

        /// <summary>
        /// Does nothing if no system exists yet or if the mover was never registered. A renderer
        /// this system hid is re-enabled so the mover draws itself again.
        /// </summary>
        public static void Unregister(AutonomousMover mover)
        {
            if (_instance == null) return;
            if (!_instance._movers.Remove(mover)) return;

            if (_instance._renderersTakenOver.Remove(mover))
            {
                var mr = mover.GetComponent<MeshRenderer>();
                if (mr != null) mr.enabled = true;
            }

            _instance._dirty = true;
        }

        /// <summary>
        /// Rebuild must run first. The job and the draw batches index _data and _movers by the
        /// positions fixed in Rebuild.
        /// </summary>
        private void LateUpdate()
        {
            if (_dirty) Rebuild();

            if (!_data.IsCreated || _data.Length == 0) return;

            var job = new AutonomousMoveJob
            {
                Data = _data,
                DeltaTime = Time.deltaTime,
            };

            // IJobParallelForTransform gives job index i the transform at index i of _transforms,
            // which matches _data[i].
            JobHandle handle = job.Schedule(_transforms);
            // Completing at once makes the transforms final before SubmitDrawCalls reads
            // localToWorldMatrix in the same frame.
            handle.Complete();

            SubmitDrawCalls();
        }

        private void SubmitDrawCalls()
        {
            foreach (var batch in _batches)
            {
                int count = batch.movers.Count;
                if (count == 0) continue;

                // The array only grows and is reused across frames. Its length can be larger than
                // count, so count is always passed to the draw call.
                if (batch.matrices.Length < count)
                    batch.matrices = new Matrix4x4[count];

                // batch.movers stores indices into _movers that Rebuild recorded. They stay valid
                // because any change to the list triggers a Rebuild before this runs.
                for (int i = 0; i < count; i++)
                    batch.matrices[i] = _movers[batch.movers[i]].transform.localToWorldMatrix;

                // Each submesh is drawn with the material at the same index in the renderer's
                // shared materials.
                for (int sub = 0; sub < batch.materials.Length; sub++)
                {
                    var mat = batch.materials[sub];
                    if (mat == null) continue;

                    if (count <= INSTANCE_LIMIT)
                    {
                        Graphics.DrawMeshInstanced(batch.mesh, sub, mat, batch.matrices, count, castShadows: batch.shadowMode, receiveShadows: batch.receiveShadows, layer: batch.layer);
                    }
                    else
                    {
                        // With count 2500, the loop issues chunks of 1023, 1023 and 454 instances,
                        // each copied to the front of _chunkBuffer.
                        for (int offset = 0; offset < count; offset += INSTANCE_LIMIT)
                        {
                            int chunk = Mathf.Min(INSTANCE_LIMIT, count - offset);
                            System.Array.Copy(batch.matrices, offset, _chunkBuffer, 0, chunk);
                            Graphics.DrawMeshInstanced(batch.mesh, sub, mat, _chunkBuffer, chunk, castShadows: batch.shadowMode, receiveShadows: batch.receiveShadows, layer: batch.layer);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recreates the native arrays and draw batches from the current _movers. It keeps each
        /// surviving mover's timeProgress, so a mover's motion continues across the rebuild.
        /// </summary>
        private void Rebuild()
        {
            _dirty = false;

            var savedTimeProgress = new System.Collections.Generic.Dictionary<AutonomousMover, float>(_movers.Count);
            if (_data.IsCreated)
            {
                // Read through the mover order _data was built with, because _movers has already
                // changed since then.
                int limit = math.min(_dataMovers.Length, _data.Length);
                for (int i = 0; i < limit; i++)
                    savedTimeProgress[_dataMovers[i]] = _data[i].timeProgress;
                _data.Dispose();
            }
            if (_transforms.isCreated) _transforms.Dispose();
            _batches.Clear();
            _batchIndex.Clear();
            // Cleared and then filled again below, so only movers that are actually batched this
            // time keep a hidden renderer.
            _renderersTakenOver.Clear();

            int count = _movers.Count;
            // With no movers, _data stays disposed and LateUpdate returns on its IsCreated check.
            if (count == 0) return;

            var transformArray = new Transform[count];
            _data = new NativeArray<MoverData>(count, Allocator.Persistent);
            _dataMovers = _movers.ToArray();

            for (int i = 0; i < count; i++)
            {
                var mover = _movers[i];
                transformArray[i] = mover.transform;

                var jobData = mover.BuildJobData();
                // New movers keep the timeProgress from BuildJobData. Movers that were already
                // registered get their saved value back.
                if (savedTimeProgress.TryGetValue(mover, out var tp)) jobData.timeProgress = tp;
                _data[i] = jobData;

                // Direct-rendering movers are moved by the job but are never put in a batch.
                if (mover.UseDirectRendering) continue;

                var mf = mover.GetComponent<MeshFilter>();
                var mr = mover.GetComponent<MeshRenderer>();
                if (mf == null || mf.sharedMesh == null || mr == null) continue;

                // A renderer with any null or non-instancing material is left to draw itself and
                // is not batched.
                if (!AllMaterialsSupportInstancing(mr))
                {
                    mr.enabled = true;
                    continue;
                }

                mr.enabled = false;
                _renderersTakenOver.Add(mover);

                // Movers that share a mesh and the same material list in the same order share one
                // batch. For example, mesh ID 10 with materials 20 and null gives the key
                // "10_20_0".
                string key = GetBatchKey(mf.sharedMesh, mr.sharedMaterials);
                if (!_batchIndex.TryGetValue(key, out int idx))
                {
                    idx = _batches.Count;
                    _batchIndex[key] = idx;
                    // Layer and shadow settings come from the first mover that creates the batch,
                    // and every later mover with the same key is drawn with them.
                    _batches.Add(new DrawBatch
                    {
                        mesh           = mf.sharedMesh,
                        materials      = mr.sharedMaterials,
                        layer          = mover.gameObject.layer,
                        shadowMode     = mr.shadowCastingMode,
                        receiveShadows = mr.receiveShadows,
                    });
                }
                _batches[idx].movers.Add(i);
            }

            _transforms = new TransformAccessArray(transformArray);
        }

        /// <summary>
        /// Releases the persistent native allocations and clears the singleton only if it still
        /// points at this object.
        /// </summary>
        private void OnDestroy()
        {
            if (_data.IsCreated) _data.Dispose();
            if (_transforms.isCreated) _transforms.Dispose();
            _renderersTakenOver.Clear();
            if (_instance == this) _instance = null;
        }

        /// <summary>
        /// The system's GameObject is hidden, not saved and kept across scene loads, so registered
        /// movers keep being driven after a scene change.
        /// </summary>
        private static void EnsureInstance()
        {
            if (_instance != null) return;

            var go = new GameObject("[AutonomousMoverSystem]") { hideFlags = HideFlags.HideAndDontSave };
            DontDestroyOnLoad(go);
            _instance = go.AddComponent<AutonomousMoverSystem>();
        }

        private static bool CanUseInstancing(AutonomousMover mover)
        {
            var mr = mover.GetComponent<MeshRenderer>();
            return mr != null && AllMaterialsSupportInstancing(mr);
        }

        /// <summary>
        /// Returns true for a renderer with no materials, because the loop never runs.
        /// </summary>
        private static bool AllMaterialsSupportInstancing(MeshRenderer mr)
        {
            foreach (var mat in mr.sharedMaterials)
                if (mat == null || !mat.enableInstancing) return false;
            return true;
        }

        private static string GetBatchKey(Mesh mesh, Material[] mats)
        {
            var sb = new System.Text.StringBuilder(32);
            sb.Append(mesh.GetInstanceID());
            if (mats != null)
                foreach (var m in mats)
                    sb.Append('_').Append(m != null ? m.GetInstanceID() : 0);
            return sb.ToString();
        }

        /// <summary>
        /// Per mesh and material combination, the list of mover indices to draw together plus a
        /// reusable matrix buffer.
        /// </summary>
        private sealed class DrawBatch
        {
            public Mesh                     mesh;
            public Material[]               materials;
            public int                      layer;
            public ShadowCastingMode        shadowMode;
            public bool                     receiveShadows;
            public readonly System.Collections.Generic.List<int> movers = new System.Collections.Generic.List<int>();
            public Matrix4x4[]              matrices = System.Array.Empty<Matrix4x4>();
        }

        private readonly System.Collections.Generic.List<AutonomousMover> _movers = new System.Collections.Generic.List<AutonomousMover>(256);
        private readonly System.Collections.Generic.HashSet<AutonomousMover> _renderersTakenOver = new System.Collections.Generic.HashSet<AutonomousMover>();
        private readonly System.Collections.Generic.List<DrawBatch> _batches = new System.Collections.Generic.List<DrawBatch>();
        private readonly System.Collections.Generic.Dictionary<string, int> _batchIndex = new System.Collections.Generic.Dictionary<string, int>();
        /// <summary>
        /// Static and shared by every batch and submesh. This works because each chunk is copied in
        /// and drawn before the next one.
        /// </summary>
        private static readonly Matrix4x4[] _chunkBuffer = new Matrix4x4[INSTANCE_LIMIT];
    }
}
