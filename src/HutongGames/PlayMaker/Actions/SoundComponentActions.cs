/*
 * Actions that drive SoundComponent and SoundEventParameterTrigger components: play a sound event,
 * set one of its parameters, stop it, trigger its cue, and fire a parameter trigger. Each builds
 * ObjectId values from its string settings and resolves its component through RefreshCache into
 * cache fields that it keeps between entries. The actions that take a component id look the object
 * up through SceneReferenceSystem when that id is valid and otherwise use the owner-default field.
 * The others always use the owner default. Only SoundEventSetParameter can keep running across
 * frames; the rest act in OnEnter and finish.
 */
using HutongGames.PlayMaker;
using Storybook;
using Storybook.Utils;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    /// <summary>
    /// Play a SoundEvent.
    /// </summary>
    [ActionCategory("DTales/Audio")]
    [Tooltip("Play a SoundEvent.")]
	public class SoundEventPlay : FsmStateAction
	{
        [CheckForComponent(typeof(SoundComponent))]
        [Tooltip("The GameObject with the SoundComponent attached.")]
        public FsmOwnerDefault soundComponentGameObject;

        [Tooltip("The SoundComponent Id.")]
        public FsmString soundComponentId;

        [RequiredField]
        [Tooltip("The Id of the SoundEvent that must be played.")]
        public FsmString soundEventId;

        /// <summary>
        /// The resolved target object, kept across state entries; once it is set it is not looked
        /// up again.
        /// </summary>
        private GameObject m_GO;
        private ObjectId m_soundComponentId;
        private ObjectId m_soundEventId;
        private SoundComponent m_soundComponent = null;
        private GameObject m_chachedSoundComponentGO = null;

        public override void Reset()
		{
			base.Reset();

            m_soundComponentId = null;
            m_soundComponent = null;
            m_chachedSoundComponentGO = null;
        }

        public override void Awake()
		{
			base.Awake();

            // The ids are built once in Awake from the string values of that moment, so OnEnter
            // does not see later changes to those variables.
            m_soundComponentId = new ObjectId(soundComponentId.Value, ObjectId.Usage.Animator);
            m_soundEventId = new ObjectId(soundEventId.Value, ObjectId.Usage.Animator);
        }

        public override void OnEnter()
		{
            // The object is resolved only while m_GO is null, so after the first successful lookup
            // a change in the referenced scene object is not followed.
            if (m_GO == null)
			{
                // With an invalid component id, the owner-default field picks the object instead
                // of a scene lookup.
                if (m_soundComponentId.IsInvalid())
                {
                    m_GO = Fsm.GetOwnerDefaultTarget(soundComponentGameObject);
                }
                else
                {
                    m_GO = SceneReferenceSystem.Instance.Get(m_soundComponentId);
                }
            }

            // The component lookup is repeated only as long as none has been found.
            if (m_soundComponent == null)
            {
                this.RefreshCache<SoundComponent>(m_GO, ref m_chachedSoundComponentGO, ref m_soundComponent);
            }

            // Without a component nothing plays, but the action still finishes.
            if (m_soundComponent != null)
            {
                m_soundComponent.Play(m_soundEventId);
            }

            Finish();
        }
    }

    /// <summary>
    /// Set a SoundEvent parameter.
    /// </summary>
    [ActionCategory("DTales/Audio")]
    [Tooltip("Set a SoundEvent parameter.")]
    public class SoundEventSetParameter : FsmStateAction
    {
        [CheckForComponent(typeof(SoundComponent))]
        [Tooltip("The GameObject with the SoundComponent attached.")]
        public FsmOwnerDefault soundComponentGameObject;

        [Tooltip("The SoundComponent Id.")]
        public FsmString soundComponentId;

        [RequiredField]
        [Tooltip("The Id of the SoundEvent that must be played.")]
        public FsmString soundEventId;

        [RequiredField]
        [Tooltip("The Id of the SoundEvent parameter that must be set.")]
        public FsmString soundEventParameterId;

        [RequiredField]
        [Tooltip("The value of the SoundEvent parameter that must be set.")]
        public FsmFloat soundEventParamaterValue;

        /// <summary>
        /// When true, the parameter is sent again on every OnUpdate and the action does not finish
        /// by itself.
        /// </summary>
        public bool everyFrame;

        private ObjectId m_soundComponentId;
        private ObjectId m_soundEventId;
        private ObjectId m_soundEventParameterId;
        private SoundComponent m_soundComponent = null;
        private GameObject m_chachedSoundComponentGO = null;

        public override void Reset()
        {
            base.Reset();

            m_soundComponentId = null;
            m_soundComponent = null;
            m_chachedSoundComponentGO = null;
        }

        public override void Awake()
        {
            base.Awake();

            m_soundComponentId = new ObjectId(soundComponentId.Value, ObjectId.Usage.Animator);
            m_soundEventId = new ObjectId(soundEventId.Value, ObjectId.Usage.Animator);
            m_soundEventParameterId = new ObjectId(soundEventParameterId.Value, ObjectId.Usage.Animator);
        }

        /// <summary>
        /// Unlike SoundEventPlay, this resolves the target object again on every entry.
        /// </summary>
        public override void OnEnter()
        {
            GameObject go = null;
            if (m_soundComponentId.IsInvalid())
            {
                go = Fsm.GetOwnerDefaultTarget(soundComponentGameObject);
            }
            else
            {
                go = SceneReferenceSystem.Instance.Get(m_soundComponentId);
            }

            this.RefreshCache<SoundComponent>(go, ref m_chachedSoundComponentGO, ref m_soundComponent);

            // With everyFrame set, OnEnter only resolves the component, and the first value is
            // sent on the next OnUpdate.
            if (!everyFrame)
            {
                DoSoundEventSetParameter();

                Finish();
            }
        }

        public override void OnUpdate()
        {
            DoSoundEventSetParameter();
        }

        private void DoSoundEventSetParameter()
        {
            if (m_soundComponent != null)
            {
                // The float variable is read on each call, so in per-frame mode the sound follows
                // a changing value.
                m_soundComponent.SetParameter(m_soundEventId, m_soundEventParameterId, soundEventParamaterValue.Value);
            }
        }
    }

    /// <summary>
    /// Stop a SoundEvent.
    /// </summary>
    [ActionCategory("DTales/Audio")]
    [Tooltip("Stop a SoundEvent.")]
    public class SoundEventStop : FsmStateAction
    {
        [CheckForComponent(typeof(SoundComponent))]
        [Tooltip("The GameObject with the SoundComponent attached.")]
        public FsmOwnerDefault soundComponentGameObject;

        [Tooltip("The SoundComponent Id.")]
        public FsmString soundComponentId;

        [RequiredField]
        [Tooltip("The Id of the SoundEvent that must be stopped.")]
        public FsmString soundEventId;

        private ObjectId m_soundComponentId;
        private SoundComponent m_soundComponent = null;
        private GameObject m_chachedSoundComponentGO = null;

        public override void Reset()
        {
            base.Reset();

            m_soundComponentId = null;
            m_soundComponent = null;
            m_chachedSoundComponentGO = null;
        }

        public override void Awake()
        {
            base.Awake();

            // Only the component id is prepared in Awake; the event id is built from soundEventId
            // on each entry below, so it follows the variable's current value.
            m_soundComponentId = new ObjectId(soundComponentId.Value, ObjectId.Usage.Animator);
        }

        public override void OnEnter()
        {
            GameObject go = null;
            if (m_soundComponentId.IsInvalid())
            {
                go = Fsm.GetOwnerDefaultTarget(soundComponentGameObject);
            }
            else
            {
                go = SceneReferenceSystem.Instance.Get(m_soundComponentId);
            }

            // The result of RefreshCache decides whether Stop is called at all; the action
            // finishes either way.
            if (this.RefreshCache<SoundComponent>(go, ref m_chachedSoundComponentGO, ref m_soundComponent))
            {
                m_soundComponent.Stop(new ObjectId (soundEventId.Value, ObjectId.Usage.Animator));
            }

            Finish();
        }
    }

    /// <summary>
    /// Trigger a SoundEvent cue.
    /// </summary>
    [ActionCategory("DTales/Audio")]
    [Tooltip("Trigger a SoundEvent cue.")]
	public class SoundEventTriggerCue : FsmStateAction
	{
        [RequiredField]
        [CheckForComponent(typeof(SoundComponent))]
        [Tooltip("The GameObject with the SoundComponent attached.")]
        public FsmOwnerDefault soundComponentGameObject;

        [RequiredField]
        [Tooltip("The Id of the SoundEvent that must be triggered.")]
        public FsmString soundEventId;

        private GameObject m_GO;
        private ObjectId m_soundEventId;
        private SoundComponent m_soundComponent = null;
        private GameObject m_chachedSoundComponentGO;

        public override void Reset()
		{
			base.Reset();

            soundComponentGameObject = null;
            soundEventId = null;
        }

        public override void Awake()
		{
			base.Awake();

            // The event id is fixed at Awake from the value soundEventId has then.
            m_soundEventId = new ObjectId(soundEventId.Value, ObjectId.Usage.Animator);
        }

        public override void OnEnter()
		{
			// Only the owner-default object is used here, with no id-based scene lookup.
			m_GO = Fsm.GetOwnerDefaultTarget(soundComponentGameObject);

            if (this.RefreshCache<SoundComponent>(m_GO, ref m_chachedSoundComponentGO, ref m_soundComponent))
			{
                // The cue is sent only to an event that is playing now; otherwise the action just
                // finishes.
                if (m_soundComponent.IsPlaying(m_soundEventId))
                {
                    m_soundComponent.TriggerCue(m_soundEventId);
                }
            }

            Finish();
        }
    }

    /// <summary>
    /// Trigger a SoundEvent parameter.
    /// </summary>
    [ActionCategory("DTales/Audio")]
    [Tooltip("Trigger a SoundEvent parameter.")]
    public class SoundEventTriggerParameter : FsmStateAction
    {
        [RequiredField]
        [CheckForComponent(typeof(SoundEventParameterTrigger))]
        [Tooltip("The GameObject with the SoundEventParameterTrigger attached.")]
        public FsmOwnerDefault soundEventParameterTriggerGameObject;

        private SoundEventParameterTrigger m_soundEventParameterTrigger = null;
        private GameObject m_chachedSoundEventParameterTriggerGO = null;

        public override void Reset()
        {
            base.Reset();

            m_soundEventParameterTrigger = null;
            m_chachedSoundEventParameterTriggerGO = null;
        }

        public override void OnEnter()
        {
            // The target is resolved on each entry, and TriggerParameters runs only if
            // RefreshCache reports success.
            var go = Fsm.GetOwnerDefaultTarget(soundEventParameterTriggerGameObject);

            if (this.RefreshCache<SoundEventParameterTrigger>(go, ref m_chachedSoundEventParameterTriggerGO, ref m_soundEventParameterTrigger))
            {
                m_soundEventParameterTrigger.TriggerParameters();
            }

            Finish();
        }
    }
}
