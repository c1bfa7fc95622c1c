/*
 * Decides each physics step whether a 2D character touches ground, a left or right wall, or a
 * ceiling, and keeps ground and wall normals and the character's velocity relative to the ground.
 * FixedUpdate reads the collider's current contacts, which set per-step flags and blend normals.
 * CheckCollisions then tests the rest with raycasts from four corners inset from the collider
 * bounds, skipping rays when two overlap boxes find nothing on the layer mask. A ground or wall
 * contact flag wins over the raycasts, and every contact flag is cleared at the end of the step.
 * SetupCollisionInfo must run before Start.
 */
using UnityEngine ;

namespace Storybook
{
	public class CharacterCollisionInfo : MonoBehaviour
	{
		/// <summary>
		/// When false, CheckCeil leaves IsOnCeil false even if a ceiling contact was found, and the
		/// upward rays are skipped.
		/// </summary>
		[Header("Optimization")]
		[Tooltip("If true execute the test for ceil contact")]
		public bool executeCeilContactTest;

		/// <summary>
		/// Capacity of the contact buffer: GetContacts fills at most this many contacts per step,
		/// and OnCollisionStaySimulate never sees any beyond it.
		/// </summary>
		private static int CONTACT_POINTS_ARRAY_SIZE = 5 ;
		private ContactPoint2D[] m_contactPoints = new ContactPoint2D[CONTACT_POINTS_ARRAY_SIZE] ;
		/// <summary>
		/// One slot is enough because the broad phase only checks whether the overlap count is
		/// above zero.
		/// </summary>
		private Collider2D[] m_broadphaseTestResult = new Collider2D[1] ;
		private ContactFilter2D m_contactFilter ;
		private Rigidbody2D m_characterBody ;
		private Collider2D m_characterCollider ;
		/// <summary>
		/// Reused each step by RaycastBroadPhase, and both overlap boxes share this size.
		/// </summary>
		private Vector2 m_broadphaseBoxSize = Vector2.zero ;

		private LayerMask m_layerMask ;
		/// <summary>
		/// Set through SetupCollisionInfo. It is the vertical offset of the ground and ceiling ray
		/// origins, half the length of those rays, the full length of the wall rays, and half the
		/// height of the broad-phase boxes.
		/// </summary>
		private float m_groundCheckerRadius ;
		/// <summary>
		/// Cosine of (90 - wallMinAngleThreshold) degrees, computed in Start. A normal whose x
		/// magnitude is above it counts as a wall, below it as ground or ceiling; with 65 degrees
		/// it is cos 25°, about 0.906.
		/// </summary>
		private float m_wallXThreshold ;
		/// <summary>
		/// Set by RaycastBroadPhase when the box along the inset bottom edge overlaps anything on
		/// the layer mask; it gates the ground rays and the lower wall rays.
		/// </summary>
		private bool m_groundWallsBroadphaseDetect ;
		/// <summary>
		/// Same for the box along the inset top edge; it gates the ceiling rays and the upper wall
		/// rays.
		/// </summary>
		private bool m_ceilWallsBroadphaseDetect ;

	/// <summary>
	/// Fractions of the collider's half-extents by which the ray corners are pulled inward from the
	/// bounds, so ground rays start away from the side edges and wall rays away from the top and
	/// bottom.
	/// </summary>
	[Header("Margin for ray collisions")]
	[Range(0.0f, 1.0f)]
	public float marginScaleX = 0.25f ;
	[Range(0.0f, 1.0f)]
	public float marginScaleY = 0.20f ;

	[Tooltip("Angle degree to be considered on wall, read at start")]
	[Range(0.0f, 90.0f)]
	public float wallMinAngleThreshold = 65.0f;

	private bool m_isOnGround = false ;
	/// <summary>
	/// The FromCollisionCallback flags are set only by OnCollisionStaySimulate, read by the Check
	/// methods in the same step, and cleared at the end of FixedUpdate.
	/// </summary>
	private bool m_isOnGroundFromCollisionCallback = false ;
	private bool m_isOnWallRight = false ;
	private bool m_isOnWallRightFromCollisionCallback = false ;
	private bool m_isOnWallLeft = false ;
	private bool m_isOnWallLeftFromCollisionCallback = false ;
	private bool m_isOnCeil = false ;
	private bool m_isOnCeilFromCollisionCallback = false ;
	/// <summary>
	/// Unlike the wall normals, the ground normals are not zeroed at the start of a step, so
	/// contact normals are blended into the previous step's value.
	/// </summary>
	private Vector2 m_groundNormalLeft = new Vector2() ;
	private Vector2 m_groundNormalRight = new Vector2() ;
	private Vector2 m_groundBinormalLeft = new Vector2() ;
	private Vector2 m_groundBinormalRight = new Vector2() ;
	private Vector2 m_wallNormalLeft = new Vector2() ;
	private Vector2 m_wallNormalRight = new Vector2() ;
	private Vector2 m_groundRelativeSpeed = new Vector2() ;

