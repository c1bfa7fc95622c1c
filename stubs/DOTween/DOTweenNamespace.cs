// Stand-in for DOTween's DG.Tweening namespace (DOTween is absent): src only names the namespace in a using line.
namespace DG.Tweening
{
    /// <summary>Placeholder so the namespace exists for `using DG.Tweening;`; nothing in src uses a DOTween type.</summary>
    internal static class DOTweenNamespacePlaceholder
    {
    }
}
