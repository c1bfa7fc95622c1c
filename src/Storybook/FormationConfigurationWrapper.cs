using System.Collections.Generic;
using UnityEngine;

namespace Storybook
{
	[System.Serializable]
	public abstract class FormationConfigurationWrapper
	{
		#region Inspector members
		[Header("General")]
		public string	configurationName;
		#endregion Inspector members

		#region Inspector enforce constraints parameters

		[Header("Enforce constraints")]
		[Tooltip("If true enable the enforce constraints logic")]
		public bool enableEnforceConstraints;

		[Range(0.0f, 1.0f)]
		[Tooltip("Percentage threshold, respect to the configured distance, that activate the enforce constraints logic")]
		public float enforceConstraintsThreshold = 0.1f;

		#endregion Inspector enforce constraints parameters

		#region Interpolation Parameters
		[Header("Interpolation")]
		public float interpolationTime;

		public FormationInterpolatorParameters interpolationParameters;
		#endregion Interpolation Parameters

		#region Prefab references

		[Header("Rigid bodies")]

		// Reference to the prefab of character to instanciate in the formation.
		// We need just a rigid body in particular one with the flag IsKinematic = true	
		public GameObject characterPrefab;

		// The gameobject into with the brigade scene will be instanciate
		public GameObject brigadeGameObject;

		#endregion

		#region Protected members
		// Parent object of slot rigid body
		// It contains the same set of rigid bodies of the formation
		// We use these object to correcly calculate the enter and exit angle trigger (used by the brigade machine) and to
		// apply directly the right position to the entity and to use it in the calculation of the targets
		protected GameObject		m_physicsSlotParent	= null;

		// Array of physics slot objects
		protected GameObject[]		m_physicsSlotList	= null;

		protected GameObject		m_formationGameObject;
		protected FormationInterpolator m_formationInterpolator;
		protected Collider2D m_formationTrigger;

		protected float m_totalMass;

		#endregion Protected members

		#region Protected members formation trigger

		// Width and Height of the trigged used to verify if we enter and exit from the formation used
		// to apply the logic that change the linear velocity of the brigade
		protected Vector3 m_formationTriggerSize = Vector3.zero;

		// Formation trigger offset from the formation reference position.
		protected Vector3 m_formationTriggerOffset = Vector3.zero;

		// Formation ref position 
		// This is just the position of the formation that we use to move it in the scene
		private Vector3 m_formationPosition = Vector3.zero;

		//Formation offset
		// The slots position are relative to the formation position + offset
		private Vector3 m_formationPositionOffset = Vector3.zero;
	    
		#endregion Protected members formation trigger

		#region Protected members interpolation

		protected FormationInterpolatorRuntimeParameters	m_interpolatorRuntimeParameters = new FormationInterpolatorRuntimeParameters();

		#endregion Protected members interpolation

		#region Private members

		// List of data of character position
		private List<PositionCharacterData> m_characterPositionList = new List<PositionCharacterData>();

		// List of chara/formation jonit 
		// This list will be used to contain the additional constraints
		private List<AdditionalConstraintData> m_additionalConstraintsDataList = new List<AdditionalConstraintData>();

		// List of chara/chara joint
		// This list will be used to contain the formation constraints
		private List<ConstraintCharacterData> m_charactersDataList = new List<ConstraintCharacterData>();

		// Line velocity of every character in the formation
		private List<Vector2> m_charaVelocityList = new List<Vector2>();

        //chara bounding box
        private List<Vector2> m_charaBBpoints = new List<Vector2>();
        private List<Vector2> m_convexHull = new List<Vector2>();
        private List<Vector2> m_convexHullDirection = new List<Vector2>();

	    #endregion Private members

		#region Abstract Methods

		protected abstract bool CheckSupport(int slotCount);
		protected abstract void CreateFormationPhysics();
		protected abstract void ConfigureFormationTrigger();
		protected abstract void CreateConstraints();
		protected abstract void SetupPositions(int slotCount);
		protected abstract IFormationConfiguration GetFormationConfiguration();
		
		#endregion Abstract Methods

		#region Virtual Methods

