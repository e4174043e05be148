/*
 * Keeps the total damage taken below Goal, or at zero when Goal is 0. Each damage event adds its
 * amount to Current and reports progress. Failure is immediate once the limit is reached, while
 * success is only declared when the level ends.
 */
using UnityEngine;

//======================================
// Limit the damage taken.
//======================================
public class BMObjective_LimitDamageTaken : BMObjective_Count
{	
	
	public override string GetId()
	{
		return "LimitDamageTaken";
	}

	public override string GetFlavorName()
	{
		if ( Goal == 0 )
		{
			return "Take No Damage.";
		}
		
		return "Limit Damage Taken.";
	}

	public override string ProgressReport()
	{
		if ( Goal == 0 )
		{
			if ( ObjectiveFailed() )
			{
				return "(Damage Taken)";
			}
			else
			{
				return "";
			}
			
		}
		return string.Format("({0}/{1})", Current, Goal);
	}
	
	private void OnDamageTaken(int damage)
	{
		Current += damage;
		ProgressMade();
	}
	
	public override void Activate ( ActivationInfo info )
	{
		base.Activate(info);								
		BMObjectiveManager.Instance.OnDamageTaken += OnDamageTaken; 
	}
	
	public override void Deactivate()
	{
		BMObjectiveManager.Instance.OnDamageTaken -= OnDamageTaken;
	}
	
		
	public override bool ObjectiveMet()
	{
		bool result = false;
		
		// With Goal 5, damage totals 0 to 4 pass and a total of 5 fails; with Goal 0, only a total
		// of 0 passes.
		if ( LevelManager.Instance.IsLevelOver() == true && ((Goal == 0 && Current == 0) || Current < Goal) )
		{
			result = true;
		}
		
		return result;
	}
	
	public override bool ObjectiveFailed()
	{
		bool result = false;
		
		if ( (Goal == 0 && Current >= 1) || (Goal > 0 && Current >= Goal))
		{
			result = true;
		}
		
		return result;
	}
}
