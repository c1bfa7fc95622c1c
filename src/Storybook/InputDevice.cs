using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Storybook
{
    /// <summary>
    /// Tells which input device behaviour a joystick has, by its hardware type GUID, and which
    /// sprite asset shows the button icons of each behaviour.
    /// </summary>
    [CreateAssetMenu(fileName = "InputDevice", menuName = "GameDB/Input/Device", order = 2)]
    public class InputDevice : ScriptableObject
    {
        [Serializable]
        public class HardwareBehaviour
        {
            /// <summary>
            /// The joystick's hardware type GUID, as text.
            /// </summary>
            public string hardwareTypeGuid;

            public InputDeviceBehaviour behaviour;
        }

        [Serializable]
        public class BehaviourSpriteAsset
        {
            public InputDeviceBehaviour behaviour;

            public TMP_SpriteAsset spriteAsset;
        }

        [SerializeField]
        private InputDeviceBehaviour m_defaultInputDeviceBehaviour;

        [SerializeField]
        private List<HardwareBehaviour> m_hardwareBehaviourList = new List<HardwareBehaviour>();

        [SerializeField]
        private List<BehaviourSpriteAsset> m_spriteAssetList = new List<BehaviourSpriteAsset>();

        /// <summary>
        /// Used when no joystick is found and for joysticks not in the list.
        /// </summary>
        public InputDeviceBehaviour DefaultInputDeviceBehaviour
        {
            get { return m_defaultInputDeviceBehaviour; }
        }

        public InputDeviceBehaviour GetInputDeviceBehaviour(Guid hardwareTypeGuid)
        {
            foreach (HardwareBehaviour item in m_hardwareBehaviourList)
            {
                Guid itemGuid;
                if (Guid.TryParse(item.hardwareTypeGuid, out itemGuid) && itemGuid == hardwareTypeGuid)
                {
                    return item.behaviour;
                }
            }

            return m_defaultInputDeviceBehaviour;
        }

        /// <summary>
        /// Null when the behaviour has no sprite asset.
        /// </summary>
        public TMP_SpriteAsset GetSpriteAsset(InputDeviceBehaviour inputDeviceBehaviour)
        {
            foreach (BehaviourSpriteAsset item in m_spriteAssetList)
            {
                if (item.behaviour == inputDeviceBehaviour)
                {
                    return item.spriteAsset;
                }
            }

            Debug.LogWarningFormat("InputDevice: no sprite asset for {0}.", inputDeviceBehaviour.ToString());
            return null;
        }
    }
}
