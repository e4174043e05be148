/*
 * Succeeds if the level ends with the VIP alive, and fails the moment the manager raises the
 * VIP-killed event. Activate clears the flag and subscribes, and the handler sets the flag and
 * reports progress. ProgressReport always returns an empty string, so this objective shows no
 * progress text.
 */
using UnityEngine;

//======================================
// Protect the VIP.
//======================================
public class BMObjective_ProtectVIP : BMObjective
{
	private bool m_vipKilled = false;
	
	public override string GetId()
	{
		return "ProtectVIP";
	}

	public override string GetFlavorName()
	{
		return "Protect the VIP.";
	}
	
	public override void Activate ( ActivationInfo info )
	{
		m_vipKilled = false;
		BMObjectiveManager.Instance.OnAllyVIPKill += VIPKilled;	
	}
	
	private void VIPKilled()
	{
		m_vipKilled = true;
		ProgressMade();
	}
	
	public override void Deactivate()
	{
		BMObjectiveManager.Instance.OnAllyVIPKill -= VIPKilled;		
	}
	
	public override bool ObjectiveMet()
	{
		bool result = false;
		
		if ( LevelManager.Instance.IsLevelOver() == true && m_vipKilled == false  )
		{
			result = true;
		}
		
		return result;
	}

	public override string ProgressReport()
	{
		return "";
	}
	
	public override bool ObjectiveFailed()
	{
		bool result = false;
		
		if ( m_vipKilled == true )
		{
			result = true;
		}
		
		return result;
	}
}
