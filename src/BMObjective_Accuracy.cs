/*
 * Tracks the share of arrows that hit and judges it against a goal once the level ends. Activate
 * resets the counters, takes the goal from info.value as a fraction, and subscribes to the
 * manager's hit and arrow-stopped events. Each event counts one shot, and a hit also counts one
 * hit. ProgressMade then recomputes Accuracy before handing on to the base class. Deactivate
 * removes both subscriptions.
 */
using UnityEngine;

//======================================
// Accuracy.
//======================================
public class BMObjective_Accuracy : BMObjective
{
	public int Shots = 0;
	public int Hits = 0;
	public float Accuracy = 0.0f;
	public float AccuracyGoal = 0.0f;
	
	public override string GetId()
	{
		return "Accuracy";
	}

	public override string GetFlavorName()
	{
		return string.Format("Shoot with {0}% Accuracy", Mathf.FloorToInt(AccuracyGoal *100.0f));
	}

	public override string ProgressReport()
	{	
		return string.Format("({0}%)", Mathf.FloorToInt(Accuracy *100.0f));
	}	
	
	private void OnArrowStopped()
	{
		Shots++;
		ProgressMade();
	}
	
	private void OnArrowHit()
	{
		Shots++;
		Hits++;
		
		ProgressMade();
	}
	
	public override void ProgressMade()
	{
		// Both event handlers increment Shots before calling here, so the divisor is at least 1 on
		// that path; e.g. 3 hits over 4 shots gives 0.75, reported as "(75%)".
		Accuracy = (float)Hits / Shots;
		
		base.ProgressMade();
	}
	
	public override void Activate ( ActivationInfo info )
	{
		Shots = 0;
		Hits = 0;
		Accuracy = 0.0f;
		AccuracyGoal = info.value;
		
		BMObjectiveManager.Instance.OnArrowHit += OnArrowHit; 
		BMObjectiveManager.Instance.OnArrowStopped += OnArrowStopped;
	}
	
	public override void Deactivate()
	{
		BMObjectiveManager.Instance.OnArrowHit -= OnArrowHit; 
		BMObjectiveManager.Instance.OnArrowStopped -= OnArrowStopped;
	}
	
	public override bool ObjectiveMet()
	{
		bool result = false;
		
		if ( LevelManager.Instance.IsLevelOver() == true && Accuracy >= AccuracyGoal )
		{
			result = true;
		}
		
		return result;
	}
	
	public override bool ObjectiveFailed()
	{
		bool result = false;
		
		if ( LevelManager.Instance.IsLevelOver() == true && Accuracy < AccuracyGoal )
		{
			result = true;
		}
		
		return result;
	}
}
