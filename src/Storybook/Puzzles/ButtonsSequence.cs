/*
 * Inspector-only holder with no methods. It references three ButtonTriggers, a HiddenTrigger, the
 * scene controller's GameObject, a barrier event proxy and a solution string for a three-button
 * puzzle.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Rewired;
using Storybook.Triggers;
using Storybook.Triggers.Base;
using Storybook.Menus;
using Storybook.GameEntities;
using Storybook.Player.Projectiles;
using Storybook.Clothes;
using Storybook.ConditionalExpression;
using Storybook.Utils;

namespace Storybook.Puzzles
{
    public class ButtonsSequence : MonoBehaviour
    {
        public ButtonTrigger firstButtonTrigger;
        public ButtonTrigger secondButtonTrigger;
        public ButtonTrigger thirdButtonTrigger;

        public HiddenTrigger activationHiddenTrigger;

        public GameObject sceneController;

        public ReceiveEventWithParametersProxy barrierToOpen;

        public string solution;
    }
}
