/*
 * Activates a view's root object when the game enters the configured state, and listens to state
 * changes only while enabled. If the view is in the middle of exiting, it waits for the exit
 * animation to finish. It then checks each frame until the root has been deactivated, and
 * activates it again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Storybook
{
    public class ShowUIOnGameStateChange : MonoBehaviour
    {
        [SerializeField]
        GameState.EState m_state;

        [SerializeField]
        GameObject m_rootViewObject;

        [SerializeField]
        ViewController m_view;

        void OnEnable()
        {
            GameState.Instance.SubscribeToGameChangeStateEvent(OnGameStateChanged);
        }

        void OnDisable()
        {
            GameState.Instance.UnsubscribeFromGameChangeStateEvent(OnGameStateChanged);
        }

        void OnGameStateChanged(GameState.EState gameState)
        {
            if (m_state == gameState)
            {
                if (m_view.IsExiting == false)
                {
                    m_rootViewObject.SetActive(true);
                }
                else
                {
                    // Abrir cuando termine la animación de salida
                    m_view.OnExitAnimationDone -= OpenAfterCloseCallback;
                    // Removing before adding keeps a single subscription even if the state is
                    // reported several times during one exit.
                    m_view.OnExitAnimationDone += OpenAfterCloseCallback;
                }
            }
        }

        void OpenAfterCloseCallback()
        {
            // Unsubscribes itself so that later exits of the view don't reopen it.
            m_view.OnExitAnimationDone -= OpenAfterCloseCallback;
            StartCoroutine(OpenAfterCloseCallbackCoRot());
        }

        IEnumerator OpenAfterCloseCallbackCoRot()
        {
            // Waits until the root is deactivated elsewhere, so the SetActive(true) below is a
            // fresh activation and not a call on an object that is already active.
            while (m_rootViewObject.activeSelf)
            {
                yield return null;
            }
            m_rootViewObject.SetActive(true);
        }
    }
}
