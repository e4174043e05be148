/*
 * Counts an unbroken run of one hit type, chosen by info.data as "Bodyshot", "Headshot" or
 * "Helmetshot". Every headshot, bodyshot and helmet-shot event goes through
 * CheckConsecutiveHitType. A matching type extends the run, and any other type resets it to zero.
 * An arrow-stopped event also resets the run. Once ObjectiveMet is true, further events leave
 * Current unchanged.
 */
using UnityEngine;

//======================================
// Consecutive
//======================================
public class BMObjective_Consecutive : BMObjective_Count
{
	public string HitType;
	
	public override string GetId()
	{
		return "Consecutive";
	}

	public string GetTypeLoc()
	{
		string result = string.Empty;
		
		if ( HitType == "Bodyshot" )
		{
			// Goal picks the singular or plural wording, and an unrecognised HitType yields an
			// empty string.
			result = Goal == 1 ? "Bodyshot" : "Bodyshots";
		}
		else if ( HitType == "Headshot" )
		{	
			result = Goal == 1 ? "Headshot" : "Headshots";
		}
		else if ( HitType == "Helmetshot" )
		{
			result = Goal == 1 ? "Helmet Shot" : "Helmet Shots";
		}
		
		return result;
	}

	public override string GetFlavorName()
	{
		if ( Goal == 1 )
		{
			return string.Format("Land {0} {1}.", Goal, GetTypeLoc());
		}
			return string.Format("Land {0} consecutive {1}.", Goal, GetTypeLoc());
	}
	
	private void ResetCount()
	{
		// A met objective is left alone, so a later stopped arrow or wrong hit cannot clear a
		// completed run.
		if (ObjectiveMet()) return;
		
		Current = 0;
		ProgressMade();
	}
	
	public override void Activate ( ActivationInfo info )
	{
		base.Activate(info);
		
		HitType = info.data;
		
		BMObjectiveManager.Instance.OnHeadshot += OnHeadshot;
		BMObjectiveManager.Instance.OnBodyshot += OnBodyshot;
		BMObjectiveManager.Instance.OnHelmetshot += OnHelmetshot;
		
		BMObjectiveManager.Instance.OnArrowStopped += ResetCount;	
	}
	
	private void OnHeadshot()
	{
		CheckConsecutiveHitType("Headshot");
	}
	
	private void OnBodyshot()
	{
		CheckConsecutiveHitType("Bodyshot");
	}
	
	private void OnHelmetshot()
	{
		CheckConsecutiveHitType("Helmetshot");
	}
	
	private void CheckConsecutiveHitType(string hitType)
	{
		if (ObjectiveMet()) return;
		
		if (HitType == hitType)
		{
			Increment();
		}
		else
		{
			ResetCount();
		}
	}
	
	public override void Deactivate()
	{
		BMObjectiveManager.Instance.OnHeadshot -= OnHeadshot;
		BMObjectiveManager.Instance.OnBodyshot -= OnBodyshot;
		BMObjectiveManager.Instance.OnHelmetshot -= OnHelmetshot;
		
		BMObjectiveManager.Instance.OnArrowStopped -= ResetCount;	
	}
}
