/*
 * Checks, once or every frame, whether an area trigger collider touches any layer of the enemy
 * group of a character. A hit sends the found event and refills a grace timer. Misses count that
 * timer down, and the not-found event fires once it reaches zero, so short gaps in contact are
 * ignored. Components are fetched again only when their object changes.
 */
using Storybook;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions{

	[ActionCategory("DTales/Enemies")]
	[Tooltip("Test if inside an area trigger exist same character that is an enemy of the action owner.")]
	public class LookingForEnemies : FsmStateAction
	{
		#region fields
		[RequiredField]
		[Tooltip("The GameObject with the Character Component")]
		public FsmOwnerDefault gameObject;

		[Tooltip("Object to use to limit the searching area")]
		public FsmGameObject areaTriggerGO;

		[Tooltip("Amount of time to wait to consider an enemy not in the searching area")]
		public FsmFloat notFoundWaitTime = 0.15f;

		public FsmEvent foundEvent;

		public FsmEvent notFoundEvent;

		[Tooltip("Repeat every frame")]
		public bool everyFrame;

		Character m_characterComponent;

		GameObject m_cachedCharaGO;

		Collider2D m_areaTrigger;

		GameObject m_cachedAreaTriggerGO;

		float m_notFoundWaitTimer;
		#endregion

		#region public interface
		public override void Reset()
		{
			areaTriggerGO = null;
			gameObject = null;
			everyFrame = false;
			notFoundWaitTime = 0.15f;
		}

		public override void OnEnter()
		{
			DoFindEnemies();
			if (!everyFrame)
			{
				Finish();
			}
		}
		public override void OnUpdate()
		{
			DoFindEnemies();
		}
		#endregion

		#region helper

		void DoFindEnemies()
		{
			// When the owner option is anything other than UseOwner, the character comes from the
			// object variable.
			GameObject startGO = gameObject.OwnerOption != OwnerDefaultOption.UseOwner ? gameObject.GameObject.Value : Owner;
			UpdateChache(startGO, ref m_cachedCharaGO, ref m_characterComponent);
			if( m_characterComponent != null )
			{
				CharacterGroup enemyGroup = Character.CharacterGroupManager.GetEnemyGroup(m_characterComponent);
				// The enemy group is turned into a layer mask through the game database, and the
				// trigger is then tested against that mask.
				LayerMask layers = GameDB.Instance.layerGroup.GetLayerByGroup(enemyGroup);

				UpdateChache(areaTriggerGO.Value, ref m_cachedAreaTriggerGO, ref m_areaTrigger);
				if( m_areaTrigger != null && m_areaTrigger.IsTouchingLayers(layers) )
				{
					m_notFoundWaitTimer = notFoundWaitTime.Value;
					Fsm.Event(foundEvent);
					return;
				}
			}

			// The timer starts at zero, so the first miss sends the not-found event at once. A
			// missing character skips the test and counts down here too.
			m_notFoundWaitTimer -= Time.deltaTime;
			if( m_notFoundWaitTimer <= 0f )
			{
				Fsm.Event(notFoundEvent);
			}
		}

		T UpdateChache<T>(GameObject go, ref GameObject chachedGO, ref T component)
		{
			// A null object leaves both caches as they were, so a previously cached component
			// stays in use.
			if (go == null)
			{
				return default(T);
			}

			// The component is looked up again when none is cached or the object has changed.
			if (component == null || chachedGO != go)
			{
				component = go.GetComponent<T>();
				chachedGO = go;
				if (component == null)
				{
					LogWarning("Missing component: " + typeof(T).FullName + " on: " + go.name);
				}

			}

			return default(T);
		}
		#endregion
	}
}
