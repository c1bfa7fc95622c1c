/*
 * PlayMaker actions that script a dialog scene. PrepareStartDialog walks the brigade toward a
 * target and locks its input. StartDialog selects a dialog and shows its first line. StepDialog
 * advances and sends ContinueEvent once the next line has shown or the dialog has ended.
 * WaitInteraction hides the current balloon when the player interacts. GetSpeakerDummy hands the
 * current speaker's camera dummy to the FSM, and ToggleHud shows or hides the HUD and finishes
 * when that completes.
 */
using UnityEngine;

namespace Storybook
{
    using HutongGames.PlayMaker;
    using Storybook.Actions;

    #region DTales Specific Actions

    /// <summary>
    /// Get Speaker's camera dummy
    /// </summary>
    [ActionCategory("DTales/Dialogs")]
    public class GetSpeakerDummyActionScript : FsmStateAction
    {
        [Required]
        [Tooltip("Storage for the Camera Dummy of the current speaker")]
        public FsmGameObject CameraDummyStorage;

        public override void OnEnter()
        {
            base.OnEnter();

            // Relies on a dialog having been started, since the speaker is found from the last
            // shown line.
            ISpeaker speakerGO = DialogSystem.Instance.GetCurrentSpeaker();

            if( speakerGO == null )
            {
                Debug.LogError("Speaker is null!");
                return;
            }

            // Speakers that do not use absolute screen-space coordinates supply their camera
            // dummy; the others store null.
            if( !speakerGO.UseAbsoluteScreenSpaceCoordinates() )
            {
                GameObject toBePlaced = speakerGO.GetCameraDummy();

                if( toBePlaced == null )
                {
                    Debug.LogError("Dummy Object for speaker is null!");
                    return;
                }

                CameraDummyStorage.Value = toBePlaced;
                Finish();
            }
            else
            {
                // Null dummy target: if target is null the entity tries follow
                // camera dummy!
                CameraDummyStorage.Value = null;
                Finish();
            }
        }
    }

    //------------------------------------------------------------------------//

    [ActionCategory("DTales/Dialogs")]
    public class PrepareStartDialogActionScript : FsmStateAction
    {
        [RequiredField]
        [Tooltip("Brigade SceneReference ID.")]
        public FsmString BrigadeStringReference;

        [RequiredField]
        [Tooltip("Position the Brigade should reach.")]
        public FsmGameObject TargetGameObjectFSM;

        [RequiredField]
        [Tooltip("Brigade speed under which, it is considered not moving")]
        public float MaxSpeedTreshold = .5f;

        [RequiredField]
        [Tooltip("Brigade distance under which, it is considered arrived to the target")]
        public float DistanceTresholdMax = .7f;

        [RequiredField]
        [Tooltip("Brigade step size")]
        public float MinStepSize = .3f;

        [RequiredField]
        [Tooltip("Speaking Side of the brigade")]
        [ObjectType(typeof(CharacterSide))]
        public FsmEnum brigadeSpeakingSide;

        [RequiredField]
        [Tooltip("Time above which the Brigade movement is considered ended.")]
        public FsmFloat MaxMovementTime = 5f;

        /// <summary>
        /// Set in OnEnter and read every fixed update to measure the horizontal gap.
        /// </summary>
        private Transform mBrigadeTransform;
        private Transform mTargetTransform;
        private Brigade mBrigade;

        private float mLastDelta;

        private Character mFirstChara;

        /// <summary>
        /// Reused on every entry; only its id is replaced with the brigade reference string.
        /// </summary>
        private ObjectId mBrigadeRefId = new ObjectId("Brigade Ref Id", ObjectId.Usage.Animator);
        private float m_startMovementTime;

        public override void Reset()
        {
            BrigadeStringReference = string.Empty;
            TargetGameObjectFSM = null;
            brigadeSpeakingSide = CharacterSide.LEFT;
        }