		protected virtual void TranslatePhysicsSlotToOtherFormation(IFormation previousFormation)
	    {
		    // Move every rigid body in the formation at the character current position
		    for (int slotIndex = 0; slotIndex < m_physicsSlotList.Length; ++slotIndex)
			{
				// Slot i takes the pose of the character in slot i of the previous formation, so
				// both formations must index characters in the same order.
				Transform charaTransform = previousFormation.GetCharacterInSlot(slotIndex).transform;
				GameObject phyGO = m_physicsSlotList[slotIndex];
				phyGO.transform.position = charaTransform.position;
				phyGO.transform.rotation = charaTransform.rotation;
				// Keeps the slot flat on z after the world-space copy. z is cleared in local
				// space, relative to the slot parent.
				Vector3 pos = phyGO.transform.localPosition;
				pos.z = 0f;
				phyGO.transform.localPosition = pos;
			}

			// The previous formation's position is shifted by the change in offset, so the
			// additional bodies line up with this formation's offset.
			Vector3 offsetDiff = GetFormationPositionOffset() - previousFormation.GetFormationConfiguration().GetFormationPositionOffset();
			TranslateAdditionalBodiesToStartPosition(previousFormation.GetFormationPosition() + offsetDiff);
		}

	    protected virtual void TranslatePhysicsSlotToSameFormation()
		{
			
		}

		protected virtual void CustomizeInterpolatorRuntimeParameters()
		{

		}

		protected virtual void DisableAllConstraints()
		{
			SetEnabledAdditionalJoints(false);
			SetEnabledCharactersJoints(false);
		}

		protected virtual void EnableAllConstraints()
		{
			SetEnabledAdditionalJoints(true);
			SetEnabledCharactersJoints(true);
		}

		#endregion Virtual Methods

		#region Accessors

		public GameObject BrigadeGameObject
		{
			get
			{
				return brigadeGameObject;
			}
		}

		public Collider2D FormationTrigger
		{
			get
			{
				return m_formationTrigger;
			}
		}

		#endregion Accessors	
		
		#region Public Methods

		public bool IsSupported(int slotCount)
	    {
		    return CheckSupport(slotCount);
	    }

	    /// <summary>
	    /// The order matters. The per-character lists and positions must exist before the slots are
	    /// created, and the slots must exist before constraints, the trigger, the interpolator and
	    /// the total mass use them. The slot parent is left inactive until a transition or
	    /// ApplyPositions turns it on.
	    /// </summary>
	    public void SetupConfiguration(List<Character> characterList, FormationModule formationModule, List<CharaFormationModule> charaFormationModuleList)
		{
			int charaCount = characterList.Count;
			AllocateCharaList(charaCount);
			SetupPositions(charaCount);

			CreateSlotParentObject();
			CreateFormationPhysics();
			CreateConfigurePhysicsSlots(charaCount, formationModule, charaFormationModuleList);
			CreateConstraints();

			// Slots stay out of the simulation until this configuration is used.
			m_physicsSlotParent.SetActive(false);

			ConfigureFormationTrigger();
			SetupInterpolation();
			ComputeTotalMass();
		}

		/// <summary>
		/// Snaps characters onto the slot poses. characterList must not be longer than the slot
		/// array.
		/// </summary>
		public void ApplyPositions(List<Character> characterList)
		{
			// WARNING: assumption that character count is shorter the rigbody slot count
			for (int charaIndex = 0; charaIndex < characterList.Count; ++charaIndex)
			{
				characterList[charaIndex].transform.position = m_physicsSlotList[charaIndex].transform.position;
				characterList[charaIndex].transform.localRotation = m_physicsSlotList[charaIndex].transform.localRotation;
			}

			m_physicsSlotParent.SetActive(true);

			ConfigureFormationTrigger();
		}

		public string GetFormationSlotsName()
		{
			return configurationName + "Slots";
		}
		
		public float GetConfigurationBuildTime()
		{
			return m_interpolatorRuntimeParameters.timeToInterpolate;
		}

