/*
 * Abstract per-character state for a formation. It holds a slot index, hanging and pulling flags,
 * a pull side, two start flags and a saved velocity, plus empty virtual update hooks for
 * subclasses. The two start flags are cleared together by LastFrameUpdate, so each stays true only
 * until that next call.
 */
using UnityEngine;


namespace Storybook{
[System.Serializable]
public abstract class CharaFormationModule {

	private int m_positionInsideFormation;

	private bool m_isCharaHanging;
	private bool m_isCharaPulling;

	/// <summary>
	/// These start flags are set from outside and reset by LastFrameUpdate.
	/// </summary>
	private bool m_isStartBerseker;
	private bool m_isStartMermanSong;

	Vector2 m_savedVelocity;

	CharacterSide m_pullSide;

	public int PositionInsideFormation{get {return m_positionInsideFormation;} 	set { m_positionInsideFormation = value;}}

	public bool IsCharaHanging{get {return m_isCharaHanging;}			set { m_isCharaHanging = value;}}
	public bool IsCharaPulling{get {return m_isCharaPulling;} 	set { m_isCharaPulling = value;}}

	public CharacterSide PullSide{get{return m_pullSide;} set{m_pullSide = value;}}

	public bool IsStartBerseker{get{return m_isStartBerseker;} set{m_isStartBerseker = value;}}
	public bool IsStartMermanSong{get{return m_isStartMermanSong;} set{m_isStartMermanSong = value;}}

	/// <summary>
	/// Both hooks do nothing by default; a subclass overrides the one it needs.
	/// </summary>
	public virtual void FixedUpdateModule( Character chara ) {}
	public virtual void UpdateModule( Character chara ) {}

	public void LastFrameUpdate(){
		m_isStartBerseker = false;
		m_isStartMermanSong = false;
	}

	public void SaveVelocity( Vector2 velocity ){
		m_savedVelocity = velocity;
	}

	public Vector2 GetSavedVelocity(){
		return m_savedVelocity;
	}
}
}