	/// <summary>
	/// Copies another instance's detection results but clears its own ground and wall callback
	/// flags and both broad-phase flags, so no per-step contact state is carried over; the next
	/// FixedUpdate recomputes them.
	/// </summary>
	public void CopyState(CharacterCollisionInfo collisionInfo)
	{
		// ground
		m_isOnGround = collisionInfo.m_isOnGround ;
		m_groundRelativeSpeed = collisionInfo.m_groundRelativeSpeed ;
		m_groundNormalLeft = collisionInfo.m_groundNormalLeft ;
		m_groundNormalRight = collisionInfo.m_groundNormalRight ;
		m_groundBinormalLeft = collisionInfo.m_groundBinormalLeft ;
		m_groundBinormalRight = collisionInfo.m_groundBinormalRight ;
		m_isOnGroundFromCollisionCallback = false ;
		// right wall
		m_isOnWallRight = collisionInfo.m_isOnWallRight ;
		m_wallNormalRight = collisionInfo.m_wallNormalRight ;
		m_isOnWallRightFromCollisionCallback = false ;
		// left wall
		m_isOnWallLeft = collisionInfo.m_isOnWallLeft ;
		m_wallNormalLeft = collisionInfo.m_wallNormalLeft ;
		m_isOnWallLeftFromCollisionCallback = false ;
		// ceil
		m_isOnCeil = collisionInfo.m_isOnCeil ;

		m_groundWallsBroadphaseDetect = false ;
		m_ceilWallsBroadphaseDetect  = false ;
	}

		/// <summary>
		/// Must be called before Start: Start copies m_layerMask into the contact filter, so a
		/// later call changes the raycast and overlap mask but not the contacts read by
		/// OnCollisionStaySimulate.
		/// </summary>
		public void SetupCollisionInfo(LayerMask layer, float groundCheckerRadius )
		{
			m_layerMask = layer ;
			m_groundCheckerRadius = groundCheckerRadius ;
		}

		// read only info
		public bool IsOnGround { get { return m_isOnGround ; } }
		public bool IsOnWallLeft { get { return m_isOnWallLeft ; } }
		public bool IsOnWallRight { get { return m_isOnWallRight ; } }
		public bool IsOnCeil { get { return m_isOnCeil ; } }
		public Vector2 GroundNormalLeft { get { return m_groundNormalLeft ; } }
		public Vector2 GroundNormalRight { get { return m_groundNormalRight ; } }
		public Vector2 GroundBinormalLeft { get { return m_groundBinormalLeft ; } }
		public Vector2 GroundBinormalRight { get { return m_groundBinormalRight ; } }
		public Vector2 WallNormalLeft { get { return m_wallNormalLeft ; } }
		public Vector2 WallNormalRight { get { return m_wallNormalRight ; } }
		public Vector2 GroundRelativeSpeed { get { return m_groundRelativeSpeed ; } }

		// write only info
		public bool ForceIsOnGround { set { m_isOnGround = value ; } }
		public bool ForceIsOnWallLeft { set { m_isOnWallLeft = value ; } }
		public bool ForceIsOnWallRight { set { m_isOnWallRight = value ; } }
		public bool ForceIsOnCeil { set { m_isOnCeil = value ; } }
		public Vector2 ForceGroundNormalLeft { set { m_groundNormalLeft = value ; } }
		public Vector2 ForceGroundNormalRight { set { m_groundNormalRight = value ; } }
		public Vector2 ForceGroundBinormalLeft { set { m_groundBinormalLeft = value ; } }
		public Vector2 ForceGroundBinormalRight { set { m_groundBinormalRight = value ; } }
		public Vector2 ForceWallNormalLeft { set { m_wallNormalLeft = value ; } }
		public Vector2 ForceWallNormalRight { set { m_wallNormalRight = value ; } }
		public Vector2 ForceGroundRelativeSpeed { set { m_groundRelativeSpeed = value ; } }

