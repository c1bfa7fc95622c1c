// Stand-in for the UnityEngine.Timeline namespace (Unity's Timeline package is absent): src only names the namespace in using lines.
namespace UnityEngine.Timeline
{
    /// <summary>Placeholder so the namespace exists for `using UnityEngine.Timeline;`; nothing in src uses a type of it.</summary>
    internal static class TimelineNamespacePlaceholder
    {
    }
}
