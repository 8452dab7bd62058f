// Stand-in for Sirenix.Serialization.OdinSerializeAttribute (Odin Serializer): marks a field that
// Odin serializes although Unity cannot (a 2D array, say); the Serializer stand-in honours it.
using System;

namespace Sirenix.Serialization
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class OdinSerializeAttribute : Attribute
    {
    }
}
