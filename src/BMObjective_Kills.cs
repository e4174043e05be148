/*
 * Counts kills toward Goal, with the manager's kill event driving the inherited Increment from
 * Activate until Deactivate. It fails only at level end, when ObjectiveMet is false, so during
 * play it is never reported as failed.
 */
using UnityEngine;

//======================================
// Kill Count.
//======================================
public class BMObjective_Kills : BMObjective_Count 
{
	
	public override string GetId()
	{
		return "Kills";
	}
	
	public override string GetFlavorName()
	{
		return string.Format("Get {0} Kills.", Goal);
	}
	
	public override void Activate ( ActivationInfo info )
	{
		base.Activate(info);
		BMObjectiveManager.Instance.OnKill += Increment;	
	}
	
	public override void Deactivate()
	{
		BMObjectiveManager.Instance.OnKill -= Increment;	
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