	    public void FixedUpdateConfiguration(List<Character> characterList)
		{
			// Crate collider
			// Enforce constraints between formation slots to obtain collider shape
			if (enableEnforceConstraints)
			{
				EnforceConstraints();
			}

			// Requires the formation trigger to be a BoxCollider2D. Any other collider type gives
			// null here and fails on the first use of collider.
			BoxCollider2D collider = FormationTrigger as BoxCollider2D;

			// Create bounding box
			m_charaBBpoints.Clear();
			float minX = float.PositiveInfinity;
			float minY = float.PositiveInfinity;
			float maxX = float.NegativeInfinity;
			float maxY = float.NegativeInfinity;

			for (var physicsIndex = 0; physicsIndex < m_physicsSlotList.Length; ++physicsIndex)
			{
				Rigidbody2D charaBody = m_physicsSlotList[physicsIndex].GetComponent<Rigidbody2D>();
				// Each slot's bounds are pushed forward by one physics step of motion, so the hull
				// covers where the slot will be next step. At velocity (4, 0) and a 0.02 s step
				// the box shifts 0.08 along x.
				Vector3 velocity = charaBody.velocity * Time.fixedDeltaTime;
				Collider2D	charaCollider = m_physicsSlotList[physicsIndex].GetComponent<Collider2D>();
				Bounds charaBounds = charaCollider.bounds;
				Vector3 a = Vector2.zero, b = Vector2.zero;
				Vector3 min = charaBounds.min + velocity;
				Vector3 max = charaBounds.max + velocity;
				a.Set(max.x, min.y, 0);
				b.Set(min.x, max.y, 0);
				// Six points per slot: the four bounds corners plus the midpoints of the bottom
				// and top edges. This matches the capacity of charaCount * 6 reserved in
				// AllocateCharaList.
				m_charaBBpoints.Add(min);
				m_charaBBpoints.Add((min + a) * 0.5f);
				m_charaBBpoints.Add(a);
				m_charaBBpoints.Add(b);
				m_charaBBpoints.Add((max + b) * 0.5f);
				m_charaBBpoints.Add(max);
				minX = Mathf.Min(minX, min.x);
				minY = Mathf.Min(minY, min.y);
				maxX = Mathf.Max(maxX, max.x);
				maxY = Mathf.Max(maxY, max.y);
			}
			#region Position (XY)
			// x will be the center of the collider
			// y will be the lower y position of a character in the formation
			Vector2 aabbPosition = Vector2.zero;
			// Only used to choose which side of the oriented box is the bottom. x is the middle of
			// the group's AABB and y is its lowest edge.
			aabbPosition.Set((maxX + minX) * 0.5f, minY);
			#endregion Position (XY)
			// Calculate the OMBB
		    MathUtility.ConvexHull(m_charaBBpoints, m_convexHull);
		    MathUtility.ComputeHullDirection(m_convexHull, m_convexHullDirection);
		    
		    Vector2 omb1 = Vector2.zero;
		    Vector2 omb2 = Vector2.zero;
		    Vector2 omb3 = Vector2.zero;
		    Vector2 omb4 = Vector2.zero;
		    MathUtility.ComputeOMBB(m_convexHull, m_convexHullDirection, out omb1, out omb2, out omb3, out omb4);
		    
		    Vector2 omb1Omb2Center = (omb1 + omb2) * 0.5f;
		    Vector2 omb2Omb4Center = (omb2 + omb4) * 0.5f;
		    // Squared distances from the lower AABB centre to the midpoints of side omb1-omb2 and
		    // side omb2-omb4. The nearer midpoint is taken as the bottom edge of the oriented box,
		    // so the trigger is anchored there rather than at its centre.
		    float norm1 = (aabbPosition - omb1Omb2Center).sqrMagnitude;
		    float norm2 = (aabbPosition - omb2Omb4Center).sqrMagnitude;

		    Vector2 ombbPosition = norm1 < norm2 ? omb1Omb2Center : omb2Omb4Center;
			// Translate back the BB
			Vector3 formationPos = collider.transform.position;
			formationPos.Set(ombbPosition.x, ombbPosition.y, formationPos.z);
		    SetFormationPosition(formationPos, true);
			#region Size(XY)
		    // Used for the bb
		    Vector2 vSide1 = norm1 < norm2 ? omb2 - omb1 : omb4 - omb2;
		    Vector2 vSide2 = norm1 < norm2 ? omb4 - omb2 : omb2 - omb1;

		    #region Update bounding box
		    // Update the collider
		    Vector2 colliderSize = collider.size;
		    colliderSize.Set(vSide1.magnitude, vSide2.magnitude);
		    collider.size = colliderSize;
            #endregion Update bounding box
			#endregion Size (XY)

			#region Offset (XY)
			// collider y from the collider center must be at the y provided
			Vector2 colliderOffset = collider.offset;
		    Vector2 transformOffset = GetFormationPositionOffset();
			// The transform sits on the bottom-edge midpoint, so the box centre is lifted by half
			// the height. The formation offset is subtracted because SetFormationPosition added it
			// to the transform. With size.y = 4 and offset (1, 0.5), the result is (-1, 1.5).
			colliderOffset.Set(-transformOffset.x, colliderSize.y * 0.5f - transformOffset.y);
			collider.offset = colliderOffset;
			#endregion Offset (XY)

			#region Rotation
			// Find the rotation
			float angle = 57.2957795f * Mathf.Atan2(vSide1.y, vSide1.x);

			// Apply rotation to the collider
			FormationTrigger.transform.rotation = Quaternion.Euler(0, 0, angle);    
		    #endregion
	    }

