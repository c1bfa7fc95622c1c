/*
 * Formation module that keeps a typed reference to its column formation and treats the character
 * in slot 0 as the column's base.
 */
namespace Storybook
{
	using global::System;
	using global::UnityEngine;

	[Serializable]
	public class ColumnModule : FormationModule
	{
		[NonSerialized]
		private ColumnFormation m_columnFormation;
		
		public ColumnModule() : base() { }
		
		public Character GetBaseCharacter()
		{
			return m_formation.GetCharacterInSlot(0);
		}
		
		public ColumnFormation ColumnFormation
		{
			get { return m_columnFormation; }
		}
		
		public override void SetProperFormation(IFormation formation)
		{
			// Casts m_formation, which SetFormation stores just before calling this, so it holds
			// the same value as the argument; a non-column formation leaves the field null.
			m_columnFormation = m_formation as ColumnFormation;
		}
	}
}
