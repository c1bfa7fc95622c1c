/*
 * Hooks standard formations into the shared teleport effects. The constructor wraps the inherited
 * TeleportEvent handler in a listener, and only the first InitializeVariables call subscribes it
 * to the standard controller's teleport logic, so a recreate adds no second subscription.
 */
using System;
using UnityEngine;

namespace Storybook
{
    [Serializable]
    public class StandardEffectInput : FormationEffectInput
    {
        private ListenerMethod<TeleportLogic.TeleportState> m_teleportEventMethod;

        public StandardEffectInput()
            : base()
        {
            m_teleportEventMethod = new ListenerMethod<TeleportLogic.TeleportState>(TeleportEvent);
        }

        public override void InitializeVariables(bool recreateFormation)
        {
            base.InitializeVariables(recreateFormation);
            if (!recreateFormation)
            {
                StandardController wheelController = m_formationModule.Formation.GetFormationController() as StandardController;
                wheelController.teleportLogic.SubscribeToTeleportEvent(m_teleportEventMethod);
            }
        }
    }
}
