// Stand-in for Unity's script attributes (UnityEngine); written for this project, not Unity's code.
using System;

namespace UnityEngine
{
    /// <summary>Makes a private field serialized: copied by Instantiate and filled by prefab layouts.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }
}
