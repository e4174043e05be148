/*
 * Succeeds if the level ends with no enemy having reached the banner, and fails as soon as one
 * does, even before the level is over. Activate clears the flag, places the banner through
 * LevelManager using info.value, and subscribes to the flag-reached event. That event's handler
 * sets the flag and reports progress. ProgressReport stays empty until the flag is reached.
 */
using UnityEngine;

//======================================
// Don't let an enemy reach the banner. 
//======================================
public class BMObjective_EnemyFlag : BMObjective
{	
	private bool m_enemyFlagReached = false;
	
	public override string GetId()
	{
		return "EnemyFlag";
	}

	public override string GetFlavorName()
	{
		return "Don't let them reach the banner.";
	}
	
	public override void Activate ( ActivationInfo info )
	{
		m_enemyFlagReached = false; 
		
		LevelManager.Instance.PlaceEnemyBanner(info.value);
		
		BMObjectiveManager.Instance.OnEnemyFlagReached += OnEnemyFlagReached; 
	}
	
	public override void Deactivate()
	{
		BMObjectiveManager.Instance.OnEnemyFlagReached -= OnEnemyFlagReached;
	}
	
	private void OnEnemyFlagReached()
	{
		m_enemyFlagReached = true;
		ProgressMade();
	}
	
	public override bool ObjectiveMet()
	{
		bool result = false;
		
		if ( LevelManager.Instance.IsLevelOver() == true && m_enemyFlagReached == false )
		{
			result = true;
		}
		
		return result;
	}
	
	public override string ProgressReport()
	{
		if ( m_enemyFlagReached == false )
		{
			return "";
		}
		
		return "(Flag Reached)";
	}

	
	public override bool ObjectiveFailed()
	{
		bool result = false;
		
		if ( m_enemyFlagReached == true )
		{
			result = true;
		}
		
		return result;
	}
}
