// Stand-in for UnityEngine.SerializeField (Unity engine, not available here): marks a non-public field as serialized.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }
}
