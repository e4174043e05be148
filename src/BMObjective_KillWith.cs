/*
 * Counts kills made with one damage type, named by the string key in info.data. Each kill event
 * carries an Enemy.DamagedBy value, which GetKilledByKeyByType maps to the same string keys. Only
 * a match calls Increment. GetDamageTypeString turns the key into display text for the flavor
 * name. Failure is reported only after the level ends without ObjectiveMet.
 */
using UnityEngine;

//======================================
// Kill enemies with a particular weapon.
//======================================
public class BMObjective_KillWith : BMObjective_Count
{
	/// <summary>
	/// Set from info.data in Activate, and compared by exact, case-sensitive string equality
	/// against keys such as "Fire" or "Shock".
	/// </summary>
	private string m_damageTypeKey;
	
	public override string GetId()
	{
		return "KillWith";
	}
	
	public override string GetFlavorName()
	{
		if ( Goal != 1 )
		{
			return string.Format("Kill {0} enemies with {1}.", Goal, GetDamageTypeString());
		}
		else
		{
			// For a single kill the count is left out of the text; Goal is still passed as
			// argument 0, which the format does not reference.
			return string.Format("Kill an enemy with {1}.", Goal, GetDamageTypeString());
		}
	}
	
	private string GetDamageTypeString()
	{
		// A key not listed here, including a null key, falls through every comparison to "Basic
		// Damage".
		if ( m_damageTypeKey == "Shock" )
			return "Lightning";
		else if ( m_damageTypeKey == "Fire" )
			return "Fire";
		else if ( m_damageTypeKey == "Ice" )
			return "Ice";
		else if ( m_damageTypeKey == "Pierce" )
			return "Pierce Damage";
		else if ( m_damageTypeKey == "Poison" )
			return "Poison";
		else if ( m_damageTypeKey == "Light" )
			return "Radiant";
		else if ( m_damageTypeKey == "Dark" )
			return "Dark";
		else if ( m_damageTypeKey == "Explosion" )
		{
			// Explosion and Boulder also change with Goal: Goal 3 gives "Kill 3 enemies with
			// Explosions.", and Goal 1 gives "Kill an enemy with an Explosion."
			if ( Goal != 1 )
			{
				return "Explosions";
			}
			else
			{
				return "an Explosion";
			}
		}
		else if ( m_damageTypeKey == "Bleed" )
			return "Bleed";
		else if ( m_damageTypeKey == "Basic" )
			return "Physical Damage";
		else if ( m_damageTypeKey == "Blunt" )
			return "Blunt Damage";
		else if ( m_damageTypeKey == "Slice" )
			return "Slice Damage";
		else if ( m_damageTypeKey == "Falling" )
			return "Fall Damage";
		else if ( m_damageTypeKey == "Boulder" )
		{
			if ( Goal != 1 )
			{
				return "Boulders";
			}
			else
			{
				return "a Boulder";
			}
		}
		else
			return "Basic Damage";
		
	}
	
	public override void Activate ( ActivationInfo info )
	{
		base.Activate(info);
		m_damageTypeKey = info.data;
		BMObjectiveManager.Instance.OnKilledBy += OnKilledBy;		
	}
	
	public override void Deactivate()
	{
		BMObjectiveManager.Instance.OnKilledBy -= OnKilledBy;			
	}
	
	private void OnKilledBy ( Enemy.DamagedBy killedBy )
	{
		// A DamagedBy value not listed in GetKilledByKeyByType maps to "Basic", so with the key
		// "Basic" those kills count as well.
		if ( GetKilledByKeyByType(killedBy) == m_damageTypeKey )
		{
			Increment();
		}
	}
	
	private string GetKilledByKeyByType ( Enemy.DamagedBy killedBy )
	{
		if ( killedBy == Enemy.DamagedBy.Basic )
			return "Basic";
		else if ( killedBy == Enemy.DamagedBy.Blunt )
			return "Blunt";
		else if ( killedBy == Enemy.DamagedBy.Pierce )
			return "Pierce";
		else if ( killedBy == Enemy.DamagedBy.Shock )
			return "Shock";
		else if ( killedBy == Enemy.DamagedBy.Fire )
			return "Fire";
		else if ( killedBy == Enemy.DamagedBy.Ice )
			return "Ice";
		else if ( killedBy == Enemy.DamagedBy.Falling )
			return "Falling";
		else if ( killedBy == Enemy.DamagedBy.Light )
			return "Light";
		else if ( killedBy == Enemy.DamagedBy.Dark )
			return "Dark";
		else if ( killedBy == Enemy.DamagedBy.Poison )
			return "Poison";
		else if ( killedBy == Enemy.DamagedBy.Slice )
			return "Slice";
		else if ( killedBy == Enemy.DamagedBy.Explosion )
			return "Explosion";
		else if ( killedBy == Enemy.DamagedBy.Boulder )
			return "Boulder";
		else
			return "Basic";
	}

	public override bool ObjectiveFailed()
	{
		bool result = false;
		
		if ( LevelManager.Instance.IsLevelOver() == true && ObjectiveMet() == false )
		{
			result = true;
		}
		
		return result;
	}
}
