/*
 * Spawns a named particle through EffectSystem once on entry, at RootSpawningGO's position plus
 * offsets. The spawn call gets a fixed Vector2.one argument and no rotation or delay.
 */
using UnityEngine;
using HutongGames.PlayMaker;
namespace Storybook.ActionScript
{
	[ActionCategory("PrileRel/Animations")]
	public class SpawnParticle : HutongGames.PlayMaker.FsmStateAction 
	{
		[RequiredField]
		public FsmString ParticleName;
		[RequiredField]
		public FsmGameObject RootSpawningGO;
		public FsmFloat ParticlePositionOffsetX;
		public FsmFloat ParticlePositionOffsetY;

		float m_XScale;
		ObjectId	m_GfxObjId = new ObjectId(string.Empty, ObjectId.Usage.Animator);
		Quaternion m_Rotation = Quaternion.identity;

		public override void Reset () 
		{			
			ParticleName = null;
			RootSpawningGO = null; 			
			ParticlePositionOffsetX = 0f;
			ParticlePositionOffsetY = 0f;
		}
		
		public override void OnEnter () 
		{			
			m_XScale = RootSpawningGO.Value.transform.localScale.x;
			m_GfxObjId.SetId(ParticleName.Value);
			Vector2 spawnPos = RootSpawningGO.Value.transform.position;
			// The x offset is mirrored by the sign of the root's x scale, so an offset of 1 with
			// scale -1 spawns one unit to the left; Mathf.Sign treats 0 as positive.
			spawnPos.x += ParticlePositionOffsetX.Value * Mathf.Sign(m_XScale);
			spawnPos.y += ParticlePositionOffsetY.Value;
			EffectSystem.Instance.SpawnParticle(m_GfxObjId, spawnPos, Vector2.one);
			Finish();
		}				
	}
}
