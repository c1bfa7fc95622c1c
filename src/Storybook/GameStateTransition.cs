/*
 * Drives GameState from a list of rule-based transitions. Start initialises every rule, and each
 * Update schedules the first transition in list order whose start state equals the current state
 * and whose rule passes. OnDestroy shuts the rules down.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Storybook
{
    [Serializable]
    public class GameStateTransition : MonoBehaviour
    {
        [Serializable]
        private struct Transition
        {
            public GameState.EState StartState;
            public GameState.EState EndState;
            public TransitionRule TransitionRule;
        }

        [SerializeField]
        private List<Transition> TransitionList;
        private GameState m_gameState;

        private void Start()
        {
            m_gameState = GameState.Instance;

            foreach (var transition in TransitionList)
            {
                transition.TransitionRule.Init();
            }
        }

        private void Update()
        {
            foreach (var transition in TransitionList)
            {
                // A rule is evaluated only when its start state matches, so one-shot rules consume
                // their trigger only then; the end state takes effect at GameState's LateUpdate.
                if (transition.StartState == m_gameState.State && transition.TransitionRule.Evaluate())
                {
                    m_gameState.State = transition.EndState;
                    break;
                }
            }
        }

        private void OnDestroy()
        {
            foreach (var transition in TransitionList)
            {
                transition.TransitionRule.Shutdown();
            }
        }
    }
}
