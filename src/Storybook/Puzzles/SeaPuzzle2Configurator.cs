/*
 * Inspector-only holder with no methods, shaped like PuzzleButtonsPressed but built on levers. It
 * groups an activation HiddenTrigger, three LeverTriggers and the SceneController component. It
 * also holds four FSMTriggerListeners (activation plus one per ordinal), three TriggerListeners
 * and three GameObjects lettered A to C, and a barrier event proxy.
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
    public class SeaPuzzle2Configurator : MonoBehaviour
    {
        public HiddenTrigger activationHiddenTrigger;

        public LeverTrigger firstLeverTrigger;
        public LeverTrigger secondLeverTrigger;
        public LeverTrigger thirdLeverTrigger;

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
