// Stand-in for the Unity.Burst package: the [BurstCompile] attribute (code runs as plain C# here).
using System;

namespace Unity.Burst
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Assembly)]
    public sealed class BurstCompileAttribute : Attribute
    {
        public bool CompileSynchronously { get; set; }
    }
}

namespace Unity.Burst.Intrinsics
{
    // Nothing of this namespace is called; a script names it in a using directive.
    internal static class NamespaceMarker { }
}
