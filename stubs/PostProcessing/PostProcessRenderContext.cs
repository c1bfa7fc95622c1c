// Stand-in for post-processing v2's PostProcessRenderContext, PropertySheet, PropertySheetFactory and RuntimeUtilities (the package is absent): what an effect's Render reads and records; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine.Rendering.PostProcessing
{
    /// <summary>One camera's render step: the command buffer effects record into, the shared property sheets, and the source and destination targets.</summary>
    public sealed class PostProcessRenderContext
    {
        public PostProcessRenderContext()
        {
            command = new CommandBuffer();
            propertySheets = new PropertySheetFactory();
        }

        public CommandBuffer command { get; set; }

        public PropertySheetFactory propertySheets { get; set; }

        public RenderTargetIdentifier source { get; set; }

        public RenderTargetIdentifier destination { get; set; }
    }

    /// <summary>The material properties an effect sets for its shader.</summary>
    public sealed class PropertySheet
    {
        internal PropertySheet(Shader shader)
        {
            this.shader = shader;
            properties = new MaterialPropertyBlock();
        }

        internal Shader shader { get; private set; }

        public MaterialPropertyBlock properties { get; private set; }
    }

    /// <summary>Hands out one PropertySheet per shader and keeps it, so values persist between frames until cleared.</summary>
    public sealed class PropertySheetFactory
    {
        private readonly Dictionary<Shader, PropertySheet> m_sheets = new Dictionary<Shader, PropertySheet>();
        private PropertySheet m_missingShaderSheet;

        /// <summary>A shader that was not found (null) still gets its own sheet, so the effect's values are kept.</summary>
        public PropertySheet Get(Shader shader)
        {
            if (ReferenceEquals(shader, null))
            {
                if (m_missingShaderSheet == null)
                {
                    m_missingShaderSheet = new PropertySheet(null);
                }
                return m_missingShaderSheet;
            }
            PropertySheet sheet;
            if (!m_sheets.TryGetValue(shader, out sheet))
            {
                sheet = new PropertySheet(shader);
                m_sheets.Add(shader, sheet);
            }
            return sheet;
        }
    }

    public static class RuntimeUtilities
    {
        /// <summary>Records a full-screen draw of source into destination with the sheet's pass.</summary>
        public static void BlitFullscreenTriangle(CommandBuffer cmd, RenderTargetIdentifier source, RenderTargetIdentifier destination, PropertySheet sheet, int pass)
        {
            cmd.Record("BlitFullscreenTriangle " + source + " -> " + destination + " pass " + pass);
        }
    }
}