		/// <summary>
		/// Returns 0 when grounded. Otherwise it casts both ground rays down maxDistance plus the
		/// checker radius and returns the smaller hit distance, measured from the inset bottom
		/// line, or maxDistance if neither ray finds ground.
		/// </summary>
		public float GetDistanceFromGround(float maxDistance)
		{
			if( IsOnGround )
				return 0.0f ;

			float result = maxDistance ;

			Vector3 boundsHPaddingVector = m_characterCollider.bounds.extents ;
			boundsHPaddingVector.Set(boundsHPaddingVector.x * marginScaleX, boundsHPaddingVector.y * marginScaleY, 0.0f ) ;

			Vector3 rightBoundsDown = m_characterCollider.bounds.max - boundsHPaddingVector;
			Vector3 leftBoundsDown = m_characterCollider.bounds.min + boundsHPaddingVector;
			Vector3 ceilLeft = leftBoundsDown ;
			ceilLeft.Set(ceilLeft.x, rightBoundsDown.y, 0.0f );
			Vector3 ceilRight = rightBoundsDown ;
			ceilRight.Set(ceilRight.x, leftBoundsDown.y, 0.0f );
			Vector3 groundLeft = leftBoundsDown + Vector3.up * m_groundCheckerRadius;
			Vector3 groundRight = ceilRight + Vector3.up * m_groundCheckerRadius;

			// Rays start one radius above the inset bottom line, so the radius is added to the
			// length and subtracted from each hit: with radius 0.1, a hit at 0.8 gives 0.7, and a
			// hit inside that first radius clamps to 0.
			float distance = maxDistance + m_groundCheckerRadius ;

			RaycastHit2D hit = Physics2D.Raycast(groundLeft, Vector2.down, distance, m_layerMask );
			// Only a non-trigger surface facing up and flatter than the wall threshold counts as
			// ground, the same test CheckGround uses.
			bool groundCheckLeft = hit.collider != null && !hit.collider.isTrigger && hit.normal.y > 0.0f && Mathf.Abs( hit.normal.x ) < m_wallXThreshold ;
			if( groundCheckLeft )
				result = Mathf.Min( result, Mathf.Max( 0.0f, hit.distance - m_groundCheckerRadius ) ) ;

			hit = Physics2D.Raycast(groundRight, Vector2.down, distance, m_layerMask );
			bool groundCheckRight = hit.collider != null && !hit.collider.isTrigger && hit.normal.y > 0.0f && Mathf.Abs( hit.normal.x ) < m_wallXThreshold ;
			if( groundCheckRight )
				result = Mathf.Min( result, Mathf.Max( 0.0f, hit.distance - m_groundCheckerRadius ) ) ;

			return result ;
		}

		private void Start()
		{
			m_characterBody = GetComponent<Rigidbody2D>() ;
			m_characterCollider = GetComponent<Collider2D>() ;
			m_wallXThreshold = Mathf.Cos( Mathf.Deg2Rad * (90.0f - wallMinAngleThreshold) ) ;

			// init vars
			m_isOnGround = false ;
			m_isOnWallLeft = false ;
			m_isOnWallRight = false ;
			m_isOnCeil = false ;

			// Triggers are left out of contacts, matching the isTrigger checks on every ray hit.
			m_contactFilter.useTriggers = false ;
			m_contactFilter.useLayerMask = true ;
			m_contactFilter.layerMask = m_layerMask ;
		}

		/// <summary>
		/// Wall normals are zeroed here so OnCollisionStaySimulate blends only this step's wall
		/// contacts. Contact reading must come before CheckCollisions, which gives the contact
		/// flags priority.
		/// </summary>
		private void FixedUpdate()
		{
			m_wallNormalLeft = Vector2.zero ;
			m_wallNormalRight = Vector2.zero ;

			OnCollisionStaySimulate() ;
			CheckCollisions() ;

			// Clearing the callback flags here means each contact counts for one step only.
			m_isOnGroundFromCollisionCallback = false ;
			m_isOnCeilFromCollisionCallback = false ;
			m_isOnWallRightFromCollisionCallback = false ;
			m_isOnWallLeftFromCollisionCallback = false ;
		}