	    public virtual void MoveAdditionalBodiesToStartPosition(Vector3 formationPosition)
	    {
	        
	    }

        public virtual void TranslateAdditionalBodiesToStartPosition(Vector3 formationPosition)
        {

        }

		public virtual void TranslatePhysicsSlotToFormationPosition()
		{
			// Move slot as the formation reference master position + the position defined for the slot*/
			Vector3 pos = GetFormationPosition() + GetFormationPositionOffset();
			for (int slotIndex = 0; slotIndex < m_physicsSlotList.Length; ++slotIndex)
			{
				PositionCharacterData cData = GetPositionCharaData(slotIndex);
				// Slots are local to the slot parent, placed at formation position + offset +
				// their own position.
				GameObject phyGO = m_physicsSlotList[slotIndex];
				phyGO.transform.localPosition = cData.position + pos;
				phyGO.transform.localRotation = cData.rotation;
			}

			TranslateAdditionalBodiesToStartPosition(pos);
		}

	    /// <summary>
	    /// Handles three cases. A new formation copies poses from the previous one, or from the
	    /// stored layout when there is no previous formation. A self transition repositions only
	    /// when the formation asks for it. Constraints stay disabled until ConfigurationComplete
	    /// re-enables them.
	    /// </summary>
	    public void ConfigurationStart(IFormation previousFormation, IFormation newFormation, List<Character> characterList, float overrideInterpolationTime = -1.0f)
		{
			// Disable all constraints
			DisableAllConstraints();

			if (newFormation != previousFormation)
			{
				if (previousFormation != null)
				{
					TranslatePhysicsSlotToOtherFormation(previousFormation);
				}
				else
				{
					TranslatePhysicsSlotToFormationPosition();
				}
			}
			// reposition the bodies if this is a self transition
			else if (newFormation.IsRepositionNeededOnSelfTransition())
			{
				TranslatePhysicsSlotToSameFormation();
			}

			// Calculate game momentum if needed
			Vector2 linearMomentum = Vector2.zero;
	
			// Build the character slot list
			for (int charaIndex = 0; charaIndex < characterList.Count; ++charaIndex)
			{
				Character	chara = characterList[charaIndex];
				if (previousFormation != null)
				{
					// Reads the character's old body before the next line replaces it with the
					// slot body. Swapping the two lines would sum the new slots' velocities
					// instead.
					Rigidbody2D currentRigidBody = chara.RigidBody;
					linearMomentum += currentRigidBody.velocity * currentRigidBody.mass;
				}

				// Set slot rigidbody as new character rigidbody
				Rigidbody2D charaRigidBody = m_physicsSlotList[charaIndex].GetComponent<Rigidbody2D>();
				// From here on, the character's physics is the slot body, and the momentum loop
				// below reads this new body.
				chara.RigidBody = charaRigidBody;

				AnimationInput animInput = m_physicsSlotList[charaIndex].GetComponent<AnimationInput>();
				animInput.SetCharacter(chara);
			}

			// Apply physic energy (Momentum) to the new formation
			if (previousFormation != null)
			{
				// The summed momentum is divided by the previous formation's total mass, which
				// turns it into the velocity of the centre of mass. Every character below gets
				// that one velocity, so the group keeps its overall motion.
				linearMomentum /= previousFormation.GetFormationConfiguration().GetTotalMass();
			}

			// Enable slot phisycs parent object
			m_physicsSlotParent.SetActive(true);

			// Translate characters
			for (int charaIndex = 0; charaIndex < characterList.Count; ++charaIndex)
			{
				Character	chara = characterList[charaIndex];

				// Set character parent object as the slot of the rigi body
				chara.transform.parent = m_physicsSlotList[charaIndex].transform;

				// Set charcter position as the slot one
				chara.transform.localPosition = Vector2.zero;
				chara.transform.localRotation = Quaternion.identity;

				if (previousFormation != null)
				{
					// Set linear velocity to all characters
					if (newFormation != previousFormation)
					{
						// Set character velocity as the momentum of the ship
						chara.RigidBody.velocity = linearMomentum;
					}
				}				
			}

			// Fits the trigger right away to the reparented slots, so it is correct before the
			// interpolation starts.
			if (previousFormation != null)
			{
				FixedUpdateConfiguration(characterList);
			}
			
			InterpolatePhysicsSlotToEndPosition(newFormation, characterList, overrideInterpolationTime);
		}

