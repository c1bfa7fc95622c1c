/*
 * Stores brigade health, stamina, power and memory. Current values go through clamping setters,
 * and the bonus values are simply stored. A nested record is the persisted state:
 * InitBrigadeStatsSaveState or the SaveStateData setter fills it, SetupFromAwake applies the
 * initial maxima and reads current values from it, PrepareBrigadeStatsSaveState copies current
 * values in, and RestoreBrigadeStatsSaveState copies them back. Stamina grows each call to
 * UpdateStamina unless refilling is stopped.
 */
using UnityEngine;

namespace Storybook{
[System.Serializable] 

public class BrigadeStats {

	/// <summary>
	/// This record holds only the four current values; maxima and bonus values are not part of it.
	/// </summary>
	[System.Serializable]
	public class BrigadeStatsSaveData {
		public float savedHealth;
		public float savedStamina;
		public float savedMemory;
		public float savedPower;
	};

	// Publicly adjustable stats

	[Tooltip("Initial max health with no bonus applied")]
	public float initialMaxHealth;

	[Tooltip("Initial max stamina with no bonus applied")]
	public float initialMaxStamina;

	[Tooltip("Initial stamina seconds needed to refill a single dose (change offline)")]
	public float initialSingleStaminaDoseRefillTime;

	[Tooltip("Initial max power with no bonus applied")]
	public float initialMaxPower;

	[Tooltip("Initial memory")]
	public float initialMemory;

	[Tooltip("Stamina single dose value")]
	public float staminaSingleDose;

	[Tooltip("Power single dose value")]
	public float powerSingleDose;

	// Health related

	private float m_currentHealth;
	/// <summary>
	/// Nothing in this class adds the bonus fields to the maxima.
	/// </summary>
	private float m_maxHealth;
	private float m_bonusHealthFromEnemy;
	private float m_bonusHealthFromChest;
	private float m_bonusHealthFromObject;

	// Stamina related

	private float m_currentStamina;
	private float m_maxStamina;
	/// <summary>
	/// Stamina gained per second, derived in SetupFromAwake from the dose size and the refill time.
	/// </summary>
	private float m_staminaRefillSpeed;
	/// <summary>
	/// While this is true, UpdateStamina leaves stamina unchanged.
	/// </summary>
	private bool m_staminaRefillStopped;

	// Power related

	private float m_currentPower;
	private float m_maxPower;
	private float m_bonusPowerFromEnemy;
	private float m_bonusPowerFromChest;
	private float m_bonusPowerFromObject;

	// Memory related

	private float m_currentMemory;
	private float m_bonusMemoryFromEnemy;
	private float m_bonusMemoryFromQuest;
	private float m_bonusMemoryFromNPC;
	private float m_bonusMemoryFromChest;
	private float m_bonusMemoryFromObject;

	/// <summary>
	/// The record starts at all zeros. If SetupFromAwake runs before it is filled, every current
	/// value starts at zero.
	/// </summary>
	private BrigadeStatsSaveData m_brigadeStatsSaveData = new BrigadeStatsSaveData();

	public void SetupFromAwake(){
		// The current values below are written straight to the fields, so they are not clamped
		// against the new maxima.
		MaxHealth = initialMaxHealth ;
		m_currentHealth = m_brigadeStatsSaveData.savedHealth;

		MaxStamina = initialMaxStamina; 
		// For example, a dose of 10 with a refill time of 5 gives a speed of 2 per second.
		StaminaRefillSpeed = RefillTimeToRefillSpeed( initialSingleStaminaDoseRefillTime);
		m_currentStamina = m_brigadeStatsSaveData.savedStamina;

		MaxPower = initialMaxPower ;
		m_currentPower = m_brigadeStatsSaveData.savedPower;

		CurrentMemory = m_brigadeStatsSaveData.savedMemory;
	}

	// Getters and Setters

	public float CurrentHealth{
		get{return m_currentHealth;}
		// Clamped to the range 0 to max. With max 100, setting 130 gives 100 and setting -5 gives
		// 0.
		set{m_currentHealth = Mathf.Clamp( value, 0.0f, m_maxHealth);}
	}

	public float MaxHealth{
		get{return m_maxHealth;}
		set {
			m_maxHealth = value;
			// Lowering the maximum pulls the current value down. Current 80 with max set to 50
			// becomes 50.
			m_currentHealth = Mathf.Clamp( m_currentHealth, 0.0f, m_maxHealth);
		}
	}

	public float BonusHealthFromEnemy{
		get{return m_bonusHealthFromEnemy;}
		set{m_bonusHealthFromEnemy = value;}
	}

	public float BonusHealthFromChest{
		get{return m_bonusHealthFromChest;}
		set{m_bonusHealthFromChest = value;}
	}

	public float BonusHealthFromObject{
		get{return m_bonusHealthFromObject;}
		set{m_bonusHealthFromObject = value;}
	}

