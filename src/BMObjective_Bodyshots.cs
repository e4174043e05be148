/*
 * Counts bodyshots toward Goal by wiring the manager's bodyshot event to the inherited Increment
 * in Activate, after base.Activate has run, and unwiring it again in Deactivate.
 */
using UnityEngine;

//======================================
// Body Count.
//======================================
public class BMObjective_Bodyshots : BMObjective_Count
{
	
	public override string GetId()
	{
		return "Bodyshots";
	}
	
	public override string GetFlavorName()
	{
		return string.Format("Get {0} Bodyshots.", Goal);
	}
	
	public override void Activate ( ActivationInfo info )
	{
		base.Activate(info);								
		BMObjectiveManager.Instance.OnBodyshot += Increment;
	}
	
	public override void Deactivate()
	{
		BMObjectiveManager.Instance.OnBodyshot -= Increment;
	}
}
