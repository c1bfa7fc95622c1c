// Stand-in for the UnityEngine.Playables namespace (Unity's Playables module is absent): src only names the namespace in using lines.
namespace UnityEngine.Playables
{
    /// <summary>Placeholder so the namespace exists for `using UnityEngine.Playables;`; nothing in src uses a type of it.</summary>
    internal static class PlayablesNamespacePlaceholder
    {
    }
}
