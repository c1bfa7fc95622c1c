/*
 * Builds a vertical column formation. Slots are stacked charaHeightGap apart and hinged to each
 * other. Two side bodies sit at plus and minus sideDistance: distance joints hold the bottom slot
 * to them, and springs tie every upper slot and the head top to them. An optional stability spring
 * pulls the head top toward the bottom slot. CreateConstraints needs m_slotCount from
 * SetupPositions and the side bodies from CreateFormationPhysics. The side colliders are turned on
 * only by ConfigurationComplete and turned off by RemoveConfiguration or
 * MoveAdditionalBodiesToStartPosition.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Storybook{
[System.Serializable]
public class ColumnConfiguration : FormationConfigurationWrapper, IFormationConfiguration
{
	[Header("Column Formation")]
	public float charaHeightGap;
	/// <summary>
	/// Hinge limit in degrees, applied as plus and minus this value between neighbouring slots.
	/// </summary>
	public float angleBetweenChara = 15;

	[Header("Chara Constraints")]
	public float dampingRatio;
	public float frequency;

	[Header("Stability Constraints")]
	public float stabilityDampingRatio;
	public float stabilityFrequency;

	[Header("Side bodies")]
	public GameObject sideBodyPrefab;
	public float sideDistance;
	public float sideDampingRatio;
	public float sideFrequency;

	[Header("Brigade parameters")]
	public Vector2 sizeModifier = new Vector2();
	public Vector2 offsetModifier = new Vector2();

	/// <summary>
	/// Set in SetupPositions, then used to size the trigger and to build the joints.
	/// </summary>
	private int m_slotCount;

	/// <summary>
	/// Head top in the head slot's local space, one charaHeightGap above it. It is set in
	/// CreateConstraints.
	/// </summary>
	private Vector2 m_localHeadPos;

	private Vector3 m_sideBodyLeftPos;
	private Vector3 m_sideBodyRightPos;

	private Rigidbody2D m_sideBodyLeft;
	private Rigidbody2D m_sideBodyRight;

	private SpringJoint2D m_stabilityJoint;

	public void EnableStabilityJoint(){
		// The anchor is recomputed only when the joint is turned on; an enabled joint keeps its
		// anchor.
		if( !m_stabilityJoint.enabled ){
			GameObject headSlot = m_physicsSlotList[m_slotCount-1];
			// For example, a head slot at (0,4) with no rotation and a gap of 1 puts the head top
			// at (0,5). With the bottom slot at (0,0), the anchor becomes (0,5).
			Vector2 leaderHeadPos = (Vector2)headSlot.transform.position + (Vector2)( headSlot.transform.rotation * m_localHeadPos );
			Vector2 lowerPos = (Vector2)m_physicsSlotList[0].transform.position ;

			m_stabilityJoint.connectedAnchor = leaderHeadPos - lowerPos;

			m_stabilityJoint.enabled = true;
		}
	}

	public void DisableStabilityJoint(){
		m_stabilityJoint.enabled = false;
	}

	public void ConfigurationComplete( List<Character> characterList ){

		EnableSlotRotation();
		// Slot rotation is enabled, but the bottom slot is then kept from turning.
		m_physicsSlotList[0].GetComponent<Rigidbody2D>().freezeRotation = true;

		m_sideBodyLeft.GetComponent<Collider2D>().enabled = true;
		m_sideBodyRight.GetComponent<Collider2D>().enabled = true;

		// The base setup runs after the column-specific colliders are turned on.
		base.ConfigurationComplete( characterList);
	}

	public void RemoveConfiguration( List<Character> characterList ){
		// Physics
		m_sideBodyLeft.GetComponent<Collider2D>().enabled = false;
		m_sideBodyRight.GetComponent<Collider2D>().enabled = false;

		base.RemoveConfiguration(characterList);
	}


	public override void TranslateAdditionalBodiesToStartPosition( Vector3 formationPosition ){
		// Sets the transforms directly, relative to their parent, and resets rotation, instead of
		// moving through physics.
		m_sideBodyLeft.transform.localPosition = m_sideBodyLeftPos + formationPosition;
		m_sideBodyRight.transform.localPosition = m_sideBodyRightPos + formationPosition;

		m_sideBodyLeft.transform.localRotation = Quaternion.identity;
		m_sideBodyRight.transform.localRotation = Quaternion.identity;
	}

	public override void MoveAdditionalBodiesToStartPosition( Vector3 formationPosition ){
		// Physics
		m_sideBodyLeft.GetComponent<Collider2D>().enabled = false;
		m_sideBodyRight.GetComponent<Collider2D>().enabled = false;

		m_sideBodyLeft.MovePosition( (Vector2)(m_sideBodyLeftPos + formationPosition) );
		m_sideBodyRight.MovePosition( (Vector2)(m_sideBodyRightPos + formationPosition) );
	}

	/// <summary>
	/// Always false for a column.
	/// </summary>
	public bool RotateCharaPositionOnActivation(){
		return false;
	}


	protected override IFormationConfiguration GetFormationConfiguration(){
		return this;
	}

	/// <summary>
	/// A column accepts any slot count.
	/// </summary>
	protected override bool CheckSupport( int slotCount){
		return true;
	}

	protected override void SetupPositions( int slotCount ){
		m_slotCount = slotCount;

		for( int i = 0; i < m_slotCount; ++ i ){
			// For example, a gap of 0.8 with 3 slots gives slot heights 0, 0.8 and 1.6.
			GetPositionCharaData(i).position = new Vector3( 0.0f, charaHeightGap * i , 0 );
		}

		m_sideBodyLeftPos = new Vector3( -sideDistance, 0.0f, 0.0f );
		m_sideBodyRightPos = new Vector3( sideDistance, 0.0f, 0.0f );

		SetFormationPosition( Vector3.zero, false);
		SetFormationPositionOffset(Vector3.zero);
	}

	protected override void ConfigureFormationTrigger(){
		// The height covers the whole stack. With a gap of 0.8, 3 slots and sizeModifier.y 0.2,
		// the height is 2.6 and the offset y is 1.3 plus offsetModifier.y, so the trigger rises
		// from the formation origin.
		m_formationTriggerSize.Set( sizeModifier.x, charaHeightGap * m_slotCount + sizeModifier.y, 0.0f);
		m_formationTriggerOffset.Set( offsetModifier.x, m_formationTriggerSize.y * 0.5f + offsetModifier.y, 0.0f);
	}

	protected override void CreateFormationPhysics(){
		// Physics

		GameObject sideBodyLeft = GameObject.Instantiate( sideBodyPrefab, m_physicsSlotParent.transform);
		sideBodyLeft.name = "SideBodyLeft";
		sideBodyLeft.transform.localPosition = m_sideBodyLeftPos;

		GameObject sideBodyRight = GameObject.Instantiate( sideBodyPrefab, m_physicsSlotParent.transform);
		sideBodyRight.name = "SideBodyRight";
		sideBodyRight.transform.localPosition = m_sideBodyRightPos;


		m_sideBodyLeft = sideBodyLeft.GetComponent<Rigidbody2D>();
		m_sideBodyRight = sideBodyRight.GetComponent<Rigidbody2D>();

		// They will enable at config
		m_sideBodyLeft.GetComponent<Collider2D>().enabled = false;
		m_sideBodyRight.GetComponent<Collider2D>().enabled = false;

		// Trigger size initialize
		m_formationTrigger = m_formationGameObject.GetComponent<BoxCollider2D>();
	}

	protected override void CreateConstraints(){
		// For each slot
		for( int i = 0; i < m_slotCount - 1 ; ++ i ){
			GameObject preSlot = m_physicsSlotList[i];
			GameObject postSlot = m_physicsSlotList[i+1];
			Rigidbody2D postPhysicsSlot = postSlot.transform.GetComponent<Rigidbody2D>();

			// Neighbouring slot positions differ only in y, so this length equals charaHeightGap.
			Vector3 parameter = GetPositionCharaData(i + 1).position - GetPositionCharaData( i ).position;
			float jointMagnitude = parameter.magnitude;

			// The upper slot's origin is pinned to a point jointMagnitude above the lower slot,
			// and it can swing by plus or minus angleBetweenChara.
			Joint2D joint  = PhysicsUtility.CreateHingeJoint( preSlot, postPhysicsSlot,
															-angleBetweenChara, angleBetweenChara,
															new Vector2( 0.0f, jointMagnitude), Vector2.zero,
															true );


			AddCharaCharaJoint( i , i + 1 , joint, jointMagnitude );

		}

		// Lower slot
		GameObject lowerSlot = m_physicsSlotList[0];

		// The bottom slot is held at sideDistance from each side body, which matches their start
		// positions.
		Joint2D leftFirstJoint = PhysicsUtility.CreateDistanceJoint( lowerSlot, m_sideBodyLeft, sideDistance, Vector2.zero, Vector2.zero );
		AddAdditionalCharaJoint( 0, leftFirstJoint);

		Joint2D rightFirstJoint = PhysicsUtility.CreateDistanceJoint( lowerSlot, m_sideBodyRight, sideDistance, Vector2.zero, Vector2.zero );
		AddAdditionalCharaJoint( 0, rightFirstJoint);

		// Upper slots
		for( int i = 1; i < m_slotCount; ++ i ){
			GameObject slot = m_physicsSlotList[i];
			// The spring's rest length is the slot's current distance to the side body. A slot at
			// (0,1.6) and a side body at (-1,0) give about 1.887.
			Vector3 resultPositionLeft = slot.transform.localPosition - m_sideBodyLeftPos;
			float leftJointMagnitude = resultPositionLeft.magnitude;
	
			Joint2D leftSpring = PhysicsUtility.CreateSpringJoint( slot, m_sideBodyLeft, sideFrequency, sideDampingRatio, leftJointMagnitude, Vector2.zero, Vector2.zero);
			AddAdditionalCharaJoint( i , leftSpring);

			Vector3 resultPositionRight = slot.transform.localPosition - m_sideBodyRightPos;
			float rightJointMagnitude = resultPositionRight.magnitude;

			Joint2D rightSpring = PhysicsUtility.CreateSpringJoint( slot, m_sideBodyRight, sideFrequency, sideDampingRatio, rightJointMagnitude, Vector2.zero, Vector2.zero);

			AddAdditionalCharaJoint( i , rightSpring);
		}

		// Head slot
		int index = m_slotCount - 1;
		GameObject headSlot = m_physicsSlotList[ index ];
		m_localHeadPos = new Vector2( 0.0f, charaHeightGap );
			
		// The head top is the head slot's position plus m_localHeadPos turned by the slot's
		// rotation.
		Vector3 headTopPos = headSlot.transform.localPosition + headSlot.transform.localRotation * m_localHeadPos;

		Vector3 resultHeadLeftPosition = headTopPos - m_sideBodyLeftPos;
		float jointLeftMagnitude =  resultHeadLeftPosition.magnitude;
		// The anchor sits at m_localHeadPos, so this spring pulls at the head top rather than at
		// the slot's origin.
		Joint2D springJointHeadLeft = PhysicsUtility.CreateSpringJoint ( headSlot, m_sideBodyLeft, sideFrequency, sideDampingRatio, jointLeftMagnitude, m_localHeadPos, Vector2.zero) ;
		AddAdditionalCharaJoint( index, springJointHeadLeft  );

		Vector3 resultHeadRightPos = headTopPos - m_sideBodyRightPos;
		float jointRightMagnitude = resultHeadRightPos.magnitude;
		Joint2D springJointHeadRight = PhysicsUtility.CreateSpringJoint ( headSlot, m_sideBodyRight, sideFrequency, sideDampingRatio, jointRightMagnitude, m_localHeadPos, Vector2.zero) ;
		AddAdditionalCharaJoint( index, springJointHeadRight  );

		// Stability joint

		Rigidbody2D lowerSlotBody = m_physicsSlotList[ 0 ].GetComponent<Rigidbody2D>();
		Vector2 localLowerPos = (Vector2)(headTopPos - m_physicsSlotList[ 0 ].transform.position);

		// A rest length of zero makes the spring draw the head top toward its anchor point on the
		// bottom slot. EnableStabilityJoint resets that anchor each time it turns the joint on.
		m_stabilityJoint = PhysicsUtility.CreateSpringJoint( headSlot, lowerSlotBody,
								stabilityFrequency, stabilityDampingRatio,
								0.0f,
								m_localHeadPos, localLowerPos ) as SpringJoint2D;

		AddAdditionalCharaJoint( index, m_stabilityJoint );
	}

}

}