		/// <summary>
		/// Classifies each current contact by its normal: x above the wall threshold is a left wall
		/// and x below its negative a right wall. Otherwise positive y is ground and anything else
		/// is ceiling.
		/// </summary>
		private void OnCollisionStaySimulate()
		{
			int contacts = m_characterCollider.GetContacts( m_contactFilter, m_contactPoints ) ;
			for (int i = 0; i < contacts ; i++)
			{
				ContactPoint2D contactPoint = m_contactPoints[i] ;

				if( contactPoint.normal.x > m_wallXThreshold )
				{
					// left wall
					m_isOnWallLeftFromCollisionCallback = true ;
					m_isOnWallLeft = true ;
					// Adding and renormalizing blends the normals: (1,0) then (0.96,0.28) gives
					// (1.96,0.28), normalized to about (0.99,0.14).
					m_wallNormalLeft += contactPoint.normal ;
					m_wallNormalLeft.Normalize();
				}

				if( contactPoint.normal.x < -m_wallXThreshold )
				{
					// right wall
					m_isOnWallRightFromCollisionCallback = true ;
					m_isOnWallRight = true ;
					m_wallNormalRight += contactPoint.normal ;
					m_wallNormalRight.Normalize();
				}

				// The wall flags still hold the previous step's result until CheckWalls runs, so a
				// wall from the last step also keeps this contact out of the ground and ceiling
				// branch.
				bool isOnWall = m_isOnWallLeft || m_isOnWallRight ;

				if( !isOnWall )
				{
					// no wall this is the floor
					if( contactPoint.normal.y > 0.0f )
					{
						// floor
						m_isOnGroundFromCollisionCallback = true ;
						m_isOnGround = true ;
						m_groundNormalLeft += contactPoint.normal ;
						m_groundNormalLeft.Normalize();
						// The binormal (y, -x) runs along the surface toward +x: normal (0,1)
						// gives (1,0), and (-0.6,0.8) gives (0.8,0.6).
						m_groundBinormalLeft.Set(m_groundNormalLeft.y, -m_groundNormalLeft.x) ;
						UpdateGroundRelativeSpeed( contactPoint.rigidbody ) ;

						// Contacts yield one ground normal, so both sides share it.
						m_groundNormalRight = m_groundNormalLeft ;
						m_groundBinormalRight = m_groundBinormalLeft ;
					}
					else
					{
						// ceil
						m_isOnCeilFromCollisionCallback = true ;
						m_isOnCeil = true ;
					}
				}
			}
		}

		private void CheckCollisions()
		{
			// Example: bounds min (0,0) and max (2,4) with margins 0.25 and 0.2 give padding
			// (0.25,0.4). Then rightBoundsDown is the top-right corner (1.75,3.6), leftBoundsDown
			// the bottom-left (0.25,0.4), ceilLeft the top-left (0.25,3.6) and ceilRight the
			// bottom-right (1.75,0.4).
			Vector3 boundsHPaddingVector = m_characterCollider.bounds.extents ;
			boundsHPaddingVector.Set(boundsHPaddingVector.x * marginScaleX, boundsHPaddingVector.y * marginScaleY, 0.0f ) ;

			Vector3 rightBoundsDown = m_characterCollider.bounds.max - boundsHPaddingVector ;
			Vector3 leftBoundsDown = m_characterCollider.bounds.min + boundsHPaddingVector ;
			Vector3 ceilLeft = leftBoundsDown ;
			ceilLeft.Set(ceilLeft.x, rightBoundsDown.y, 0.0f );
			Vector3 ceilRight = rightBoundsDown ;
			ceilRight.Set(ceilRight.x, leftBoundsDown.y, 0.0f );
			// Ground rays start one radius above the bottom corners and, with a length of two
			// radii, end one radius below them: with radius 0.1, from y 0.5 down to 0.3.
			Vector3 groundLeft = leftBoundsDown + Vector3.up * m_groundCheckerRadius;
			Vector3 groundRight = ceilRight + Vector3.up * m_groundCheckerRadius;

			// bottom checks
			Vector3 downLeft = ceilLeft + Vector3.down * m_groundCheckerRadius;
			Vector3 downRight = rightBoundsDown + Vector3.down * m_groundCheckerRadius;

			float fullRayLength = 2.0f * m_groundCheckerRadius ;

			// The broad phase must run first because every raycast below is gated by its flags,
			// and CheckCeil must follow CheckGround because it reads the new ground flag.
			RaycastBroadPhase( leftBoundsDown, ceilRight, ceilLeft, rightBoundsDown, m_groundCheckerRadius );

			CheckGround( groundLeft, groundRight, fullRayLength );
			// Wall rays start at the four corners themselves and reach one radius sideways.
			CheckWalls( ceilLeft, leftBoundsDown, rightBoundsDown, ceilRight );
			CheckCeil( downLeft, downRight, fullRayLength );
		}

