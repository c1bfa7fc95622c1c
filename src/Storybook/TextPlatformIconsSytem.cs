/*
 * Keeps one instance that survives scene loads and tracks which TextMesh Pro sprite asset matches
 * the current input device behaviour, looked up through GameDB's input device data. Only the first
 * instance persists and subscribes to device-behaviour changes; later instances destroy this
 * component. Listeners of OnSpriteAssetChange are told only when the asset actually changes.
 */
using System;
using UnityEngine;

namespace Storybook
{
    public class TextPlatformIconsSytem : MonoBehaviour
    {
        static TextPlatformIconsSytem s_instance;
        public static TextPlatformIconsSytem Instance { get { return s_instance; } }

        #region Events

        public Action<TMPro.TMP_SpriteAsset> OnSpriteAssetChange;

        #endregion

        [SerializeField]
        TMPro.TMP_SpriteAsset m_debugSpriteSheet;

        TMPro.TMP_SpriteAsset m_spriteAsset;

        void Awake()
        {
            if ((s_instance != null) && (s_instance != this))
            {
                // Destroys only this component, not its GameObject.
                GameObject.Destroy(this);
            }
            else
            {
                s_instance = this;
            }
        }

        void Start()
        {
            if (s_instance == this)
            {
                DontDestroyOnLoad(gameObject);
            }

            var inputReader = InputReader.Instance;

            if (s_instance == this)
            {
                inputReader.SubscribeToInputDeviceBehaviourChangeEvent(InputDeviceBehaviourChangeEvent);
            }

            // Sets the initial asset from the current behaviour instead of waiting for a change
            // event.
            InputDeviceBehaviourChangeEvent(inputReader.GetInputDeviceBehaviour());
        }

        public TMPro.TMP_SpriteAsset GetCurrentSpriteAsset()
        {
            return m_spriteAsset;
        }

        void SetSpriteAsset(TMPro.TMP_SpriteAsset spriteAsset)
        {
            // The reference comparison prevents notifying listeners when the same asset is set
            // again.
            if (m_spriteAsset != spriteAsset)
            {
                m_spriteAsset = spriteAsset;
                OnSpriteAssetChange?.Invoke(m_spriteAsset);
            }
        }

        void InputDeviceBehaviourChangeEvent(InputDeviceBehaviour inputDeviceBehaviour)
        {
            var inputDevice = GameDB.Instance.InputDevice;
            SetSpriteAsset(inputDevice.GetSpriteAsset(inputDeviceBehaviour));
        }
    }
}