	public float CurrentStamina{
		get{return m_currentStamina;}
		set{m_currentStamina = Mathf.Clamp( value, 0.0f, m_maxStamina);}
	}

	public float MaxStamina{
		get{return m_maxStamina;}
		set{
			m_maxStamina = value;
			m_currentStamina = Mathf.Clamp( m_currentStamina, 0.0f, m_maxStamina);
		}
	}

	public float StaminaRefillSpeed{
		get{return m_staminaRefillSpeed;}
		set{m_staminaRefillSpeed = value;}
	}

	/// <summary>
	/// For example, a speed of 2 with dt 0.5 adds 1, and the setter caps the result at MaxStamina.
	/// </summary>
	public void UpdateStamina(float dt){
		if(!m_staminaRefillStopped)
			CurrentStamina += StaminaRefillSpeed * dt;
	}

	public void StaminaRefillStop(){
		m_staminaRefillStopped = true;
	}

	public void StaminaRefillStart(){
		m_staminaRefillStopped = false;
	}

	public float CurrentPower{
		get{return m_currentPower;}
		set{m_currentPower = Mathf.Clamp( value, 0.0f, m_maxPower);}
	}

	public float MaxPower{
		get{return m_maxPower;}
		set{
			m_maxPower = value;
			m_currentPower = Mathf.Clamp( m_currentPower, 0.0f, m_maxPower);
		}
	}

	public float BonusPowerFromEnemy{
		get{return m_bonusPowerFromEnemy;}
		set{m_bonusPowerFromEnemy = value;}
	}

	public float BonusPowerFromChest{
		get{return m_bonusPowerFromChest;}
		set{m_bonusPowerFromChest = value;}
	}

	public float BonusPowerFromObject{
		get{return m_bonusPowerFromObject;}
		set{m_bonusPowerFromObject = value;}
	}

	public float CurrentMemory{
		get{return m_currentMemory;}
		set {
			// Memory has only a lower bound of zero and no maximum.
			m_currentMemory = Mathf.Max(value, 0.0f);
		}
	}

	public float BonusMemoryFromEnemy{
		get{return m_bonusMemoryFromEnemy;}
		set {
			m_bonusMemoryFromEnemy = value;
		}
	}

	public float BonusMemoryFromQuest{
		get{return m_bonusMemoryFromQuest;}
		set {
			m_bonusMemoryFromQuest = value;
		}
	}

	public float BonusMemoryFromNPC{
		get{return m_bonusMemoryFromNPC;}
		set {
			m_bonusMemoryFromNPC = value;
		}
	}

	public float BonusMemoryFromChest{
		get{return m_bonusMemoryFromChest;}
		set {
			m_bonusMemoryFromChest = value;
		}
	}

	public float BonusMemoryFromObject{
		get{return m_bonusMemoryFromObject;}
		set {
			m_bonusMemoryFromObject = value;
		}
	}

	// Save state management
	public void InitBrigadeStatsSaveState(){
		// A fresh save starts with full health, stamina and power, and memory at initialMemory.
		m_brigadeStatsSaveData.savedHealth = initialMaxHealth;
		m_brigadeStatsSaveData.savedStamina = initialMaxStamina;
		m_brigadeStatsSaveData.savedMemory = initialMemory;
		m_brigadeStatsSaveData.savedPower = initialMaxPower;
	}

	public void PrepareBrigadeStatsSaveState(){
		m_brigadeStatsSaveData.savedHealth = CurrentHealth;
		m_brigadeStatsSaveData.savedStamina = CurrentStamina;
		m_brigadeStatsSaveData.savedMemory = CurrentMemory;
		m_brigadeStatsSaveData.savedPower = CurrentPower;
	}

	/// <summary>
	/// Values go back through the setters, so they are clamped against the current maxima.
	/// </summary>
	public void RestoreBrigadeStatsSaveState(){
		CurrentHealth = m_brigadeStatsSaveData.savedHealth;
		CurrentStamina = m_brigadeStatsSaveData.savedStamina;
		CurrentMemory = m_brigadeStatsSaveData.savedMemory;
		CurrentPower = m_brigadeStatsSaveData.savedPower;
	}

	public BrigadeStatsSaveData SaveStateData
	{
		get { return m_brigadeStatsSaveData; }
		// After a replacement, later Prepare and Restore calls read and write the supplied object.
		set { m_brigadeStatsSaveData = value; }
	}

	/// <summary>
	/// With a refill time of zero or less, the speed uses the frame delta at call time, so one dose
	/// refills in about a frame. For example, a dose of 10 with a delta of 0.02 gives 500 per
	/// second.
	/// </summary>
	private float RefillTimeToRefillSpeed( float refillTime){
		if( refillTime > 0.0f )
			return staminaSingleDose / refillTime;

		return staminaSingleDose / Time.deltaTime;
	}
}
}
