/*
 * Calls Stop on each PlatformAudioInput component cached for a target object when the state is
 * entered, then finishes. As in the platform event action, the components are collected once in
 * Awake and only when hasAudio is true, so otherwise entering the state just finishes.
 */
using HutongGames.PlayMaker;
using Storybook.Utils;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("DTales/Audio")]
    public class PlatformAudioInputStopAction : FsmStateAction
    {
        [RequiredField]
        [CheckForComponent(typeof(Storybook.PlatformAudioInput))]
        [Tooltip("The GameObject with the PlatformAudioInput attached.")]
        public FsmOwnerDefault platformAudioInputGameObject;

        [RequiredField]
        public FsmBool hasAudio;

        private GameObject m_chachedPlatformAudioInputGO = null;
        /// <summary>
        /// Starts as an empty list, so the loop in OnEnter runs zero times when Awake skips the
        /// lookup.
        /// </summary>
        private System.Collections.Generic.List<Storybook.PlatformAudioInput> m_platformAudioInputList = new System.Collections.Generic.List<Storybook.PlatformAudioInput>();

        public override void Reset()
        {
            base.Reset();

            platformAudioInputGameObject = null;
            hasAudio = false;
        }

        public override void Awake()
        {
            base.Awake();

            // hasAudio only matters at Awake; setting it later does not fill the list.
            if (hasAudio.Value)
            {
                var go = Fsm.GetOwnerDefaultTarget(platformAudioInputGameObject);
                this.RefreshCache<Storybook.PlatformAudioInput>(go, ref m_chachedPlatformAudioInputGO, ref m_platformAudioInputList);
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();

            if (m_platformAudioInputList != null)
            {
                foreach (var platformAudioInput in m_platformAudioInputList)
                {
                    platformAudioInput.Stop();
                }
            }

            Finish();
        }
    }
}
