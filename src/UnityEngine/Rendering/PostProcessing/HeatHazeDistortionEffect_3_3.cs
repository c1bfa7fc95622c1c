/*
 * Second heat haze effect, which distorts with a texture. Its settings carry a distortion map plus
 * distortion and rise factors. The renderer finds its own hidden shader in Init, and on each
 * render it binds the map and factors to a property sheet before a full-screen blit from source to
 * destination. It is registered under its own menu name, apart from the first heat haze effect.
 */
using System;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering.PostProcessing
{
    [Serializable]
    [PostProcess(typeof(HeatHazeDistortionEffect_2), PostProcessEvent.BeforeStack, "Unity/HeatHazeDistortion_2", true)]
    public sealed class HeatHazeDistortion_2 : PostProcessEffectSettings
    {        
        /// <summary>
        /// No default texture is assigned here.
        /// </summary>
        public TextureParameter DistortionMap = new TextureParameter();
        public FloatParameter DistortionFactor = new FloatParameter { value = 0.5f };

        public FloatParameter RiseFactor = new FloatParameter { value = 0.01f };
    }

    public sealed class HeatHazeDistortionEffect_2 : PostProcessEffectRenderer<HeatHazeDistortion_2>
    {
        /// <summary>
        /// Property ids are looked up once and shared by every renderer instance.
        /// </summary>
        static readonly int DistortionMap = Shader.PropertyToID("_DistortionMapTex");
        static readonly int DistortionFactor = Shader.PropertyToID("_DistortionFactor");
        static readonly int RiseFactor = Shader.PropertyToID("_RiseFactor");
        private Shader m_heatHazeDistortionShader;

        public HeatHazeDistortionEffect_2()
        {
            
        }

        public override void Init()
        {
            base.Init();
            
            m_heatHazeDistortionShader = Shader.Find("Hidden/HeatHazeDistortion_2");
        }

        public override void Render(PostProcessRenderContext context)
        {
            var cmd = context.command;
            cmd.BeginSample("HeatHazeDistortionPostEffect_2");

            var sheet = context.propertySheets.Get(m_heatHazeDistortionShader);
            // The sheet is cached per shader and reused, so it is cleared before the new values
            // are set.
            sheet.properties.Clear();
            
            sheet.properties.SetTexture(DistortionMap, settings.DistortionMap);
            sheet.properties.SetFloat(DistortionFactor, settings.DistortionFactor);
            sheet.properties.SetFloat(RiseFactor, settings.RiseFactor);

            // Uses pass 0. The profiler sample brackets the blit so its cost shows under its own
            // name.
            RuntimeUtilities.BlitFullscreenTriangle(cmd, context.source, context.destination, sheet, 0);

            cmd.EndSample("HeatHazeDistortionPostEffect_2");
        }

    }
}
