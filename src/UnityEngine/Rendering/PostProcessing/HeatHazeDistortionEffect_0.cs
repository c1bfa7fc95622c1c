/*
 * Heat haze effect for the Post Processing Stack, run before the stack's built-in effects. The
 * settings class exposes frequency, speed and amplitude. The renderer loads its hidden shader in
 * Init, and on each render it copies the three values into a property sheet and blits source to
 * destination through that sheet.
 */
using System;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering.PostProcessing
{
    [Serializable]
    [PostProcess(typeof(HeatHazeDistortionEffect), PostProcessEvent.BeforeStack, "Unity/HeatHazeDistortion", true)]
    public sealed class HeatHazeDistortion : PostProcessEffectSettings
    {        
        public FloatParameter Frequency = new FloatParameter { value = 100.0f };

        public FloatParameter Speed = new FloatParameter { value = 5.0f };

        public FloatParameter Amplitude = new FloatParameter { value = 0.003f };
    }

    public sealed class HeatHazeDistortionEffect : PostProcessEffectRenderer<HeatHazeDistortion>
    {
        /// <summary>
        /// Property ids are looked up once and shared by every renderer instance.
        /// </summary>
        static readonly int Frequency = Shader.PropertyToID("_Frequency");
        static readonly int Speed = Shader.PropertyToID("_Speed");
        static readonly int Amplitude = Shader.PropertyToID("_Amplitude");

        private Shader m_heatHazeDistortionShader;

        public HeatHazeDistortionEffect()
        {
            
        }

        public override void Init()
        {
            base.Init();

            // Shader.Find returns null when the shader is not included in the build.
            m_heatHazeDistortionShader = Shader.Find("Hidden/HeatHazeDistortion");
        }

        public override void Render(PostProcessRenderContext context)
        {
            var cmd = context.command;
            cmd.BeginSample("HeatHazeDistortionPostEffect");

            var sheet = context.propertySheets.Get(m_heatHazeDistortionShader);
            // The stack caches property sheets per shader and reuses them, so the sheet is cleared
            // to drop values left from earlier renders.
            sheet.properties.Clear();

            sheet.properties.SetFloat(Frequency, settings.Frequency);
            sheet.properties.SetFloat(Speed, settings.Speed);
            sheet.properties.SetFloat(Amplitude, settings.Amplitude);

            // Draws a full-screen triangle with pass 0 of the shader. The profiler sample around
            // it reports the cost under its own name.
            RuntimeUtilities.BlitFullscreenTriangle(cmd, context.source, context.destination, sheet, 0);

            cmd.EndSample("HeatHazeDistortionPostEffect");
        }

    }
}
