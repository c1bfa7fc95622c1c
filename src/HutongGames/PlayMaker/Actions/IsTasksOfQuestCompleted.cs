/*
 * Asks the QuestSystem singleton whether the tasks of a chosen type in a quest are completed, and
 * writes the answer to a bool. It checks on entering the state and, if everyFrame is set, on every
 * update. If no instance exists on entry, it logs an error and finishes without writing anything.
 */
using UnityEngine;
using Storybook;
using HutongGames.PlayMaker;


namespace HutongGames.PlayMaker.Actions {

	[ActionCategory("DTales/QuestSystem")]
	[Tooltip("Check if tasks of a given type of a quest are completed.")]
	public class IsTasksOfQuestCompleted : FsmStateAction
	{
		[RequiredField]
		[Tooltip("The Id of the quest.")]
		public FsmString questId;

		[RequiredField]
		[ObjectType(typeof(Task.TaskType))]
		[Tooltip("The type of the quest task.")]
		public FsmEnum taskType;

		[RequiredField]
		[UIHint(UIHint.FsmBool)]
		[Tooltip("Store the distance in a float variable.")]
		public FsmBool storeResult;

		[Tooltip("Repeat every frame while the state is active.")]
		public bool everyFrame;

		private QuestSystem m_questSystem;
		
		public override void Reset()
		{
			base.Reset();
			questId = null;
			taskType = null;
			storeResult = null;
			everyFrame = false;
		}
		
		public override void OnEnter()
		{
			// The instance is fetched on each entry and reused by OnUpdate, so updates assume it
			// stayed valid.
			m_questSystem = QuestSystem.Instance;
			if (m_questSystem == null) {
				Debug.LogError ("QuestSystem instance is null.");
				Finish ();
				return;
			}

			DoIsTasksOfQuestCompleted();
			
			if (!everyFrame)
			{
				Finish();
			}
		}
		
		public override void OnUpdate()
		{
			DoIsTasksOfQuestCompleted();
		}
		
		private void DoIsTasksOfQuestCompleted()
		{
			// A fresh ObjectId is built from the quest string on every call, and the FsmEnum value
			// is cast back to Task.TaskType.
			storeResult.Value = m_questSystem.IsTasksOfQuestCompleted (new ObjectId (questId.Value, ObjectId.Usage.Animator), (Task.TaskType)taskType.Value);
		}
	}
}