        public override void OnEnter()
        {
            base.OnEnter();

            //--------------------------------------------------------------------//
            // Sets Brigade referece and set brigade instruction
            //--------------------------------------------------------------------//
            mBrigadeRefId.SetId(BrigadeStringReference.Value);
            // Each failed lookup below logs and finishes the action at once, so movement never
            // starts.
            GameObject brigadeGO = SceneReferenceSystem.Instance.Get(mBrigadeRefId);

            if( brigadeGO == null )
            {
                Debug.LogError("Unable to get reference to Brigade");
                Finish();
                return;
            }

            mBrigade = brigadeGO.GetComponent<Brigade>();

            if( mBrigade == null )
            {
                Debug.LogError("Missing reference to Brigade");
                Finish();
                return;
            }

            //--------------------------------------------------------------------//
            // Get target GameObject and its transform
            //--------------------------------------------------------------------//
            if( TargetGameObjectFSM.IsNone )
            {
                Debug.LogError("Position brigade Target is null !!");
                Finish();
                return;
            }

            GameObject targetGO = TargetGameObjectFSM.Value;

            if( targetGO == null )
            {
                Debug.LogError("Position brigade Target is null !!");
                Finish();
                return;
            }

            // Distances are measured from the formation reference, not from any single character.
            mBrigadeTransform = mBrigade.GetFormationManager().GetFormationReference().transform;
            mTargetTransform = targetGO.transform;

            //--------------------------------------------------------------------//
            // Action begin!
            //--------------------------------------------------------------------//
            PrepareBrigade();
        }

        public override void OnPreprocess()
        {
            // Without this the FSM would not call OnFixedUpdate, and the brigade would never be
            // steered.
            Fsm.HandleFixedUpdate = true;
        }

        private void PrepareBrigade()
        {
            BrigadeInputManager.Instance.LockBrigadeActions(true);

            // activate dialog formation immediately
            FormationManager formationManager = mBrigade.GetFormationManager();
            formationManager.ActivateDefaultFormation(-1f);

            // face the correct direction
            mBrigade.SetSpeaking(true);
            mBrigade.SetSpeakingSide( (CharacterSide) brigadeSpeakingSide.Value );

            // Get one of the leader's character
            mFirstChara = mBrigade.GetCharacterAt(0);

            // Marks the start time that MaxMovementTime is measured against.
            m_startMovementTime = GameTimeManager.Instance.GetTime();
        }

        /// <summary>
        /// Each physics step steers the brigade by setting BrigadeInputManager.Horizontal from the
        /// horizontal gap to the target. It stops when the brigade is both slow enough and close
        /// enough, or when the time limit has passed. The input is the gap's magnitude clamped
        /// between MinStepSize and 1, signed toward the target. With the defaults, a gap of -0.1
        /// gives max(0.3, 0.1) = 0.3, then -0.3, and a gap of 2.5 gives 1.
        /// </summary>
        public override void OnFixedUpdate()
        {
            base.OnFixedUpdate();

            // Adjust movement
            Vector2 velocity = mFirstChara.RigidBody.velocity;
            float deltaMovement = mTargetTransform.position.x - mBrigadeTransform.position.x;

            bool movementTimeReached 
                = ( GameTimeManager.Instance.GetTime() - m_startMovementTime ) >= MaxMovementTime.Value;

            if( ( Mathf.Abs( velocity.magnitude ) <= MaxSpeedTreshold &&
               Mathf.Abs( deltaMovement ) <= DistanceTresholdMax ) 
                || movementTimeReached )
            {
                // Input is zeroed before finishing so the brigade does not keep walking.
                BrigadeInputManager.Instance.Horizontal = 0.0f;

                Finish();
                return;
            }

            BrigadeInputManager.Instance.Horizontal = Mathf.Min(
                Mathf.Max(MinStepSize, Mathf.Abs(deltaMovement) ) , 1.0f
                );

            // Unity's Mathf.Sign returns 1 for zero, so a zero gap still pushes right at
            // MinStepSize.
            BrigadeInputManager.Instance.Horizontal *= Mathf.Sign(deltaMovement);
        }
    }

    //------------------------------------------------------------------------//

    [ActionCategory("DTales/Dialogs")]
    public class StartDialogActionScript : FsmStateAction
    {
        [RequiredField]
        [Tooltip("Which Dialog Should we play?")]
        public FsmString DialogId;

        private ObjectId mDialogId = new ObjectId("Dialog Id", ObjectId.Usage.Animator);

        public override void OnEnter()
        {
            base.OnEnter();

            // A missing dialog id finishes the action without starting anything.
            if( string.IsNullOrEmpty( DialogId.Value ) )
            {
                Debug.LogError("No Dialog to play!");
                Finish();
                return;
            }

            mDialogId.SetId(DialogId.Value);

            // The first line is shown by DialogSystem itself, so the action finishes without
            // waiting for the balloon.
            DialogSystem.Instance.StartDialog(mDialogId);

            Finish();
        }
    }

