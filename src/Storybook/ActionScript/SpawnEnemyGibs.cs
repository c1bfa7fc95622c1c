/*
 * Spawns gib effects at the owner's position once on entry, then finishes. Head and body gibs
 * spawn every time; the secondary gib spawns only when SecondaryGib is set. Each goes through
 * EffectSystem with the prefab ObjectId its GibsParams provides.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace Storybook.ActionScript
{
	[ActionCategory("PrileRel/Animations")]
	public class SpawnEnemyGibs : FsmStateAction 
	{
		[ActionSection("Parameters for the GibHead")]
		[RequiredField]
		public GibsParams HeadGib = new GibsParams() ;

		[ActionSection("GameObject used as GibBody")]
		[RequiredField]
		public GibsParams BodyGib = new GibsParams() ;

		/// <summary>
		/// Null by default, so the secondary gib is optional.
		/// </summary>
		[ActionSection("GameObject used as Secondary Gib")]
		public GibsParams SecondaryGib = null ;

		public override void OnEnter () 
		{			
			base.OnEnter();
			Vector3 position = Owner.transform.position;
			EffectSystem.Instance.SpawnGibEffect(HeadGib.GetPrefabObjectId(), position, HeadGib);
			EffectSystem.Instance.SpawnGibEffect(BodyGib.GetPrefabObjectId(), position, BodyGib);
			if (SecondaryGib != null)
			{
				EffectSystem.Instance.SpawnGibEffect(SecondaryGib.GetPrefabObjectId(), position, SecondaryGib);
			}
			Finish();
		}		
	}
}
