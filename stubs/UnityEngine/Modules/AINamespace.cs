// Stand-in for the UnityEngine.AI namespace (Unity's navigation (AI) module is absent): src only names the namespace in using lines.
namespace UnityEngine.AI
{
    /// <summary>Placeholder so the namespace exists for `using UnityEngine.AI;`; nothing in src uses a type of it.</summary>
    internal static class AINamespacePlaceholder
    {
    }
}
