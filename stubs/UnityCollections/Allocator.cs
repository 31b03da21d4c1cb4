// Stand-in for Unity.Collections' Allocator and job field attributes (Unity is not available here): managed memory
// needs no allocator, and the attributes only mark fields.
using System;

namespace Unity.Collections
{
    public enum Allocator
    {
        Temp,
        TempJob,
        Persistent
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ReadOnlyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class WriteOnlyAttribute : Attribute
    {
    }
}
