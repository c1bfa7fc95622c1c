/*
 * Left-side page selector; it adds only a serialized flag to its base.
 */
using UnityEngine;

namespace Storybook
{
    public class InGameMenuLeftSelector : InGameMenuPageSelector
    {
        [SerializeField] private bool m_dummy;
    }
}