		public void ConfigurationComplete(List<Character> characterList)
		{
			EnableAllConstraints();
		}

		public void RemoveConfiguration(List<Character> characterList)
		{
			m_physicsSlotParent.SetActive(false);
			// restore rotations
			RestoreRotation();
			DisableSlotRotation();
		}
	    
		public void SetFormationGameObject(GameObject formationGO)
	    {
		    m_formationGameObject = formationGO;
	    }

	    public GameObject GetFormationGameObject()
	    {
		    return m_formationGameObject;
	    }

		public GameObject GetSlotParentObject()
		{
			return m_physicsSlotParent;
		}

		public int GetSlotCount()
		{
			return m_physicsSlotList.Length;
		}

		public float GetTotalMass()
		{
			return m_totalMass;
		}

		public GameObject GetSlotByIndex(int slotIndex)
		{
			return m_physicsSlotList[slotIndex];
		}

		public void SetFormationInterpolator(FormationInterpolator interpolator)
	    {
		    m_formationInterpolator = interpolator;
	    }
	    
	    public void SetFormationPosition(Vector3 position, bool moveFormationReference = true)
		{
		    m_formationPosition = position;
		    if (moveFormationReference && m_formationGameObject != null)
		    {
			    m_formationGameObject.transform.localPosition = m_formationPosition + m_formationPositionOffset;
		    }
	    }

	    public Vector3 GetFormationPosition()
	    {
		    return m_formationPosition;
	    }

		public void SetFormationPositionOffset(Vector3 offset)
	    {
		    m_formationPositionOffset = offset;
	    }

	    public Vector3 GetFormationPositionOffset()
	    {
		    return m_formationPositionOffset;
	    }

		public Vector3 GetStaticFormationSize()
		{
			return m_formationTriggerSize;
		}

		public Vector3 GetStaticFormationOffset()
		{
			return m_formationTriggerOffset;
		}

		public void RestoreRotation()
		{
			// Set all charaters angle to zero
			for (int charaIndex = 0; charaIndex < m_physicsSlotList.Length; ++charaIndex)
			{
				Rigidbody2D charaBody = m_physicsSlotList[charaIndex].GetComponent<Rigidbody2D>();
				charaBody.transform.localRotation = Quaternion.identity;
			}
		}

		public void EnableSlotRotation()
		{
			// Set the chara characters to freeze or not rotation
			for (int charaIndex = 0; charaIndex < m_physicsSlotList.Length; ++charaIndex)
			{
				Rigidbody2D charaBody = m_physicsSlotList[charaIndex].GetComponent<Rigidbody2D>();
				charaBody.freezeRotation = false;
			}
		}

