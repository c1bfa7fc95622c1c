/*
 * Hooks line formations into the shared teleport effects. The constructor wraps the inherited
 * TeleportEvent handler in a listener, and only the first InitializeVariables call subscribes it
 * to the line controller's teleport logic, so a recreate adds no second subscription.
 */
using System;
using UnityEngine;

namespace Storybook
{
    [Serializable]
    public class LineEffectInput : FormationEffectInput
    {
        private ListenerMethod<TeleportLogic.TeleportState> m_teleportEventMethod;

        public LineEffectInput() : base()
        {
            m_teleportEventMethod = new ListenerMethod<TeleportLogic.TeleportState>(TeleportEvent);
        }

        public override void InitializeVariables(bool recreateFormation)
        {
            base.InitializeVariables(recreateFormation);
            if (!recreateFormation)
            {
                LineController lineController = m_formationModule.Formation.GetFormationController() as LineController;
                lineController.teleportLogic.SubscribeToTeleportEvent(m_teleportEventMethod);
            }
        }
    }
}
