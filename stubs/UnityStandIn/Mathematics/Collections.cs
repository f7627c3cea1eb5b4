// Stand-in for the Unity.Collections package: NativeArray<T> backed by a managed array, Allocator and
// the [ReadOnly] job attributes.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Collections
{
    public enum Allocator { Invalid, None, Temp, TempJob, Persistent }
    public enum NativeArrayOptions { UninitializedMemory, ClearMemory }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Parameter)]
    public sealed class ReadOnlyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class NativeDisableParallelForRestrictionAttribute : Attribute { }

    public struct NativeArray<T> : IDisposable, IEnumerable<T> where T : struct
    {
        internal T[] m_Buffer;

        /// <summary>
        /// Allocator and options are ignored: memory is always zeroed, and Allocator.Invalid or
        /// None does not throw as in Unity.
        /// </summary>
        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
        {
            if (length < 0) throw new ArgumentOutOfRangeException(nameof(length), "Length must be >= 0");
            m_Buffer = new T[length];
        }
        public NativeArray(T[] array, Allocator allocator)
        {
            if (array == null) throw new ArgumentNullException(nameof(array));
            m_Buffer = (T[])array.Clone();
        }

        /// <summary>Not Unity's: an array that shares the given buffer (e.g. a texture's pixels).</summary>
        internal static NativeArray<T> View(T[] buffer) => new NativeArray<T> { m_Buffer = buffer };

        public bool IsCreated => m_Buffer != null;
        public int Length => Buffer.Length;
        public T this[int index] { get => Buffer[index]; set => Buffer[index] = value; }
        private T[] Buffer => m_Buffer ?? throw new ObjectDisposedException("The NativeArray has been deallocated.");

        public void Dispose() { if (m_Buffer == null) throw new ObjectDisposedException("The NativeArray has been deallocated."); m_Buffer = null; }
        public T[] ToArray() => (T[])Buffer.Clone();
        /// <summary>
        /// Unity requires equal lengths; here a longer array passes, here and in CopyTo, and only
        /// Length items move.
        /// </summary>
        public void CopyFrom(T[] array) => Array.Copy(array, Buffer, Length);
        public void CopyTo(T[] array) => Array.Copy(Buffer, array, Length);

        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)Buffer).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Unity.Collections.LowLevel.Unsafe
{
    // Nothing of this namespace is called; scripts name it in a using directive.
    internal static class NamespaceMarker { }
}