		/// <summary>
		/// A ground contact this step settles the result without rays and keeps the contact
		/// normals. Otherwise both normals reset to up, and each side casts only if the lower
		/// broad-phase box found something. A side that misses borrows the other side's normal and
		/// binormal.
		/// </summary>
		private void CheckGround( Vector2 groundLeftOrigin, Vector2 groundRightOrigin, float raycastLength )
		{
			if( m_isOnGroundFromCollisionCallback )
			{
				m_isOnGround = true ;
				return ;
			}

			bool isOnGroundLeft = false ;
			// check left ground collision
			m_groundNormalLeft = Vector2.up ;
			if( m_groundWallsBroadphaseDetect )
			{
				RaycastHit2D hit = Physics2D.Raycast(groundLeftOrigin, Vector2.down, raycastLength, m_layerMask );
				isOnGroundLeft = hit.collider != null && !hit.collider.isTrigger && hit.normal.y > 0.0f && Mathf.Abs( hit.normal.x ) < m_wallXThreshold ;
				if( isOnGroundLeft )
				{
					m_groundNormalLeft = hit.normal ;
					m_groundBinormalLeft.Set(m_groundNormalLeft.y, -m_groundNormalLeft.x) ;
					UpdateGroundRelativeSpeed( hit.rigidbody ) ;
				}
			}

			bool isOnGroundRight = false ;
			// check right ground collision
			m_groundNormalRight = Vector2.up ;
			if( m_groundWallsBroadphaseDetect )
			{
				RaycastHit2D hit = Physics2D.Raycast(groundRightOrigin, Vector2.down, raycastLength, m_layerMask );
				isOnGroundRight = hit.collider != null && !hit.collider.isTrigger && hit.normal.y > 0.0f && Mathf.Abs( hit.normal.x ) < m_wallXThreshold ;
				if( isOnGroundRight )
				{
					m_groundNormalRight = hit.normal ;
					m_groundBinormalRight.Set(m_groundNormalRight.y, -m_groundNormalRight.x) ;
					// When both sides hit, this call runs last, so the relative speed comes from
					// the right-hand ground body.
					UpdateGroundRelativeSpeed( hit.rigidbody ) ;

					if( !isOnGroundLeft )
					{
						// no norm for left, use right, approximation
						m_groundNormalLeft = m_groundNormalRight ;
						m_groundBinormalLeft = m_groundBinormalRight ;
					}
				}
			}

			if( !isOnGroundRight )
			{
				if( isOnGroundLeft )
				{
					// no norm for right, use left, approximation
					m_groundNormalRight = m_groundNormalLeft ;
					m_groundBinormalRight = m_groundBinormalLeft ;
				}
			}

			// globals
			m_isOnGround = isOnGroundLeft ? true : isOnGroundRight ;
		}

		/// <summary>
		/// For each side a contact flag decides alone. Otherwise the flag is recomputed from an
		/// upper ray gated by the top box and, if that misses, a lower ray gated by the bottom box.
		/// Ray hits set only the flags, not the wall normals, which stay zero unless a contact set
		/// them.
		/// </summary>
		void CheckWalls( Vector2 upLeftOrigin, Vector2 downLeftOrigin, Vector2 upRightOrigin, Vector2 downRightOrigin )
		{
			if( m_isOnWallLeftFromCollisionCallback )
				m_isOnWallLeft = true;
			else
			{
				m_isOnWallLeft = false;
				if( m_ceilWallsBroadphaseDetect )
				{
					RaycastHit2D hit = Physics2D.Raycast(upLeftOrigin, Vector2.left, m_groundCheckerRadius, m_layerMask );
					m_isOnWallLeft |= hit.collider != null && !hit.collider.isTrigger && hit.normal.x > m_wallXThreshold ;
				}

				if( !m_isOnWallLeft && m_groundWallsBroadphaseDetect )
				{
					RaycastHit2D hit = Physics2D.Raycast(downLeftOrigin, Vector2.left, m_groundCheckerRadius, m_layerMask );
					m_isOnWallLeft |= hit.collider != null && !hit.collider.isTrigger && hit.normal.x > m_wallXThreshold ;
				}
			}

			if( m_isOnWallRightFromCollisionCallback )
				m_isOnWallRight = true;
			else
			{
				m_isOnWallRight = false ;
				if( m_ceilWallsBroadphaseDetect )
				{
					RaycastHit2D hit = Physics2D.Raycast(upRightOrigin, Vector2.right, m_groundCheckerRadius, m_layerMask );
					m_isOnWallRight |= hit.collider != null && !hit.collider.isTrigger && hit.normal.x < -m_wallXThreshold ;
				}

				if( !m_isOnWallRight && m_groundWallsBroadphaseDetect )
				{
					RaycastHit2D hit = Physics2D.Raycast(downRightOrigin, Vector2.right, m_groundCheckerRadius, m_layerMask );
					m_isOnWallRight |= hit.collider != null && !hit.collider.isTrigger && hit.normal.x < -m_wallXThreshold ;
				}
			}
		}

