// Stand-in for post-processing v2's parameter types (the package is absent): each parameter keeps its value and reads as it.
using System;

namespace UnityEngine.Rendering.PostProcessing
{
    /// <summary>Base of every effect parameter.</summary>
    [Serializable]
    public abstract class ParameterOverride
    {
    }

    /// <summary>A parameter holding a value of T; it converts to T where T is expected.</summary>
    [Serializable]
    public class ParameterOverride<T> : ParameterOverride
    {
        public T value;

        public static implicit operator T(ParameterOverride<T> prop)
        {
            return prop.value;
        }
    }

    [Serializable]
    public sealed class FloatParameter : ParameterOverride<float>
    {
    }

    [Serializable]
    public sealed class TextureParameter : ParameterOverride<Texture>
    {
    }
}
