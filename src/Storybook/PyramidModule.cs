/*
 * Formation module for the pyramid formation that reads slot counts from its configuration and
 * holds state set from outside: success and fail flags, a skill game object, the look-at side and
 * whether the top character is back. It computes nothing per step, so each value stays until a
 * setter changes it.
 */
namespace Storybook
{
	using global::System;
	using global::UnityEngine;
	
	[Serializable]
	public class PyramidModule : FormationModule
	{
		[NonSerialized]
		private PyramidFormation m_pyramidFormation;
		[NonSerialized]
        private CharacterSide m_lookAtSide;
        /// <summary>
        /// Not serialized, so it stays null until SetSkillGameObj is called.
        /// </summary>
        [NonSerialized]
		private SkillGameObj m_skillGameObj;
		private bool m_gameSucceed;
		private bool m_gameFailed;
		private bool m_topCharaBack;
        
        public PyramidModule() : base() { }
		
		public PyramidFormation PyramidFormation
		{
			get { return m_pyramidFormation; }
		}

		public int GetBaseCharaCount()
		{
			return m_pyramidFormation.pyramidConfiguration.GetBasaCharaCount();
		}
		
		public int GetTopCharaCount()
		{
			return m_pyramidFormation.pyramidConfiguration.GetTopCharaCount();
		}
		
		public int GetCharaCount()
		{
			return m_pyramidFormation.pyramidConfiguration.GetSlotCount();
		}
		
		public bool IsGameSucceed()
		{
			return m_gameSucceed;
		}
		
		public bool IsGameFailed()
		{
			return m_gameFailed;
		}
		
		public void SetGameSucceed(bool succeed)
		{
			m_gameSucceed = succeed;
		}
		
		public void SetGameFailed(bool failed)
		{
			m_gameFailed = failed;
		}
		
		public void SetSkillGameObj(SkillGameObj skillGameObj)
		{
			m_skillGameObj = skillGameObj;
		}
		
		public SkillGameObj GetSkillGameObj()
		{
			return m_skillGameObj;
		}

        public override void SetProperFormation(IFormation formation)
        {
            m_pyramidFormation = formation as PyramidFormation;
        }

        public CharacterSide LookAtSide
        {
            get { return m_lookAtSide; }
            set { m_lookAtSide = value; }
        }
		
		public bool TopCharaBack
		{
			get { return m_topCharaBack; }
			set { m_topCharaBack = value; }
		}
	}
}
