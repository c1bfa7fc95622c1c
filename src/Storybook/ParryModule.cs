/*
 * Lets a character reduce or cancel incoming attacks through a list of protection modules.
 * TryBlockAttack clears the attack's blocker ID, then checks each module. A module blocks when it
 * is enabled, the attack's parry layer passes its mask, and its collider touches the attacking
 * collider or it has none. Each blocking module scales damage and impulse down, can clear the stun
 * and freeze masks and immediate respawn, and records its ID as the blocker.
 * EnableProtectionModule switches modules by ID.
 */
using UnityEngine;

namespace Storybook
{
	[System.Serializable]
	public class ProtectionModule
	{
		[Tooltip("Enable or disable this protection module")]
		public bool moduleEnabled ;

		[Tooltip("If the attack collider will touch this collider the attack will blocked, if NULL every attack (compatible with the mask) will be blocked")]
		public Collider2D protectionCollider ;

		[Tooltip("Attack that can be parried")]
		[BitMask(typeof(BitMask), typeof(ParryLayerAssociation))]
		[Header("Parry Mask")]
		public BitMask parryMask ;

		[Tooltip("0 no protection, 1 full protection from damage")]
		[Range(0.0f, 1.0f)]
		public float damageProtectionFactor ;

		[Tooltip("0 no protection, 1 full protection from attack impulse")]
		[Range(0.0f, 1.0f)]
		public float impulseProtectionFactor ;

		[Tooltip("If true, the attack will not cause a stun in this character")]
		public bool protectionFromStun ;

		[Tooltip("If true, the attack will not cause a freeze in this character")]
		public bool protectionFromFreeze ;

		[Tooltip("If true, the attack will not cause an immediate respawn")]
		public bool protectionFromImmediateRespawn ;

		[Tooltip("Id of the module")]
		public ObjectId protectionModuleId = new ObjectId("Module ID", ObjectId.Usage.Animator);

		/// <summary>
		/// Not blocked when disabled or when there is no attacking collider. With no protection
		/// collider, every attack that passed the mask is blocked; otherwise only an attack whose
		/// collider touches it in the current physics state.
		/// </summary>
		public bool AttackBlocked( Collider2D attackingCollider )
		{
			if(!moduleEnabled ) return false;

			if( attackingCollider == null )
				return false ;

			if( protectionCollider == null )
			{
				// no protection collider this means every parryMask filtered contact will be blocked
				return true ;
			}
			return Physics2D.IsTouching(protectionCollider, attackingCollider);
		}
	}

	[System.Serializable]
	public class ParryModule
	{
		[Tooltip("Enable or disable the parry module")]
		public bool enabled;

		[Tooltip("List of colliders that could parry the attack")]
		public ProtectionModule[] protectionModuleList;

		public bool Enable { get { return enabled ;} set { enabled = value ; } }

		public void TryBlockAttack( ref AttackInfo receivedAttackInfo )
		{
			// Cleared first so the attack reads as unblocked when the module is off or nothing
			// matches.
			receivedAttackInfo.BlockedBy.SetInvalid();

			if(!enabled) return ;

			// Every matching module applies, not just the first: two modules of 0.5 take damage
			// from 100 to 50, then 25, and BlockedBy ends with the last match's ID. The list must
			// not be null once the module is enabled.
			for (int i = 0; i < protectionModuleList.Length ; i++)
			{
				ProtectionModule protectionModule = protectionModuleList[i] ;

				if( protectionModule.moduleEnabled 
					&& BitMaskUtil.IsFullyFiltered( receivedAttackInfo.ParryLayer, protectionModuleList[i].parryMask)
					&& protectionModule.AttackBlocked( receivedAttackInfo.AttackCollider ) )
				{
					// parried
					receivedAttackInfo.BlockedBy.SetId( protectionModule.protectionModuleId ) ;
					// A factor of 1 removes all damage and 0 leaves it unchanged.
					receivedAttackInfo.Damage *= 1.0f - protectionModule.damageProtectionFactor ;
					receivedAttackInfo.Impulse *= 1.0f - protectionModule.impulseProtectionFactor ;
					if( protectionModule.protectionFromStun )
					{
						// The info is read into a local, changed and assigned back so the cleared
						// mask is stored on the attack.
						StunInfo stunInfo = receivedAttackInfo.StunInfo ;
						stunInfo.stunMask = 0 ;
						receivedAttackInfo.StunInfo = stunInfo ;
					}

					if( protectionModule.protectionFromFreeze )
					{
						FreezeInfo freezeInfo = receivedAttackInfo.FreezeInfo ;
						freezeInfo.freezeMask = 0 ;
						receivedAttackInfo.FreezeInfo = freezeInfo ;
					}

					if( receivedAttackInfo.ImmediateRespawn && protectionModule.protectionFromImmediateRespawn )
					{
						receivedAttackInfo.ImmediateRespawn = false ;
					}
				}
			}
		}

		/// <summary>
		/// Every module with a matching ID is switched, and no match changes nothing.
		/// </summary>
		public void EnableProtectionModule( ObjectId protectionId, bool enable )
		{
			for (int i = 0; i < protectionModuleList.Length ; i++)
			{
				if( protectionModuleList[i].protectionModuleId == protectionId )
				{
					protectionModuleList[i].moduleEnabled = enable ;	
				}
			}
		}
	}
}