		/// <summary>
		/// The flag is reset every step. The ceiling is tested only while airborne and with
		/// executeCeilContactTest on, so a ceiling contact while grounded is dropped, and the right
		/// ray is cast only if the left one missed.
		/// </summary>
		private void CheckCeil( Vector2 ceilLeftOrigin, Vector2 ceilRightOrigin, float raycastLength )
		{
			m_isOnCeil = false ;

			if( !m_isOnGround && executeCeilContactTest )
			{
				if( m_isOnCeilFromCollisionCallback )
				{
					m_isOnCeil = true ;
					return ;
				}

				if( m_ceilWallsBroadphaseDetect )
				{
					RaycastHit2D hit = Physics2D.Raycast(ceilLeftOrigin, Vector2.up, raycastLength, m_layerMask );
					m_isOnCeil = hit.collider != null && !hit.collider.isTrigger && hit.normal.y < 0.0f && Mathf.Abs( hit.normal.x ) < m_wallXThreshold ;

					if( !m_isOnCeil )
					{
						hit = Physics2D.Raycast(ceilRightOrigin, Vector2.up, raycastLength, m_layerMask );
						m_isOnCeil = hit.collider != null && !hit.collider.isTrigger && hit.normal.y < 0.0f && Mathf.Abs( hit.normal.x ) < m_wallXThreshold ;
					}
				}
			}
		}

		/// <summary>
		/// Character velocity minus the ground body's velocity, taken from a VelocityFromRB
		/// component when the body has one and otherwise from the Rigidbody2D. With no ground body
		/// it is the character's own velocity, and without a character body nothing changes.
		/// Example: (3,0) on a platform moving (1,0) gives (2,0).
		/// </summary>
		private void UpdateGroundRelativeSpeed( Rigidbody2D terrainBody )
		{
			if(m_characterBody != null)
			{
				m_groundRelativeSpeed = m_characterBody.velocity ;
				if( terrainBody != null )
				{
					VelocityFromRB velFromRB = terrainBody.GetComponent<VelocityFromRB>() ;
					if( velFromRB != null )
					{
						m_groundRelativeSpeed -= velFromRB.GetVelocity() ;
					}
					else
					{
						m_groundRelativeSpeed -= terrainBody.velocity ;
					}
				}
			}
		}

		/// <summary>
		/// Each box covers the rays at one edge: as wide as the corner spacing plus one radius on
		/// each side, where the wall rays reach, and two radii tall, where the ground or ceiling
		/// rays run. In the earlier example the bottom box is 1.7 by 0.2, centered at (1,0.4).
		/// </summary>
		private void RaycastBroadPhase( Vector2 downLeftOrigin, Vector2 downRightOrigin, Vector2 upLeftOrigin, Vector2 upRightOrigin, float raycastHalfLength )
		{
			float fullRayLength = raycastHalfLength * 2.0f ;

			// check down ray wall broadphase
			m_broadphaseBoxSize.Set(downRightOrigin.x - downLeftOrigin.x + fullRayLength, fullRayLength ) ;
			Vector2 broadphaseBoxCenter = (downLeftOrigin + downRightOrigin ) * 0.5f ;
			m_groundWallsBroadphaseDetect = Physics2D.OverlapBoxNonAlloc( broadphaseBoxCenter, m_broadphaseBoxSize, 0.0f, m_broadphaseTestResult, m_layerMask ) > 0 ; 

			// check up ray wall broadphase
			broadphaseBoxCenter = (upLeftOrigin + upRightOrigin ) * 0.5f ;
			m_ceilWallsBroadphaseDetect = Physics2D.OverlapBoxNonAlloc( broadphaseBoxCenter, m_broadphaseBoxSize, 0.0f, m_broadphaseTestResult, m_layerMask ) > 0 ; 
		}
	}
}