    //------------------------------------------------------------------------//
    [ActionCategory("DTales/Dialogs")]
    public class StepDialogActionScript : FsmStateAction
    {
        [RequiredField]
        [Tooltip("Event to Send on Continue")]
        public FsmEvent ContinueEvent;

        private ListenerMethod mOnProgressMethod;

        public override void Awake()
        {
            base.Awake();
            // Created once and reused, so DialogSystem always receives the same listener from this
            // action.
            mOnProgressMethod = new ListenerMethod(OnDialogProgress);
        }

        public override void OnEnter()
        {
            base.OnEnter();
            // DialogSystem keeps the listener and calls it when the next line's balloon finishes
            // showing, or directly when the dialog ends.
            DialogSystem.Instance.Step(mOnProgressMethod);
        }

        /// <summary>
        /// Sends ContinueEvent and then finishes the action; the action stays active until this
        /// call arrives.
        /// </summary>
        private void OnDialogProgress()
        {
            Fsm.Event(ContinueEvent);
            Finish();
        }
    }

    #endregion //DTales Specific Actions
}

namespace Storybook.Actions
{
    using HutongGames.PlayMaker;
    using UnityEngine.Events;

    /// <summary>
    /// Shows or hides the HUD found through the scene reference id and finishes only when the GUI
    /// reports completion.
    /// </summary>
    public class ToggleHudActionScript : FsmStateAction
    {
        [RequiredField]
        [Tooltip("Hud gui Scene Reference")]
        public bool Hide;

        /// <summary>
        /// The Cross Reference must the same as the one present inside the Scene Reference
        /// component attached to the reference object
        /// </summary>
        [RequiredField]
        [Tooltip("Hud gui Scene Reference")]
        public string HudCrossReferenceId = "HudGUI";

        private ObjectId mHudSceneRefId = new ObjectId(string.Empty, ObjectId.Usage.Animator);


        public override void OnEnter()
        {
            if( string.IsNullOrEmpty( HudCrossReferenceId ) )
            {
                Debug.LogError("Hud cross refrence is null!");
                return;
            }

            // The string is applied to a reused ObjectId before the scene reference lookup.
            mHudSceneRefId.SetId( HudCrossReferenceId );
            SceneReferenceSystem sceneRefSystem = SceneReferenceSystem.Instance;
            GameObject sceneRef = sceneRefSystem.Get(mHudSceneRefId);

            HudGUI gui = sceneRef.GetComponent<HudGUI>();

            if( gui == null )
            {
                Debug.LogError("Hud doesn't have GUI component!");
                return;
            }

            if( Hide )
            {
                // Finish is deferred to OnCompletion, so the state waits until the hide or show
                // animation ends.
                gui.Hide(OnCompletion);
            }
            else
            {
                gui.Show(OnCompletion);
            }
        }

        private void OnCompletion()
        {
            Finish();
        }
    }
}

namespace Storybook
{
    using HutongGames.PlayMaker;

    /// <summary>
    /// If the dialog is already finished on entry, it sends EndEvent and finishes. Otherwise it
    /// checks the brigade's interaction input each frame until DialogSystem accepts a hide, then
    /// finishes once the balloon is hidden, without sending EndEvent.
    /// </summary>
    public class WaitInteractionActionScript : FsmStateAction
    {
        [RequiredField]
        [Tooltip("Event to Send on End")]
        public FsmEvent EndEvent;

        private ListenerMethod mOnHiddenMethod;

        private bool mRegistered = false;

        public override void Awake()
        {
            base.Awake();
            mOnHiddenMethod = new ListenerMethod(OnDialogHidden);
        }

        public override void OnEnter()
        {
            base.OnEnter();

            // Cleared on each entry so a new wait can request another hide.
            mRegistered = false;

            if( DialogSystem.Instance.IsFinished() )
            {
                Fsm.Event(EndEvent);
                Finish();
            }
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            // A refused hide leaves mRegistered false and is retried on the next frame with
            // interaction input; an accepted one stops further requests.
            if( !mRegistered && Brigade.BrigadeInputManager.Interaction )
            {
                mRegistered = DialogSystem.Instance.Interact(mOnHiddenMethod);
            }
        }

        private void OnDialogHidden()
        {
            Finish();
        }
    }
}
