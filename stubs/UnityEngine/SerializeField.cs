// Part of the Unity engine stand-in: UnityEngine.SerializeField. A non-public field that carries it
// is copied by Object.Instantiate, as a public field is.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }
}
