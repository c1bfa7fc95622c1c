/*
 * Spawns a named graphics effect through EffectSystem once on entry, at RootSpawningGO's position
 * plus offsets and delayed by Delay. The sign of RootSpawningGO's x scale mirrors the x offset
 * and, with UseFacing, turns the effect around.
 */
using UnityEngine;
using HutongGames.PlayMaker;
namespace Storybook.ActionScript
{
	[ActionCategory("PrileRel/Animations")]
	public class SpawnGfxEffect : FsmStateAction 
	{
		[RequiredField]
		public FsmString GfxEffectName;
		[RequiredField]
		public FsmGameObject RootSpawningGO;
		public FsmBool UseFacing;
		public FsmFloat Delay;
		public FsmFloat GfxPositionOffsetX;
		public FsmFloat GfxPositionOffsetY;

		float m_XScale;
		ObjectId	m_GfxObjId = new ObjectId(string.Empty, ObjectId.Usage.Animator);
		Quaternion m_Rotation = Quaternion.identity;

		public override void Reset () 
		{			
			GfxEffectName = null;
			RootSpawningGO = null; 
			UseFacing = false;
			Delay = 0f;
			GfxPositionOffsetX = 0f;
			GfxPositionOffsetY = 0f;
		}
		
		public override void OnEnter () 
		{			
			// The rotation is reset on each entry, so a flip from an earlier entry does not carry
			// over.
			m_Rotation = Quaternion.identity;
			m_XScale = RootSpawningGO.Value.transform.localScale.x;
			m_GfxObjId.SetId(GfxEffectName.Value);
			if (UseFacing.Value)
			{
				if (Mathf.Sign(m_XScale) < 0)
				{
					// A negative x scale with UseFacing spins the effect 180 degrees about the y
					// axis.
					m_Rotation = Quaternion.Euler(Vector3.up * 180);
				}
			}
			Vector2 spawnPos = RootSpawningGO.Value.transform.position;
			// Example: x scale -2 with offset 0.5 moves the spawn point 0.5 to the left.
			// Converting the position to Vector2 drops z.
			spawnPos.x += GfxPositionOffsetX.Value * Mathf.Sign(m_XScale);
			spawnPos.y += GfxPositionOffsetY.Value;
			EffectSystem.Instance.SpawnGfxEffect(m_GfxObjId, spawnPos, m_Rotation, Delay.Value);
			Finish();
		}				
	}
}
