/*
 * Sends a configured platform event and checkpoint index to the PlatformAudioInput components of a
 * target object, then finishes at once. The components are gathered once in Awake, and only when
 * hasAudio is true. OnEnter then walks that list, so with hasAudio false, or with no components
 * found, entering the state just finishes.
 */
using HutongGames.PlayMaker;
using Storybook.Utils;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("DTales/Audio")]
    public class PlatformAudioInputAction : FsmStateAction
	{
        [RequiredField]
        [CheckForComponent(typeof(Storybook.PlatformAudioInput))]
        [Tooltip("The GameObject with the PlatformAudioInput attached.")]
        public FsmOwnerDefault platformAudioInputGameObject;

        [RequiredField]
        [ObjectType(typeof(Storybook.PlatformAudioInput.PlatformEvent))]
        public FsmEnum platformEvent;

        [RequiredField]
        public FsmInt checkpointIndex;

        [RequiredField]
        public FsmBool hasAudio;

        /// <summary>
        /// Both cache fields are passed by reference to RefreshCache together with the resolved
        /// object, and OnEnter only reads the list.
        /// </summary>
        private GameObject m_chachedPlatformAudioInputGO = null;
        private System.Collections.Generic.List<Storybook.PlatformAudioInput> m_platformAudioInputList = new System.Collections.Generic.List<Storybook.PlatformAudioInput>();

        public override void Reset()
		{
            base.Reset();

            platformAudioInputGameObject = null;
            platformEvent = null;
            checkpointIndex = 0;
            hasAudio = false;
        }

        public override void Awake()
        {
            base.Awake();

            // hasAudio is read only here, so changing it after Awake does not change which
            // components are notified.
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
                    // The FsmEnum value is cast back to the PlatformEvent type set in its
                    // ObjectType attribute.
                    platformAudioInput.HandleEvent((Storybook.PlatformAudioInput.PlatformEvent)platformEvent.Value, checkpointIndex.Value);
                }
			}

            Finish();
        }
	}
}
