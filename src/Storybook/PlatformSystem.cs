/*
 * A singleton that forwards each platform query to an IPlatformSystemModule created in Awake. The
 * module is given this component's operation-mode publisher so it can announce Handheld or Console
 * switches to subscribers. Each frame, Update drives the module. When the registered instance is
 * destroyed, OnDestroy tears the module down and clears the instance. Every forwarding member
 * needs the module, so it is only usable on the instance that ran InitModule.
 */
using System;
using UnityEngine;

namespace Storybook
{
    public class PlatformSystem : MonoBehaviour
    {
        private static PlatformSystem s_instance = null;

        public enum OperationMode { Handheld, Console }

        private IPlatformSystemModule m_platformSystemModule = null;

        /// <summary>
        /// Handed to the module in InitModule; subscribers are added and removed through the two
        /// methods below.
        /// </summary>
        private EventPublisher<OperationMode> m_operationModeChangeEvent = new EventPublisher<OperationMode>(10);

        public void SubscribeToOperationModeChangeEvent(ListenerMethod<OperationMode> operationModeChangeEvent)
        {
            // Subscribing the same listener twice has no further effect.
            if (m_operationModeChangeEvent.ContainsListenerMethod(operationModeChangeEvent))
            {
                return;
            }

            m_operationModeChangeEvent.AddListenerMethod(operationModeChangeEvent);
        }

        public void UnsubscribeFromOperationModeChangeEvent(ListenerMethod<OperationMode> operationModeChangeEvent)
        {
            m_operationModeChangeEvent.RemoveListenerMethod(operationModeChangeEvent);
        }

        /// <summary>
        /// Returns the instance of this component, is null if no instance is created, this class is singleton.
        /// </summary>
        public static PlatformSystem Instance
        {
            get
            {
                return s_instance;
            }
        }

        /// <summary>
        /// Returns the default system user id.
        /// </summary>
        public int UserId
        {
            get
            {
                return m_platformSystemModule.UserId;
            }
        }

        /// <summary>
        /// Returns true if the application is currently running in the background.
        /// </summary>
        public bool IsInBackgroundExecution
        {
            get
            {
                return m_platformSystemModule.IsInBackgroundExecution;
            }
        }

        /// <summary>
        /// Returns what EnterButtonBehaviour is current configured.
        /// </summary>
        public EnterButtonBehaviour EnterButtonBehaviour
        {
            get
            {
                return m_platformSystemModule.EnterButtonBehaviour;
            }
        }

        /// <summary>
        /// Returns the percentage of the display where it is safe to write texts.
        /// </summary>
        public float DisplaySafeAreaRatio
        {
            get
            {
                return m_platformSystemModule.DisplaySafeAreaRatio;
            }
        }

        /// <summary>
        /// Returns the operating system configured language.
        /// </summary>
        public SystemLanguage GetSystemLanguage
        {
            get
            {
                return m_platformSystemModule.GetSystemLanguage;
            }
        }

        public void TriggerGarbageCollection()
        {
            // Forces an immediate, blocking collection of all generations.
            GC.Collect();
        }

        public OperationMode GetOperationMode()
        {
            return m_platformSystemModule.GetOperationMode;
        }

        void Awake()
        {
            if (s_instance == null)
            {
                // DontDestroyOnLoad is only called in play mode; in the editor the instance is
                // still registered.
                if (Application.isPlaying)
                {
                    DontDestroyOnLoad(this.gameObject);
                }

                s_instance = this;
                InitModule();
            }
            else if (s_instance != this)
            {
                // Duplicates are destroyed; because s_instance is not theirs, their OnDestroy
                // leaves the singleton untouched.
                Destroy(this.gameObject);
            }
        }

        void Update()
        {
            m_platformSystemModule.Update();
        }

        void OnDestroy()
        {
            // Only the registered instance destroys the module and resets the static.
            if (s_instance == this)
            {
                if (m_platformSystemModule != null)
                {
                    m_platformSystemModule.Destroy();
                }

                s_instance = null;
            }
        }

        void InitModule()
        {
            // The Steam module is created no matter which platform is running. The publisher is
            // handed over before Init is called.
            m_platformSystemModule = new SteamPlatformSystemModule();
            m_platformSystemModule.SetOperationModeChangeEvent(m_operationModeChangeEvent);
            m_platformSystemModule.Init();
        }
    }
}
