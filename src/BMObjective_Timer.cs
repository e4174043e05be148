/*
 * Counts down from info.count seconds, using the manager's tick event and Time.deltaTime. It is
 * met if the level ends with time still left. ProgressMade fires only when the rounded-up second
 * changes, not on every tick. Once time reaches zero the objective fails, and the report shows the
 * time with a leading minus while it is negative.
 */
using UnityEngine;

//======================================
// Win before the timer expires.
//======================================
public class BMObjective_Timer : BMObjective
{
	// The remaining time.
	private float m_remainingTime;
	/// <summary>
	/// Ceiling of the remaining time as last reported; e.g. 9.2 s left reads as 10 until the time
	/// drops to 9.0 or below.
	/// </summary>
	private int m_lastReportedSecond = 0;
	
	public override string GetId()
	{
		return "Timer";
	}

	public override string GetFlavorName()
	{
		return "Win before timer expires.";
	}
	
	public override void Activate ( ActivationInfo info )
	{
		m_remainingTime = info.count;
		m_lastReportedSecond = Mathf.CeilToInt(m_remainingTime);
		
		BMObjectiveManager.Instance.OnTick += OnTick;	
	}
	
	private void OnTick()
	{
		m_remainingTime -= Time.deltaTime;
		
		int currentSecond = Mathf.CeilToInt(m_remainingTime);
		
		if ( currentSecond < m_lastReportedSecond )
		{
			m_lastReportedSecond = currentSecond;
			
			ProgressMade();
		}
	}
	
	public override void Deactivate()
	{
		BMObjectiveManager.Instance.OnTick -= OnTick;		
	}
	
	public override bool ObjectiveMet()
	{
		bool result = false;
		
		if ( LevelManager.Instance.IsLevelOver() == true && m_remainingTime > 0 )
		{
			result = true;
		}
		
		return result;
	}

	public override string ProgressReport()
	{
		if ( m_remainingTime < 0 )
		{
			return string.Format("-{0}", StringUtil.FormatTime(Mathf.Abs(m_lastReportedSecond), 2, true, false));
		}
		else
		{
			return StringUtil.FormatTime(m_lastReportedSecond, 2, true, false);
		}
	}
	
	public override bool ObjectiveFailed()
	{
		bool result = false;
		
		if ( m_remainingTime <= 0 )
		{
			result = true;
		}
		
		return result;
	}
}
