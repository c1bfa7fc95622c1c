using System;
using System.Collections.Generic;
using UnityEngine;

namespace Storybook
{
    /// <summary>
    /// The value of the audio "formation" parameter for each formation.
    /// </summary>
    [CreateAssetMenu(fileName = "FormationAudioMappingDB", menuName = "GameDB/Audio/FormationAudioMapping", order = 4)]
    public class FormationAudioMappingDB : ScriptableObject
    {
        [Serializable]
        public class FormationAudioMappingItem
        {
            public ObjectId formationId = new ObjectId("Formation Id", ObjectId.Usage.Animator);

            public float audioParameter;
        }

        [SerializeField]
        private List<FormationAudioMappingItem> m_formationAudioMappingList = new List<FormationAudioMappingItem>();

        /// <summary>
        /// The parameter of the first entry for the formation; 0 when it has none.
        /// </summary>
        public float GetAudioParameter(ObjectId formationId)
        {
            foreach (FormationAudioMappingItem item in m_formationAudioMappingList)
            {
                if (item.formationId == formationId)
                {
                    return item.audioParameter;
                }
            }

            Debug.LogWarningFormat("FormationAudioMappingDB: no audio parameter for the formation {0}.", formationId == null ? "null" : formationId.Id.ToString());
            return 0.0f;
        }
    }
}
