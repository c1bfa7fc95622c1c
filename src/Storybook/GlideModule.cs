/*
 * Formation module that only keeps a typed reference to its glide formation; the cast leaves it
 * null for any other formation type.
 */
namespace Storybook
{
	using global::System;
	using global::UnityEngine;
	
	[Serializable]
	public class GlideModule : FormationModule
	{
		[NonSerialized]
		private GlideFormation m_glideFormation;

		public GlideModule() : base() { }
		
		public GlideFormation GlideFormation
		{
			get { return m_glideFormation; }
		}
		
		public override void SetProperFormation(IFormation formation)
		{
			m_glideFormation = formation as GlideFormation;
		}
	}
}
