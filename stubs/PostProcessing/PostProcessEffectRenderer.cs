// Stand-in for post-processing v2's PostProcessEffectRenderer (the package is absent): a renderer bound to its settings; the host calls Init and Render.
namespace UnityEngine.Rendering.PostProcessing
{
    /// <summary>Non-generic base, so the host can bind settings without knowing the effect type.</summary>
    public abstract class PostProcessEffectRenderer
    {
        public virtual void Init()
        {
        }

        public abstract void Render(PostProcessRenderContext context);

        /// <summary>Binds the effect's settings (the layer does this from the volume in Unity).</summary>
        public abstract void SetSettings(PostProcessEffectSettings settings);
    }

    public abstract class PostProcessEffectRenderer<T> : PostProcessEffectRenderer where T : PostProcessEffectSettings
    {
        public T settings { get; internal set; }

        public override void SetSettings(PostProcessEffectSettings settings)
        {
            this.settings = (T)settings;
        }
    }
}