		public void DisableSlotRotation()
		{
			// Set the chara characters to freeze or not rotation
			for (int charaIndex = 0; charaIndex < m_physicsSlotList.Length; ++charaIndex)
			{
				Rigidbody2D charaBody = m_physicsSlotList[charaIndex].GetComponent<Rigidbody2D>();
				charaBody.freezeRotation = true;
			}
		}

		public void SetEnabledAdditionalJoints(bool enabled)
		{
			for (int charaIndex = 0; charaIndex < m_additionalConstraintsDataList.Count; ++charaIndex)
			{
				List<Joint2D> joints = m_additionalConstraintsDataList[charaIndex].jointList;

				for (int jointIndex = 0; jointIndex < joints.Count; ++jointIndex)
				{
					joints[jointIndex].enabled = enabled;
				}
			}
		}

		public void	SetEnabledAdditionalJoints(int charaIndex, bool enabled)
		{
			if (charaIndex < m_additionalConstraintsDataList.Count)
			{
				List<Joint2D> joints = m_additionalConstraintsDataList[charaIndex].jointList;

				for (int jointIndex = 0; jointIndex < joints.Count; ++jointIndex)
				{
					joints[jointIndex].enabled = enabled;
				}
			}
			else
			{
				Debug.LogError("Invalid formation joint index");
			}
		}

		public void SetEnabledCharactersJoints(bool enabled)
		{
			for (int charaIndex = 0; charaIndex < m_charactersDataList.Count; ++charaIndex)
			{
				Dictionary<int, JointDistance> jointMap = m_charactersDataList[charaIndex].jointMap;

				foreach (KeyValuePair<int, JointDistance> joint in jointMap)
				{
					Joint2D joint2d = joint.Value.joint2D;
					joint2d.enabled = enabled;
				}
			}
		}

		/// <summary>
		/// Clears or sets the link in both directions, because a pair may be stored under either
		/// index. A pair with no joint is skipped without error.
		/// </summary>
		public void SetEnabledCharactersJoints(int charaIdx1, int charaIdx2, bool enabled)
		{
			if (charaIdx1 < m_charactersDataList.Count)
			{
				Dictionary<int, JointDistance> jointMap = m_charactersDataList[charaIdx1].jointMap;

				JointDistance jointComponent;
				if (jointMap.TryGetValue(charaIdx2, out jointComponent))
				{
					jointComponent.joint2D.enabled = enabled;
				}
			}

			if (charaIdx2 < m_charactersDataList.Count)
			{
				Dictionary<int, JointDistance> jointMap = m_charactersDataList[charaIdx2].jointMap;

				JointDistance jointComponent;
				if (jointMap.TryGetValue(charaIdx1, out jointComponent))
				{
					jointComponent.joint2D.enabled = enabled;
				}
			}
		}

		public void StopVelocity()
		{
			// Set all charaters velocity to ZERO
			for (int charaIndex = 0; charaIndex < m_physicsSlotList.Length; ++charaIndex)
			{
				Rigidbody2D charaBody = m_physicsSlotList[charaIndex].GetComponent<Rigidbody2D>();
				// Stored so RestoreVelocity can put it back. m_charaVelocityList is sized in
				// CreateConfigurePhysicsSlots, and StopVelocity must run before RestoreVelocity.
				m_charaVelocityList[charaIndex] = charaBody.velocity;
				charaBody.velocity = Vector2.zero;
			}
		}

		public void RestoreVelocity()
		{
			// Set all charaters to original velocity
			for (int charaIndex = 0; charaIndex < m_physicsSlotList.Length; ++charaIndex)
			{
				Rigidbody2D charaBody = m_physicsSlotList[charaIndex].GetComponent<Rigidbody2D>();
				charaBody.velocity = m_charaVelocityList[charaIndex];
			}
		}
	    #endregion Public Methods

		#region Protected Methods

