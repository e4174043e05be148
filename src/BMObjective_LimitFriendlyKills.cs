/*
 * Limits how many allies die. It counts each ally-killed event whose ally id equals Target, or
 * every such event when Target is null or empty. Target comes from info.data, and the value
 * "AllyBunny" switches the flavor and report text to bunnies. Reaching Goal deaths, or one death
 * when Goal is 0, fails the objective at once, while staying under the limit succeeds when the
 * level ends.
 */
using UnityEngine;
using System;

//======================================
// Limit the number of friendlies killed.
//======================================
public class BMObjective_LimitFriendlyKills : BMObjective_Count
{	
	public string Target;
	
	public override string GetId()
	{
		return "LimitFriendlyKills";
	}

	public override string GetFlavorName()
	{
		if ( Target == "AllyBunny" )
		{
			if ( Goal == 0 )
			{
				return "No bunny can die.";
			}
			
			return "Minimize bunny deaths";
		}

		if ( Goal == 0 )
		{
			return "No friendly can die.";
		}
		
		return "Minimize friendly deaths.";
	}

	public override string ProgressReport()
	{
		string killedReason = "(Friendly Killed)";
		
		if ( Target == "AllyBunny" )
		{
			killedReason = "(Bunny Killed)";
		}
			
		if ( Goal == 0 )
		{
			if ( ObjectiveFailed() )
			{
				return killedReason;
			}
			else
			{
				return "";
			}
			
		}
		// For a nonzero Goal the report shows deaths against the limit, e.g. "(2/3)" after two
		// deaths with Goal 3.
		return string.Format("({0}/{1})", Current, Goal);
	}
	
	private void OnAllyKilled(string allyId)
	{
		if ( String.IsNullOrEmpty(Target) || allyId == Target )
		{
			Current++;
			ProgressMade();
		}
	}
	
	public override void Activate ( ActivationInfo info )
	{
		base.Activate(info);								
		Target = info.data;
		BMObjectiveManager.Instance.OnAllyKilled += OnAllyKilled; 
	}
	
	public override void Deactivate()
	{
		BMObjectiveManager.Instance.OnAllyKilled -= OnAllyKilled;
	}
	
	public override bool ObjectiveMet()
	{
		bool result = false;
		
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
