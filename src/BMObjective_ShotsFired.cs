/*
 * Caps the number of shots at Goal. Each shot-fired event runs the overridden Increment, which
 * adds one and reports progress. The objective fails as soon as Current exceeds Goal, and it is
 * met at level end if it has not failed.
 */
using UnityEngine;

//======================================
// Shots fired.
//======================================
public class BMObjective_ShotsFired : BMObjective_Count
{
	
	public override string GetId()
	{
		return "ShotsFired";
	}

	public override void Increment()
	{
		Current++;
		ProgressMade();
	}

	public override string GetFlavorName()
	{
		return string.Format("Shoot no more than {0} times.", Goal);
	}
	
	public override void Activate ( ActivationInfo info )
	{
		base.Activate(info);
		BMObjectiveManager.Instance.OnShotFired += Increment;	
	}
	
	public override void Deactivate()
	{
		BMObjectiveManager.Instance.OnShotFired -= Increment;	
	}
	
	public override bool ObjectiveFailed()
	{
		bool result = false;
		
		// Firing exactly Goal shots is allowed; with Goal 10, the eleventh shot fails it.
		if ( Current > Goal )
		{
			result = true;
		}
		
		return result;
	}
	
	public override bool ObjectiveMet()
	{
		bool result = false;
		
		if ( LevelManager.Instance.IsLevelOver() && ObjectiveFailed() == false )
		{
			result = true;
		}
		
		return result;
	}
}
