/*
 * Selects one level objective at a time and relays gameplay events to whoever subscribes. Awake
 * registers the singleton and builds a fixed pool of fourteen objectives. ActivateLevelObjective
 * picks one by the current level's objective id, passes it the level's count, value and data, and
 * follows its progress so the HUD refreshes. LevelOver stores whether it was met and deactivates
 * it, so activation must come first. The Report methods only raise events and hold no state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BMObjectiveManager : MonoBehaviour
{
	private BMObjective m_currentObjective;

	public bool LastLevelObjectiveMet { get; internal set; }

	/// <summary>
	/// Set in Awake and never cleared, so it points at the most recently awakened manager.
	/// </summary>
	public static BMObjectiveManager Instance { get; internal set; }

	public BMObjective CurrentObjective
	{
		get
		{
			return m_currentObjective;
		}
	}

	public event Action OnHeadshot;
	public event Action OnBodyshot;
	public event Action OnHelmetshot;

	public event Action OnKill;

	public event Action OnAllyKill;
	public event Action OnAllyVIPKill;

	public event Action OnShotFired;
	public event Action OnTick;
 
	public event Action<int> OnDamageTaken;
	public event Action OnEnemyFlagReached;

	public event Action<string> OnAllyKilled;

	public event Action OnEnemyFriendlyFire;
	public event Action OnEnemyMisfire;

	public event Action<Enemy.DamagedBy> OnKilledBy;

	public event Action OnArrowHit;
	public event Action OnArrowStopped;

	/// <summary>
	/// One instance per objective kind, reused across levels and never rebuilt after Awake.
	/// </summary>
	private List<BMObjective> m_allObjectives = new List<BMObjective>();

	private void Awake()
	{
		Instance = this;

		m_allObjectives.Add(new BMObjective_Headshots());
		m_allObjectives.Add(new BMObjective_Kills());
		m_allObjectives.Add(new BMObjective_Bodyshots());
		m_allObjectives.Add(new BMObjective_ProtectVIP());
		m_allObjectives.Add(new BMObjective_ShotsFired());
		m_allObjectives.Add(new BMObjective_Timer());
		m_allObjectives.Add(new BMObjective_LimitDamageTaken());
		m_allObjectives.Add(new BMObjective_EnemyFlag());
		m_allObjectives.Add(new BMObjective_LimitFriendlyKills());
		m_allObjectives.Add(new BMObjective_EnemyFriendlyFire());
		m_allObjectives.Add(new BMObjective_EnemyMisfire());
		m_allObjectives.Add(new BMObjective_KillWith());
		m_allObjectives.Add(new BMObjective_Accuracy());
		m_allObjectives.Add(new BMObjective_Consecutive());
	}

	/// <summary>
	/// Requires ActivateLevelObjective to have set m_currentObjective. The HUD is refreshed before
	/// the result is read and the objective deactivated.
	/// </summary>
	public void LevelOver()
	{
		GameplayHud.Instance.RefreshObjectiveStatus();
		LastLevelObjectiveMet = m_currentObjective.ObjectiveMet();

		DeactivateLevelObjective();
	}

	public void ActivateLevelObjective()
	{
		string objectiveId = LevelManager.Instance.CurrentLevelInfo.ObjectiveId;
		// An empty id, or one missing from the config's valid list, falls back to "Headshots". For
		// example, an id of "" activates the headshot objective.
		objectiveId = (!string.IsNullOrEmpty(objectiveId) && GameManager.Instance.Config.ValidObjectiveIds.Contains(objectiveId)) ? objectiveId : "Headshots";
		// Find returns the first pooled objective whose GetId matches.
		m_currentObjective = m_allObjectives.Find(o => o.GetId() == objectiveId);

		ActivationInfo a = new ActivationInfo();
		a.count = LevelManager.Instance.CurrentLevelInfo.ObjectiveCount;
		a.value = LevelManager.Instance.CurrentLevelInfo.ObjectiveValue;
		a.data = LevelManager.Instance.CurrentLevelInfo.ObjectiveData;

		m_currentObjective.Activate(a);
		// Subscribing after Activate means progress raised during activation does not reach the
		// HUD. The explicit refresh below covers that.
		m_currentObjective.OnProgress += OnProgress;
		GameplayHud.Instance.RefreshObjectiveStatus();
	}

	private void OnProgress()
	{
		GameplayHud.Instance.RefreshObjectiveStatus();
	}

	/// <summary>
	/// Deactivate leaves m_currentObjective set, so CurrentObjective still returns the last
	/// objective.
	/// </summary>
	public void DeactivateLevelObjective()
	{
		// The null check lets this run safely before any objective was ever activated.
		if (m_currentObjective != null)
		{
			m_currentObjective.Deactivate();
			m_currentObjective.OnProgress -= OnProgress;
		}
	}

	/// <summary>
	/// Each Report method checks for subscribers first, because invoking an event with none would
	/// throw.
	/// </summary>
	public void ReportHeadshot()
	{
		if (OnHeadshot != null)
		{
			OnHeadshot();
		}
	}

	public void ReportKill()
	{
		if (OnKill != null)
		{
			OnKill();
		}
	}

	public void ReportHelmetshot()
	{
		if (OnHelmetshot != null)
		{
			OnHelmetshot();
		}
	}

	public void ReportBodyshot()
	{
		if (OnBodyshot != null)
		{
			OnBodyshot();
		}
	}

	public void ReportAllyKill()
	{
		if (OnAllyKill != null)
		{
			OnAllyKill();
		}
	}

	public void ReportAllyVIPKill()
	{
		if (OnAllyVIPKill != null)
		{
			OnAllyVIPKill();
		}
	}

	public void ReportShotFired()
	{
		if (OnShotFired != null)
		{
			OnShotFired();
		}
	}

	public void ReportTick()
	{
		if (OnTick != null)
		{
			OnTick();
		}
	}

	/// <summary>
	/// The damage amount is passed to subscribers unchanged.
	/// </summary>
	public void ReportDamageTaken(int damage)
	{
		if (OnDamageTaken != null)
		{
			OnDamageTaken(damage);
		}
	}

	public void ReportEnemyFlagReached()
	{
		if (OnEnemyFlagReached != null)
		{
			OnEnemyFlagReached();
		}
	}

	public void ReportAllyKilled(string allyId)
	{
		if (OnAllyKilled != null)
		{
			OnAllyKilled(allyId);
		}
	}

	public void ReportEnemyFriendlyFire()
	{
		if (OnEnemyFriendlyFire != null)
		{
			OnEnemyFriendlyFire();
		}
	}

	public void ReportEnemyMisfire()
	{
		if (OnEnemyMisfire != null)
		{
			OnEnemyMisfire();
		}
	}

	/// <summary>
	/// This method and the ones below follow the same guard pattern without braces.
	/// </summary>
	public void ReportKilledBy(Enemy.DamagedBy killedBy)
	{
		if (OnKilledBy != null)
			OnKilledBy(killedBy);
	}

	public void ReportOnArrowHit()
	{
		if (OnArrowHit != null)
			OnArrowHit();
	}

	public void ReportOnArrowStopped()
	{
		if (OnArrowStopped != null)
			OnArrowStopped();
	}
}
