/*
 * Inspector-only holder with no methods. It references three LeverTriggers, a HiddenTrigger, the
 * scene controller's GameObject, a barrier event proxy and a solution string, mirroring
 * ButtonsSequence with levers.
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
    public class SeaPuzzle5Configurator : MonoBehaviour
    {
        public LeverTrigger firstLeverTrigger;
        public LeverTrigger secondLeverTrigger;
        public LeverTrigger thirdLeverTrigger;

        public HiddenTrigger activationHiddenTrigger;

        public GameObject sceneController;

        public ReceiveEventWithParametersProxy barrierToOpen;

        public string solution;
    }
}
