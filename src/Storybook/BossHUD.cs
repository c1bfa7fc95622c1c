/*
 * Shows a boss health bar by reading two float variables from a PlayMakerFSM each frame and
 * pushing their ratio into a MultiScrollbarUI. SetFsmParams supplies the FSM and variable names,
 * and OnDisable clears the FSM so polling stops until it is set again. A small serialized table
 * maps boss ids to icon sprites for SetBossIcon.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Storybook
{
    public class BossHUD : MonoBehaviour
    {
        /// <summary>
        /// One row of the inspector-edited lookup table that SetBossIcon searches.
        /// </summary>
        [Serializable]
        private class IdToSprite
        {
            public ObjectId id;
            public Sprite sprite;
        }

        [SerializeField]
        private MultiScrollbarUI m_healthbar;
        [SerializeField]
        private UnityEngine.UI.Image m_bossIcon;

        [SerializeField]
        private string m_healthFsmVarName;
        [SerializeField]
        private string m_healthMaxFsmVarName;

        [SerializeField]
        private PlayMakerFSM m_bossFSM;

        [SerializeField]
        private List<IdToSprite> m_idToSprites = new List<IdToSprite>();

        /// <summary>
        /// After a disable and re-enable the HUD stays idle until SetFsmParams is called again.
        /// </summary>
        private void OnDisable()
        {
            m_bossFSM = null;
        }

        public void SetFsmParams(PlayMakerFSM fsm, string healthName, string maxHealthName)
        {
            m_bossFSM = fsm;
            m_healthFsmVarName = healthName;
            m_healthMaxFsmVarName = maxHealthName;
        }

        public void SetHealth(float val)
        {
            m_healthbar.SetValue(val);
        }

        /// <summary>
        /// Linear search where the first matching row wins; an id with no row leaves the current
        /// sprite unchanged.
        /// </summary>
        public void SetBossIcon(ObjectId bossId)
        {
            for(int i=0;i<m_idToSprites.Count;++i)
            {
                if(m_idToSprites[i].id == bossId)
                {
                    m_bossIcon.sprite = m_idToSprites[i].sprite;
                    return;
                }
            }
        }

        private void Update()
        {
            if(m_bossFSM != null)
            {
                HutongGames.PlayMaker.FsmFloat fsmStat = m_bossFSM.Fsm.Variables.GetFsmFloat(m_healthFsmVarName);
                HutongGames.PlayMaker.FsmFloat fsmStatMax = m_bossFSM.Fsm.Variables.GetFsmFloat(m_healthMaxFsmVarName);

                // The ratio becomes the scrollbar size, e.g. health 30 with max 120 gives 0.25.
                SetHealth(fsmStat.Value/fsmStatMax.Value);
            }
        }
    }
}
