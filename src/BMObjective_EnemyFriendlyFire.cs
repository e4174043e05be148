/*
 * Counts enemy friendly-fire events toward Goal through the inherited Increment. ObjectiveFailed
 * can only turn true once the level is over, and from then on it is the opposite of ObjectiveMet.
 */
using UnityEngine;

//======================================
// Enemy Friendly Fire.
//======================================
public class BMObjective_EnemyFriendlyFire : BMObjective_Count
{
	
	public override string GetId()
	{
		return "EnemyFriendlyFire";
	}

	public override string GetFlavorName()
	{
		return "Cause enemy friendly fire.";
	}
	
	public override void Activate ( ActivationInfo info )
	{
		base.Activate(info);
		BMObjectiveManager.Instance.OnEnemyFriendlyFire += Increment;	
	}
	
	public override void Deactivate()
	{
		BMObjectiveManager.Instance.OnEnemyFriendlyFire -= Increment;	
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
