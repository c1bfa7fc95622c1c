/*
 * Base for the character controllers. When a different controller was active before, it takes that
 * controller's state and passes it to the subclass reset. Restarting the same controller leaves
 * its state untouched.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Rewired;

namespace Storybook
{
    [Serializable]
    public abstract class CharacterControllerWrapper
    {
        [NonSerialized]
        protected CharacterControllerState m_controllerState;
        public MaxFallSpeedLogic maxFallSpeedLogic = new MaxFallSpeedLogic();

        public void StartController(ICharacterController previousController, List<Character> characterList)
        {
            // A null previous controller also passes this test. The reset then runs without an
            // extraction, on whatever state this object already holds.
            if (previousController as CharacterControllerWrapper != this)
            {
                if (previousController != null)
                {
                    previousController.ExtractControllerState(out m_controllerState);
                }
                ResetController(ref m_controllerState);
            }
        }

        public void EndController(List<Character> characterList)
        {
        }

        protected abstract void ResetController(ref CharacterControllerState controllerState);
    }
}
