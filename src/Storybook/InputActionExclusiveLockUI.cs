/*
 * While enabled, restricts input to the single configured action by handing a one-entry list to
 * the input reader's exclusive mode. It leaves that mode when disabled.
 */
using UnityEngine;
using Rewired;
using System.Collections.Generic;

namespace Storybook
{
    public class InputActionExclusiveLockUI : MonoBehaviour
    {
        //-----------------------------------------------------
        [SerializeField]
        [ActionIdProperty(typeof(InputConsts.Action))]
        private int m_action;
        //-----------------------------------------------------        
        List<int> m_actionList = new List<int>();
        //-----------------------------------------------------
        private void Awake()
        {
            // The list is built once in Awake, so a later change to m_action is not picked up.
            m_actionList.Add(m_action);
        }
        //-----------------------------------------------------
        private void OnEnable()
        {
            InputReader.Instance.SetEnabledActionMappingsExclusive(m_actionList);
        }
        //-----------------------------------------------------        
        private void OnDisable()
        {
            InputReader.Instance.DisableActionMappingsExclusive();
        }
        //-----------------------------------------------------
    }
}
