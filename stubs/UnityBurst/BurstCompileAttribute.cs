// Stand-in for Unity.Burst.BurstCompileAttribute (Unity is not available here): jobs run as plain C#, so the
// attribute only marks them.
using System;

namespace Unity.Burst
{
    [AttributeUsage(AttributeTargets.Struct)]
    public sealed class BurstCompileAttribute : Attribute
    {
        public bool CompileSynchronously { get; set; }
    }
}