		protected void CreateSlotParentObject()
	    {
			if (m_physicsSlotParent != null)
		    {
			    // Immediate destroy, so the old slots and joints are gone before the new ones are
			    // built in the same frame.
			    Object.DestroyImmediate(m_physicsSlotParent);
		    }

		    m_physicsSlotParent = new GameObject();
		    m_physicsSlotParent.transform.parent = brigadeGameObject.transform;
		    m_physicsSlotParent.name = GetFormationSlotsName();
	    }

	    protected virtual void CreateConfigurePhysicsSlots(int slotCount, FormationModule formationModule, List<CharaFormationModule> charaFormationModuleList)
		{
			// (slot count = gameobject count)
			m_physicsSlotList = new GameObject[slotCount];

			m_charaVelocityList.Clear();
			// Clone Character prefab n-times (where n is the count of character in the brigade)
			for (int charaIndex = 0; charaIndex < m_physicsSlotList.Length; ++charaIndex)
			{
				PositionCharacterData cData = GetPositionCharaData(charaIndex);
				// Instantiate prefab as child of the slot manager
				GameObject phyGO = Object.Instantiate(characterPrefab, m_physicsSlotParent.transform);
				phyGO.name = "Slot_" + charaIndex;
				// Add the position defined rappresenting the individual configuration position
				phyGO.transform.localPosition = cData.position;
				phyGO.transform.localRotation = cData.rotation;

				BrigadeAnimationInput inputModule = phyGO.GetComponent<BrigadeAnimationInput>();
				inputModule.FormationModule = formationModule;
				// charaFormationModuleList needs at least slotCount entries.
				inputModule.CharaFormationModule = charaFormationModuleList[charaIndex];

				m_physicsSlotList[charaIndex] = phyGO;
				m_charaVelocityList.Add(new Vector2());
			}
		}

		protected void AllocateCharaList(int charaCount)
		{
			m_characterPositionList.Clear();
			m_charactersDataList.Clear();
			m_additionalConstraintsDataList.Clear();
			for (int charaIndex = 0; charaIndex < charaCount; ++charaIndex)
			{
				m_characterPositionList.Add(new PositionCharacterData());
				m_charactersDataList.Add(new ConstraintCharacterData());
				m_additionalConstraintsDataList.Add(new AdditionalConstraintData());
			}

		    m_charaBBpoints.Clear();
		    // Reserved at six hull points per character to avoid regrowth in
		    // FixedUpdateConfiguration.
		    m_charaBBpoints.Capacity = charaCount * 6;
            m_convexHull.Clear();
            m_convexHull.Capacity = charaCount * 6;
		    m_convexHullDirection.Clear();
		    m_convexHullDirection.Capacity = charaCount * 6;
		}

		protected void DestroyConstraints()
		{
			for (int additionalIndex = 0; additionalIndex < m_additionalConstraintsDataList.Count; ++additionalIndex)
			{
				List<Joint2D> joints = m_additionalConstraintsDataList[additionalIndex].jointList;
				for (int jointIndex = 0; jointIndex < joints.Count; ++jointIndex)
				{
					Joint2D joint = joints[jointIndex];
					Object.DestroyImmediate(joint);
				}
				joints.Clear();
			}

			m_characterPositionList.Clear();

			m_additionalConstraintsDataList.Clear();

			for (int cIndex = 0; cIndex < m_charactersDataList.Count; ++cIndex)
			{
				Dictionary<int, JointDistance> jointMap = m_charactersDataList[cIndex].jointMap;
				foreach (KeyValuePair<int, JointDistance> joints in jointMap)
				{
					Joint2D joint = joints.Value.joint2D;
					Object.DestroyImmediate(joint);
				}
				jointMap.Clear();
			}
			m_charactersDataList.Clear();
		}

		public PositionCharacterData GetPositionCharaData(int charaIndex)
		{
			return m_characterPositionList[charaIndex];
		}

		public PositionCharacterData GetPositionCharaData(int charaIndex, Vector2 formationPosition)
        {
            return GetPositionCharaData(charaIndex);
        }

		protected void AddAdditionalCharaJoint(int charaIndex, Joint2D joint2d)
		{
			m_additionalConstraintsDataList[charaIndex].jointList.Add(joint2d);
		}

