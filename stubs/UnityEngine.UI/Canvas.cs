// Stand-in for UnityEngine.Canvas (Unity is absent): the root of a UI tree; nothing is drawn.
namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
    }
}
