/*
 * Serializable override parameter that holds a BlurEffect.Mode, so post-processing profiles can
 * set and override the blur mode.
 */
using System;

namespace UnityEngine.Rendering.PostProcessing
{
    [Serializable]
    public sealed class BlurModeParameter : ParameterOverride<BlurEffect.Mode> { }

}
