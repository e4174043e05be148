/*
 * Counts headshots toward Goal by wiring the manager's headshot event to the inherited Increment
 * in Activate and unwiring it in Deactivate. It does not override ObjectiveMet or ObjectiveFailed.
 */
using UnityEngine;

//======================================
// Headshot Count.
//======================================
public class BMObjective_Headshots : BMObjective_Count
{
	
	public override string GetId()
	{
		return "Headshots";
	}

	public override string GetFlavorName()
	{
		return string.Format("Get {0} Headshots.", Goal);
	}
	
	public override void Activate ( ActivationInfo info )
	{
		base.Activate(info);
		BMObjectiveManager.Instance.OnHeadshot += Increment;	
		
	}
	
	public override void Deactivate()
	{
		BMObjectiveManager.Instance.OnHeadshot -= Increment;	
	}
}
