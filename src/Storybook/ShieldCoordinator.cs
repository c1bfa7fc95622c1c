/*
 * Keeps a shield rig on a protected enemy and moves its two generator bodies between anchor
 * points. Each fixed step, the rig copies the enemy's position, except that x is held while a side
 * body collides and the enemy moves further that way. When the enemy is on the ground, each side
 * body is lifted to a set height above the terrain. In the transforming behaviors, a random
 * countdown first raises a one-frame pre-move flag and then releases the generators' springs. The
 * generators are walked to the end anchors of the current permutation couple, reattached there,
 * and a new couple is chosen that starts where this one ended. Random impulses shake both
 * generators on a separate timer. LastFrameUpdate clears the pre-move flag and the attack validity
 * at the end of each frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;



namespace Storybook
{
	/// @ingroup Story
	/// <summary>
	/// Controls the behaviours, position and actions of the CharacterShield.
	/// </summary>
	public class ShieldCoordinator : MonoBehaviour, IHittable, ILastUpdateListener
	{
		/// <summary>
		/// The TRANSFORMING variants turn on permutation movement in FixedUpdate, and the REFILLING
		/// variants turn on the refill object in ConfigureRefillData.
		/// </summary>
		public enum GeneratorBehavior
		{
			BASIC,
			TRANSFORMING,
			REFILLING,
			TRANSFORMING_REFILLING
		}
		



		/// <summary>
		/// Relative positions of the bodies that a Generator could travel.
		/// </summary>
		[Serializable]
		public class Permutation
		{
			/// <summary>Generator's starting position.</summary>
			public int startPositionIndex;
			/// <summary>Generator's ending position.</summary>
			public int endPositionIndex;
		}



		/// <summary>
		/// Each couple that the generators will perform randomly with the others
		/// in the permutationList.
		/// </summary>
		[Serializable]
		public class PermutationCouple
		{
			/// <summary>
			/// Both couples index into positionList. A couple can only follow another whose end
			/// indices equal its own start indices.
			/// </summary>
			public Permutation firstGenerator;
			public Permutation secondGenerator;
		}





		[Header("Generic configuration")]
		public GameObject protectedEnemy;
		public GeneratorBehavior behavior;
		public GameObject firstGenerator;
		public GameObject secondGenerator;

		[Header("Transform configuration")]
		public LayerMask terrainLayer;
		public float sideBodiesTerrainDistance;
		public ShieldBody leftBody;
		public ShieldBody rightBody;
		/// <summary>
		/// List of Transform which the Generator will travel.
		/// </summary>
		public List<Transform> positionList;
		/// <summary>
		/// List of the combinations between both Generators.
		/// </summary>
		public List<PermutationCouple> permutationList;
		/// <summary>
		/// Number that indicate the first index of permutationList.
		/// </summary>
		public int startPermutationIndex;
		/// <summary>
		/// Time interval for each transformation.
		/// </summary>
		/// <remarks>
		/// In order to modify the transformation speed, <c>transformSpeedMin</c> and 
		/// <c>transformSpeedMax</c> must be edited.
		/// </remarks>
		public float transformWaitTimeMin;
		/// <summary>
		/// Time interval for each transformation.
		/// </summary>
		/// <remarks>
		/// In order to modify the transformation speed, <c>transformSpeedMin</c> and 
		/// <c>transformSpeedMax</c> must be edited.
		/// </remarks>
		public float transformWaitTimeMax;
		/// <summary>
		/// Determine the duration of the pre-move animation
		/// </summary>
		public float transformPreMoveAnimationTime;
		/// <summary>
		/// Minimum speed of the permutated shields, this value is expected to be a lower
		/// number than <c>transformSpeedMax</c>.
		/// </summary>
		public float transformSpeedMin;
		/// <summary>
		/// Maximum speed of the permutated shields, this value is expected to be a higher
		/// number than <c>transformSpeedMin</c>.
		/// </summary>
		public float transformSpeedMax;

		[Header("Damage configuration")]
		public GameObject damage;

		[Header("Refill configuration")]
		public GameObject refill;

		/// <summary>
		/// Tolerance allowed to pass to next permutation.
		/// </summary>
		public float permutationDistanceTolerance = 0.1f;
		/// <summary>
		/// Source of forces which complement permutation randomness
		/// </summary>
		[Header("Generator configuration")]
		public float generatorImpulseStrength = 1.0f;
		/// <summary>
		/// Time (in seconds) needed until the next impulse is applied.
		/// </summary>
		/// <remarks>
		/// This affects the transform method.
		/// </remarks>
		public float generatorImpulseWaitTime = 1.0f;

		/// <summary>
		/// Rebuilt for each permutation with only the couples that can follow the current one.
		/// </summary>
		private List<PermutationCouple> m_compatiblePermutationList = new List<PermutationCouple>();
		private PermutationCouple m_currentPermutation = new PermutationCouple();
		private Character m_protectedCharacter;
		/// <summary>
		/// Target of the first generator in this transform's local space: the anchor's
		/// localPosition plus its parent's localPosition, turned into world space with
		/// TransformPoint.
		/// </summary>
		private Vector3 m_firstGeneratorLP;
		private Vector3 m_secondGeneratorLP;
		private CapsuleCollider2D m_leftBodyCollider;
		private CapsuleCollider2D m_rightBodyCollider;
		private Rigidbody2D m_firstGeneratorRigidbody;
		private Rigidbody2D m_secondGeneratorRigidbody;
		/// <summary>
		/// Armed once per permutation, so IsPreMove is set on only one frame of each cycle.
		/// </summary>
		private bool m_preMoveAnimation;
		private bool m_isPreMove;
		/// <summary>
		/// Makes UpdateGeneratorPosition release both springs only on its first call of a
		/// permutation.
		/// </summary>
		private bool m_startPermutation;
		private float m_transformWaitTime;
		/// <summary>
		/// Counts down in step with m_transformWaitTime but begins transformPreMoveAnimationTime
		/// seconds lower, so it reaches zero first.
		/// </summary>
		private float m_transformPreMoveAnimationTime;
		private float m_transformSpeed;
		private bool m_isRefilling;
		private float m_generatorImpulseWaitTime;
		private AttackInfo m_receivedAttackInfo = new AttackInfo();



		/// <summary>
		/// Indicates wheter the generator is in pre-move
		/// </summary>
		public bool IsPreMove
		{
			// Set by GeneratorPreMove and cleared again by LastFrameUpdate at the end of the same
			// frame.
			get { return m_isPreMove; }
		}

		/// <summary>
		/// Indicates wheter the generator is in refill mode
		/// </summary>
		public bool IsRefilling
		{
			get { return m_isRefilling; }
			set { m_isRefilling = value; }
		}

		/// <summary>
		/// Contains ReceivedAttackInfo
		/// </summary>
		public AttackInfo ReceivedAttackInfo
		{
			get { return m_receivedAttackInfo; }
			set { m_receivedAttackInfo = value;	}
		}



		/// @copydoc ILastUpdateListener::LastFrameUpdate()
		public void LastFrameUpdate()
		{
			// Resetting these flags here limits a pre-move or a received attack to the frame in
			// which it happened.
			m_isPreMove = false;
			m_receivedAttackInfo.IsValid = false;
		}


		void OnEnable()
		{
			LastUpdateObserver lastUpdateObserver = LastUpdateObserver.Instance;
			if (lastUpdateObserver != null)
				lastUpdateObserver.Register(gameObject, this);
		}


		void Start()
		{
			m_protectedCharacter = protectedEnemy.GetComponent<Character>();

			m_leftBodyCollider = leftBody.GetComponent<CapsuleCollider2D>();
			m_rightBodyCollider = rightBody.GetComponent<CapsuleCollider2D>();
			m_firstGeneratorRigidbody = firstGenerator.GetComponent<Rigidbody2D>();
			m_secondGeneratorRigidbody = secondGenerator.GetComponent<Rigidbody2D>();

			// Only the end indices of this starting couple are used: ConfigurePermutationData
			// picks the first moving couple from those that start there. permutationList must hold
			// at least one such couple.
			m_currentPermutation = permutationList[startPermutationIndex];
			ConfigurePermutationData(true);
			ConfigureRefillData();
			ConfigureGeneratorData();

			// Unlike OnEnable, this call needs LastUpdateObserver.Instance to exist.
			LastUpdateObserver.Instance.Register(gameObject, this);
		}


		void FixedUpdate()
		{
			UpdatePosition();

			if (behavior == GeneratorBehavior.TRANSFORMING || behavior == GeneratorBehavior.TRANSFORMING_REFILLING)
            {
				// Example: with a wait of 3 s and a pre-move time of 0.5 s, the pre-move flag is
				// raised at 2.5 s and movement begins at 3 s.
				m_transformPreMoveAnimationTime -= Time.deltaTime;

				if (m_transformPreMoveAnimationTime <= 0)
                {
					GeneratorPreMove();
				}

				// The timer is not reset here, so UpdateGeneratorPosition runs on every fixed step
				// until both generators arrive and ConfigurePermutationData draws a new wait.
				m_transformWaitTime -= Time.deltaTime;
				if (m_transformWaitTime <= 0)
                {
					UpdateGeneratorPosition();
				}
			}

			// Runs for every behavior, including BASIC.
			m_generatorImpulseWaitTime -= Time.deltaTime;
			if (m_generatorImpulseWaitTime <= 0) {
				ApplyGeneratorImpulse();
			}
		}

		void OnDisable()
		{
			LastUpdateObserver lastUpdateObserver = LastUpdateObserver.Instance;
			if (lastUpdateObserver != null)
				lastUpdateObserver.Unregister(gameObject);
		}



		/// <summary>
		/// Holds x when the enemy would drag the rig further into a blocked side. Example: if
		/// leftBody collides and the enemy is left of the rig, x stays put; once the enemy moves
		/// right of the rig, x follows it again. y always follows.
		/// </summary>
		private void UpdatePosition()
		{
			bool update_x_postion = true;

			if (leftBody.IsColliding) {
				update_x_postion = protectedEnemy.transform.position.x > transform.position.x;
			}
            else if (rightBody.IsColliding) {
				update_x_postion = protectedEnemy.transform.position.x < transform.position.x;
			}

			Vector3 new_position = transform.position; 
			if (update_x_postion) {
				new_position.x = protectedEnemy.transform.position.x;
			}
			new_position.y = protectedEnemy.transform.position.y;
			transform.position = new_position;

            if (m_protectedCharacter.IsOnGround)
            {
                // The following code snippet prevents sides bodies of disrupt the terrain overlaping
                Vector3 left_side_position = m_leftBodyCollider.bounds.center;
                float right_side_length = m_leftBodyCollider.bounds.size.y;
                // Casts down from the collider's centre for the collider's full height, so only
                // terrain within that reach is found.
                RaycastHit2D left_side_hit = Physics2D.Raycast(left_side_position, Vector3.down, right_side_length, terrainLayer);
                if (left_side_hit.collider != null)
                {        
                    // Sets the body's bottom sideBodiesTerrainDistance above the hit point.
                    // Example: extents 0.5, clearance 0.1 and ground hit at 0.3 give a lift of
                    // 0.3, which leaves the bottom 0.1 above the ground. A hit farther down than
                    // extents plus clearance gives a negative value and moves the body down.
                    float distance_to_move = sideBodiesTerrainDistance + m_leftBodyCollider.bounds.extents.y - left_side_hit.distance;
                    leftBody.transform.Translate(0.0f, distance_to_move, 0.0f); // we want our child to do this transform, not the parent
                }

                // Now we do the same with the other side body
                Vector3 right_side_position = m_rightBodyCollider.bounds.center; 
                float left_side_length = m_rightBodyCollider.bounds.size.y;
                RaycastHit2D right_side_hit = Physics2D.Raycast(right_side_position, Vector3.down, left_side_length, terrainLayer);
                if (right_side_hit.collider != null)
                {
                    float distance_to_move = sideBodiesTerrainDistance + m_rightBodyCollider.bounds.extents.y - right_side_hit.distance;
                    rightBody.transform.Translate(0.0f, distance_to_move, 0.0f); 
                }
            }
		}


		private void ConfigurePermutationData(bool configureStartPosition = false)
		{
			// Draws a new wait and speed for each permutation, both inclusive of the min and max
			// values.
			m_transformWaitTime = UnityEngine.Random.Range(transformWaitTimeMin, transformWaitTimeMax);
			m_transformSpeed = UnityEngine.Random.Range(transformSpeedMin, transformSpeedMax);
			// If the pre-move time is longer than the wait, this value is negative and the
			// pre-move flag is raised on the first step.
			m_transformPreMoveAnimationTime = m_transformWaitTime - transformPreMoveAnimationTime;

			FillCompatiblePermutationList();
			// The integer overload leaves out the upper bound, so any index of the list can be
			// drawn.
			int randomPermutation = UnityEngine.Random.Range(0, m_compatiblePermutationList.Count);
			m_currentPermutation = m_compatiblePermutationList[randomPermutation];

			m_firstGeneratorLP = positionList[m_currentPermutation.firstGenerator.startPositionIndex].localPosition;
			m_firstGeneratorLP += positionList[m_currentPermutation.firstGenerator.startPositionIndex].parent.transform.localPosition;
			m_secondGeneratorLP = positionList[m_currentPermutation.secondGenerator.startPositionIndex].localPosition;
			m_secondGeneratorLP += positionList[m_currentPermutation.secondGenerator.startPositionIndex].parent.transform.localPosition;

			// Only the first setup teleports the generators. The springs are turned off during the
			// teleport and then attached to the parent of each start anchor.
			if (configureStartPosition) {
				EnableGeneratorJoint(firstGenerator, null, false);
				EnableGeneratorJoint(secondGenerator, null, false);

				m_firstGeneratorRigidbody.transform.position = transform.TransformPoint(m_firstGeneratorLP);
				m_secondGeneratorRigidbody.transform.position = transform.TransformPoint(m_secondGeneratorLP);

				EnableGeneratorJoint(firstGenerator, positionList[m_currentPermutation.firstGenerator.startPositionIndex].parent.gameObject, true);
				EnableGeneratorJoint(secondGenerator, positionList[m_currentPermutation.secondGenerator.startPositionIndex].parent.gameObject, true);
			}

			// Arms the one-time pre-move flag and the one-time spring release for the next
			// movement.
			m_preMoveAnimation = true;
			m_startPermutation = true;
		}


		private void ConfigureRefillData()
		{
			// Refill is shown only for the REFILLING variants and hidden otherwise.
			refill.SetActive(behavior == GeneratorBehavior.REFILLING || behavior == GeneratorBehavior.TRANSFORMING_REFILLING);
		}


		private void ConfigureGeneratorData()
		{
			m_generatorImpulseWaitTime = generatorImpulseWaitTime;
		}

		/// <summary>
		/// Only the first call after ConfigurePermutationData has an effect.
		/// </summary>
		private void GeneratorPreMove()
        {
			if (m_preMoveAnimation)
            {
				m_isPreMove = true;
				m_preMoveAnimation = false;
			}
		}

		/// <summary>
		/// Moves in local space and checks arrival in world space. Each step sends each generator
		/// to its moving local target. Once both rigidbodies are within the tolerance of their end
		/// anchors, the springs attach to those anchors' parents and the next permutation is set
		/// up.
		/// </summary>
		private void UpdateGeneratorPosition()
		{
			if (m_startPermutation) {
				EnableGeneratorJoint(firstGenerator, null, false);
				EnableGeneratorJoint(secondGenerator, null, false);
				m_startPermutation = false;
			}

			Vector3 first_next_position = positionList[m_currentPermutation.firstGenerator.endPositionIndex].localPosition;
			first_next_position += positionList[m_currentPermutation.firstGenerator.endPositionIndex].parent.transform.localPosition;
			Vector3 second_next_position = positionList[m_currentPermutation.secondGenerator.endPositionIndex].localPosition;
			second_next_position += positionList[m_currentPermutation.secondGenerator.endPositionIndex].parent.transform.localPosition;

			Vector3 first_next_transformed_position = transform.TransformPoint(first_next_position);
			Vector3 second_next_transformed_position = transform.TransformPoint(second_next_position);

			// Example: at a speed of 2 and a step of 0.02 s, the target moves at most 0.04 units
			// per step and stops at the end point.
			m_firstGeneratorLP = Vector3.MoveTowards(m_firstGeneratorLP, first_next_position, m_transformSpeed * Time.deltaTime);
			m_secondGeneratorLP = Vector3.MoveTowards(m_secondGeneratorLP, second_next_position, m_transformSpeed * Time.deltaTime);

			// Squaring the tolerance lets the distance check use sqrMagnitude with no square root:
			// a tolerance of 0.1 becomes 0.01.
			float squaredDistanceTolerance = permutationDistanceTolerance * permutationDistanceTolerance;
			bool inFirstPosition = (first_next_transformed_position - m_firstGeneratorRigidbody.transform.position).sqrMagnitude <= squaredDistanceTolerance;
			bool inSecondPosition = (second_next_transformed_position - m_secondGeneratorRigidbody.transform.position).sqrMagnitude <= squaredDistanceTolerance;
			if (inFirstPosition && inSecondPosition)
            {
				EnableGeneratorJoint(firstGenerator, positionList[m_currentPermutation.firstGenerator.endPositionIndex].parent.gameObject, true);
				EnableGeneratorJoint(secondGenerator, positionList[m_currentPermutation.secondGenerator.endPositionIndex].parent.gameObject, true);
				ConfigurePermutationData();
			}
            else
            {
				// MovePosition moves the rigidbodies through the physics step, so the arrival
				// check on the next step sees where they have moved.
				m_firstGeneratorRigidbody.MovePosition(transform.TransformPoint(m_firstGeneratorLP));
				m_secondGeneratorRigidbody.MovePosition(transform.TransformPoint(m_secondGeneratorLP));
			}
		}

		/// <summary>
		/// Both generators get the same impulse, and each component lies between
		/// -generatorImpulseStrength and +generatorImpulseStrength.
		/// </summary>
		private void ApplyGeneratorImpulse()
		{
			float impulse_x = UnityEngine.Random.Range(-1.0f, 1.0f) * generatorImpulseStrength;
			float impulse_y = UnityEngine.Random.Range(-1.0f, 1.0f) * generatorImpulseStrength;
			m_firstGeneratorRigidbody.AddForce(new Vector2(impulse_x, impulse_y), ForceMode2D.Impulse);
			m_secondGeneratorRigidbody.AddForce(new Vector2(impulse_x, impulse_y), ForceMode2D.Impulse);

			// Starts the next impulse interval from the full generatorImpulseWaitTime.
			ConfigureGeneratorData();
		}

		/// <summary>
		/// Keeps the couples whose start indices equal both end indices of the current couple.
		/// Example: if the current couple ends at 2 and 0, only couples starting at 2 and 0 are
		/// kept.
		/// </summary>
		private void FillCompatiblePermutationList()
        {
			m_compatiblePermutationList.Clear();
			
			foreach (PermutationCouple permutationCouple in permutationList)
            {
				if (permutationCouple.firstGenerator.startPositionIndex == m_currentPermutation.firstGenerator.endPositionIndex
					&& permutationCouple.secondGenerator.startPositionIndex == m_currentPermutation.secondGenerator.endPositionIndex)
                {
					m_compatiblePermutationList.Add(permutationCouple);
				}
			}
		}

		private void EnableGeneratorJoint(GameObject shield, bool enable)
        {
			SpringJoint2D shieldJoint = shield.GetComponent<SpringJoint2D>();
			shieldJoint.enabled = enable;
			shieldJoint.autoConfigureConnectedAnchor = true;
			shieldJoint.autoConfigureConnectedAnchor = false;
		}

		/// <summary>
		/// With a null side body, this only switches the spring on or off. With a side body, it
		/// also links the spring to that body's Rigidbody2D.
		/// </summary>
		private void EnableGeneratorJoint(GameObject shield, GameObject sideBody, bool enable)
		{
			SpringJoint2D shieldJoint = shield.GetComponent<SpringJoint2D>();
			shieldJoint.enabled = enable;

			if (sideBody) {
				Rigidbody2D sideBodyRB = sideBody.GetComponent<Rigidbody2D>();
				shieldJoint.connectedBody = sideBodyRB;
				// Turning auto-configuration on and then off again recomputes the connected anchor
				// from the present positions and then keeps it fixed.
				shieldJoint.autoConfigureConnectedAnchor = true;
				shieldJoint.autoConfigureConnectedAnchor = false;
			}
		}
	}
}
