/*
 * Adds a blur to the post-processing stack, run before the stack's own effects. The settings class
 * holds a mode and a radius. The renderer finds the hidden blur shader once in Init. Each frame it
 * writes the radius into the sheet and blits with one or two shader passes, chosen by the mode.
 */
using System;

namespace UnityEngine.Rendering.PostProcessing
{
    /// <summary>
    /// Blurs the frame before the stack: horizontally, vertically or both, over the given radius.
    /// </summary>
    [Serializable]
    [PostProcess(typeof(BlurEffectRenderer), PostProcessEvent.BeforeStack, "Unity/Blur")]
    public sealed class BlurEffect : PostProcessEffectSettings
    {
        public enum Mode
        {
            Horizontal,
            Vertical,
            Both,
        }

        public BlurModeParameter mode = new BlurModeParameter { value = Mode.Both };

        public FloatParameter radius = new FloatParameter { value = 1.0f };
    }

    public sealed class BlurEffectRenderer : PostProcessEffectRenderer<BlurEffect>
    {
        /// <summary>
        /// The property id is cached once, so Render sets _Radius without a string lookup each
        /// frame.
        /// </summary>
        static readonly int Radius = Shader.PropertyToID("_Radius");

        private Shader m_blurShader;

        public override void Init()
        {
            base.Init();

            m_blurShader = Shader.Find("Hidden/Blur");
        }

        public override void Render(PostProcessRenderContext context)
        {
            var cmd = context.command;
            cmd.BeginSample("BlurPostEffect");

            var sheet = context.propertySheets.Get(m_blurShader);
            // Clearing first keeps values from an earlier frame out of this sheet.
            sheet.properties.Clear();
            sheet.properties.SetFloat(Radius, settings.radius);

            // Pass 0 blurs along x and pass 1 along y; both modes run the two passes in turn.
            BlurEffect.Mode mode = settings.mode;
            if (mode != BlurEffect.Mode.Vertical)
            {
                RuntimeUtilities.BlitFullscreenTriangle(cmd, context.source, context.destination, sheet, 0);
            }
            if (mode != BlurEffect.Mode.Horizontal)
            {
                // In Both mode this pass reads the horizontal pass's output from destination and
                // writes back over it. In Vertical mode it reads the untouched source.
                RuntimeUtilities.BlitFullscreenTriangle(cmd, mode == BlurEffect.Mode.Both ? context.destination : context.source, context.destination, sheet, 1);
            }

            cmd.EndSample("BlurPostEffect");
        }
    }
}
