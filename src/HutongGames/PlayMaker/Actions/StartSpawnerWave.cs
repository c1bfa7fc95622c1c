/*
 * Tells the SpawnerCoordinator on the target object to start its next wave each time the state is
 * entered, then finishes. The coordinator is resolved on every entry through RefreshCache into two
 * cache fields, and the call is made on the cached reference right after.
 */
using HutongGames.PlayMaker;
using Storybook;
using Storybook.Utils;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	/// <summary>
    /// Start the next Spawner Wave.
    /// </summary>
    [ActionCategory("DTales/Spawner")]
	[Tooltip("Start the next Spawner Wave.")]
	public class StartSpawnerWave : FsmStateAction {
        [RequiredField]
        [CheckForComponent(typeof(SpawnerCoordinator))]
        [Tooltip("The GameObject with the SpawnerCoordinator attached.")]
        public FsmOwnerDefault spawnerCoordinatorGO;

        private SpawnerCoordinator m_spawnerCoordinator = null;
        private GameObject m_spawnerCoordinatorGO = null;

        public override void Reset ()
        {
            base.Reset();
            spawnerCoordinatorGO = null;
        }

		public override void OnEnter () {
            GameObject go = Fsm.GetOwnerDefaultTarget(spawnerCoordinatorGO);
            this.RefreshCache<SpawnerCoordinator>(go, ref m_spawnerCoordinatorGO, ref m_spawnerCoordinator);

            DoStartSpawnerWave();
        }

        private void DoStartSpawnerWave()
        {
            // Finish comes right after the call, so the action ends in the same frame it is
            // entered.
            m_spawnerCoordinator.StartNextWave();

            Finish();
        }
	}
}
