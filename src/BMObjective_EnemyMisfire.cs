/*
 * Counts enemy misfire events toward Goal using the inherited Increment, subscribed in Activate
 * after base.Activate and removed in Deactivate. Failure is reported only after the level is over,
 * and only if ObjectiveMet is then false.
 */
using UnityEngine;

//======================================
// Enemy Misfire.
//======================================
public class BMObjective_EnemyMisfire : BMObjective_Count
{
	public override string GetId()
	{
		return "EnemyMisfire";
	}

	public override string GetFlavorName()
	{
		return "Cause enemy to misfire.";
	}
	
	public override void Activate ( ActivationInfo info )
	{
		base.Activate(info);
		BMObjectiveManager.Instance.OnEnemyMisfire += Increment;	
	}
	
	public override void Deactivate()
	{
		BMObjectiveManager.Instance.OnEnemyMisfire -= Increment;	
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
