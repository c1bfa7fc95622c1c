/*
 * Inspector-only holder with no methods for a three-button puzzle. It groups an activation
 * HiddenTrigger, three ButtonTriggers and the SceneController component. It also holds four
 * FSMTriggerListeners (activation, first, second, third), three TriggerListeners and three
 * GameObjects paired by the letters A to C, and a barrier event proxy.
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
    public class PuzzleButtonsPressed : MonoBehaviour
    {
        public HiddenTrigger activationHiddenTrigger;

        public ButtonTrigger firstButtonTrigger;
        public ButtonTrigger secondButtonTrigger;
        public ButtonTrigger thirdButtonTrigger;

        public SceneController sceneController;

        public FSMTriggerListener activationFSMTriggerListener;
        public FSMTriggerListener firstFSMTriggerListener;
        public FSMTriggerListener secondFSMTriggerListener;
        public FSMTriggerListener thirdFSMTriggerListener;

        public TriggerListener fiammaLevaATriggerListener;
        public TriggerListener fiammaLevaBTriggerListener;
        public TriggerListener fiammaLevaCTriggerListener;

        public GameObject fiammaAGameObject;
        public GameObject fiammaBGameObject;
        public GameObject fiammaCGameObject;

        public ReceiveEventWithParametersProxy barrierToOpen;
    }
}
