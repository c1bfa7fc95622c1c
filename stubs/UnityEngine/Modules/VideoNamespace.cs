// Stand-in for the UnityEngine.Video namespace (Unity's video module is absent): src only names the namespace in using lines.
namespace UnityEngine.Video
{
    /// <summary>Placeholder so the namespace exists for `using UnityEngine.Video;`; nothing in src uses a type of it.</summary>
    internal static class VideoNamespacePlaceholder
    {
    }
}
