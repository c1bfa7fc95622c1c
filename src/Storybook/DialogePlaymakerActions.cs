using UnityEngine;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace Storybook
{
    /// @ingroup Cutscene
    /// <summary>
    /// Removes the Brigade from the Talking state in order to enable brigade to regain control.
    /// 
    /// Also allows brigadeInputManager to accept brigade actions.
    /// </summary>
    public class EndDialogActionScript : FsmStateAction
    {
        [RequiredField]
        [Tooltip("Brigade SceneReference ID")]
        public FsmString BrigadeStringReference;
        private Brigade mBrigade;
        /// <summary>
        /// The id is reused and only its value is replaced on each entry to the state.
        /// </summary>
        private ObjectId mBrigadeRefId = new ObjectId("Brigade Ref Id", ObjectId.Usage.Animator);

        public override void Reset()
        {
            BrigadeStringReference = string.Empty;
        }

        public override void OnEnter()
        {
            base.OnEnter();
            // The id is taken from the FSM string each time, so a variable bound to it can change
            // between entries.
            mBrigadeRefId.SetId(BrigadeStringReference.Value);

            GameObject brigade = SceneReferenceSystem.Instance.Get(mBrigadeRefId);
            if (brigade == null)
            {
                Debug.LogError("Unable to get reference to Brigade");
                // Finish is called on every path so the FSM never stalls in this state.
                Finish();
                return;
            }

            mBrigade = brigade.GetComponent<Brigade>();
            if (mBrigade == null)
            {
                Debug.LogError("Missing reference to Brigade");
                Finish();
                return;
            }

            // Speaking is cleared before input is unlocked, so returned input is not handled while
            // the character still counts as talking.
            mBrigade.SetSpeaking(false);
            BrigadeInputManager.Instance.LockBrigadeActions(false);
            Finish();
        }
    }
    
    /// @ingroup Common
    /// <summary>
    /// Get the last line Id from dialog system. This action is required when 
    /// a Playmaker Fsm needs to wait for a dialog to end and for the last input
    /// pressed.
    /// </summary>
    [ActionCategory("DTales/Dialogs")]
    public class GetLastLineIdActionScript : FsmStateAction
    {
        [Required]
        [Tooltip("Storage for Line Id, int based")]
        public FsmInt LineIdStorage;

        public override void OnEnter()
        {
            base.OnEnter();

            ObjectId dialogLastLine = DialogSystem.Instance.GetLastLine();
            // Only the numeric Id of the last line is stored; its name is lost.
            LineIdStorage.Value = dialogLastLine.Id;
            Finish();
        }
    }
}