		protected List<Joint2D> GetAdditionalCharaJointList(int charaIndex)
		{
			return m_additionalConstraintsDataList[charaIndex].jointList;
		}

		protected void AddCharaCharaJoint(int charaIndex, int linkedCharaIndex, Joint2D joint2d, float distance)
		{
			JointDistance jointDist = new JointDistance();
			jointDist.joint2D = joint2d;
			jointDist.distance = distance;
			// Stores the joint only under charaIndex. A linked pair is found from the other side
			// only if it is added there too.
			m_charactersDataList[charaIndex].jointMap[linkedCharaIndex] = jointDist;
		}

		protected Joint2D GetCharaCharaJoint(int charaIndex, int linkedCharaIndex)
		{
			return m_charactersDataList[charaIndex].jointMap[linkedCharaIndex].joint2D;
		}

		protected float GetCharaCharaDistance(int charaIndex, int linkedCharaIndex)
		{
			return m_charactersDataList[charaIndex].jointMap[linkedCharaIndex].distance;
		}
		#endregion Protected Methods

		#region Private Methods

		private void SetupInterpolation()
		{
			m_formationInterpolator.SetupInterpolator(m_physicsSlotList.Length);
		}

		private void ComputeTotalMass()
		{
			// Calculate the total mass of the chara in the formation
			m_totalMass = 0;
			for (int charaIdx = 0; charaIdx < m_physicsSlotList.Length; ++charaIdx)
			{
				Rigidbody2D charaRigidBody = m_physicsSlotList[charaIdx].GetComponent<Rigidbody2D>();
				m_totalMass += charaRigidBody.mass;
			}
		}

		private void EnforceConstraints()
		{
			for (int charaIdx = 0; charaIdx < m_charactersDataList.Count; ++charaIdx)
			{
				Dictionary<int, JointDistance> jointMap = m_charactersDataList[charaIdx].jointMap;

				foreach (KeyValuePair<int, JointDistance> joints in jointMap)
				{
					JointDistance jointDist = joints.Value;
					Joint2D joint = jointDist.joint2D;
					if (joint.enabled)
					{
						// A joint is corrected only once the slots drift more than the threshold
						// beyond the configured distance. At a distance of 2 and threshold 0.1,
						// correction starts above 2.2.
						float expectedDist = jointDist.distance * (1.0f + enforceConstraintsThreshold);
						Rigidbody2D body1 = joint.attachedRigidbody;
						Rigidbody2D body2 = joint.connectedBody;
						Vector2 dir = body2.transform.position - body1.transform.position;
						float dirMag = dir.magnitude;
						if (dirMag > expectedDist)
						{
							// Half the excess is applied to each body in opposite directions along
							// the line between them, so their midpoint stays put. dirMag is
							// greater than expectedDist here, so the division below is never by
							// zero unless expectedDist is negative.
							float moveDist = (dirMag - expectedDist) * 0.5f;
							Vector3 translatePos = dir / dirMag;
							body1.MovePosition(body1.transform.position + translatePos * moveDist);
							body2.MovePosition(body2.transform.position - translatePos * moveDist);
						}

					}

				}
			}
		}

		protected void InterpolatePhysicsSlotToEndPosition(IFormation newFormation, List<Character> characterList, float overrideInterpolationTime = -1.0f)
	    {
			m_interpolatorRuntimeParameters.applyGravityCorrection = true;
			// A negative override falls back to the inspector interpolationTime. Zero is accepted
			// as an instant transition.
			m_interpolatorRuntimeParameters.timeToInterpolate = overrideInterpolationTime >= 0 ? overrideInterpolationTime : interpolationTime;
			m_interpolatorRuntimeParameters.updateFormationPosition = true;
			m_interpolatorRuntimeParameters.dontInterpolatePosition = false;

		    // Runs after the defaults are set, so a subclass can override any of them.
		    CustomizeInterpolatorRuntimeParameters();
			// Apply transition parameters
			m_formationInterpolator.ApplyParameters(interpolationParameters);
			// Interpolate to the required positions
			m_formationInterpolator.StartInterpolation(newFormation, characterList, m_interpolatorRuntimeParameters);
		}

		#endregion Private Methods
	}

}
