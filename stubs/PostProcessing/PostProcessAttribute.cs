// Stand-in for post-processing v2's PostProcessAttribute and PostProcessEvent (the package is absent): which renderer an effect's settings use and where it runs, kept.
using System;

namespace UnityEngine.Rendering.PostProcessing
{
    /// <summary>Where in the camera's post-processing the effect runs.</summary>
    public enum PostProcessEvent
    {
        BeforeStack = 1,
    }

    /// <summary>Marks a PostProcessEffectSettings class with its renderer type, injection point and menu name.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class PostProcessAttribute : Attribute
    {
        public readonly Type renderer;
        public readonly PostProcessEvent eventType;
        public readonly string menuItem;
        public readonly bool allowInSceneView;

        public PostProcessAttribute(Type renderer, PostProcessEvent eventType, string menuItem, bool allowInSceneView = true)
        {
            this.renderer = renderer;
            this.eventType = eventType;
            this.menuItem = menuItem;
            this.allowInSceneView = allowInSceneView;
        }
    }
}
