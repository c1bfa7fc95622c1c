// Stand-in for UnityEngine.UI.RectMask2D (Unity UI is absent): a rectangular mask whose RectTransform gives its size; nothing is clipped.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class RectMask2D : UIBehaviour
    {
    }
}
