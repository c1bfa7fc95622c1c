/*
 * Hooks column formations into the shared teleport effects. The constructor wraps the inherited
 * TeleportEvent handler in a listener, and only the first InitializeVariables call
 * (recreateFormation false) subscribes it to the column controller's teleport logic, so a recreate
 * adds no second subscription.
 */
using System;
using UnityEngine;

namespace Storybook
{
    [Serializable]
    public class ColumnEffectInput : FormationEffectInput
    {
        private ListenerMethod<TeleportLogic.TeleportState> m_teleportEventMethod;

        public ColumnEffectInput()
            : base()
        {
            m_teleportEventMethod = new ListenerMethod<TeleportLogic.TeleportState>(TeleportEvent);
        }

        public override void InitializeVariables(bool recreateFormation)
        {
            base.InitializeVariables(recreateFormation);
            if (!recreateFormation)
            {
                ColumnController columnController = m_formationModule.Formation.GetFormationController() as ColumnController;
                columnController.teleportLogic.SubscribeToTeleportEvent(m_teleportEventMethod);
            }
        }
    }
}
