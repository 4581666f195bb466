// Stand-in for Unity's Post Processing Stack v1 inspector attribute (UnityEngine.PostProcessing.MinAttribute).
using System;

namespace UnityEngine.PostProcessing
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class MinAttribute : Attribute
    {
        public MinAttribute(float min) { }
    }
}
