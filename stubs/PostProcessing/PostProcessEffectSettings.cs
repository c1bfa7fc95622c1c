// Stand-in for post-processing v2's PostProcessEffectSettings (the package is absent): the asset that holds an effect's parameters.
using System;

namespace UnityEngine.Rendering.PostProcessing
{
    /// <summary>Subclasses declare their parameters as public fields; the values are kept, nothing is drawn.</summary>
    [Serializable]
    public class PostProcessEffectSettings : ScriptableObject
    {
    }
}
