/*
 * Hides the legend's game object once its exit animation has finished.
 */
using UnityEngine;

namespace Storybook
{
    public class MapLegendUI : ViewController
    {
        public override void ExitAnimationFinished()
        {
            base.ExitAnimationFinished();
            gameObject.SetActive(false);
        }
    }
}
