// Stand-in for the UnityEngine.Assertions namespace (Unity's assertions module is absent): src only names the namespace in using lines.
namespace UnityEngine.Assertions
{
    /// <summary>Placeholder so the namespace exists for `using UnityEngine.Assertions;`; nothing in src uses a type of it.</summary>
    internal static class AssertionsNamespacePlaceholder
    {
    }
}
