/*
 * Reports a quest task as completed to the QuestSystem singleton once on entry, then finishes. The
 * quest is identified by an ObjectId built from questId, and the task by the chosen Task.TaskType.
 */
using UnityEngine;
using Storybook;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("PrileRel/QuestSystem")]
    [Tooltip("Set completed a task of a quest.")]
    public class SetTaskCompleted : FsmStateAction
    {
        [RequiredField]
        [Tooltip("The Id of the quest.")]
        public FsmString questId;

        [RequiredField]
        [ObjectType(typeof(Task.TaskType))]
        [Tooltip("The type of the quest task.")]
        public FsmEnum taskType;

        public override void Reset()
        {
            base.Reset();
        }

        public override void OnEnter()
        {
            QuestSystem questSystem = QuestSystem.Instance;
            if (null != questSystem)
            {
                // A new ObjectId is built on every entry from the current questId value. With no
                // QuestSystem instance, only an error is logged.
                questSystem.SetTaskCompleted(new ObjectId(questId.Value, ObjectId.Usage.Animator), (Task.TaskType)taskType.Value);
            }
            else
            {
                Debug.LogError("QuestSystem instance is null.");
            }

            Finish();
        }
    }
}
