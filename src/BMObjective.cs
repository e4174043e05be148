/*
 * Objectives that report progress to listeners through OnProgress. The counting variant counts up
 * to a goal set on activation and fails once the level ends without the goal reached.
 */
using UnityEngine;

// BM = bullet modifier
public class BMObjective
{
    public event System.Action OnProgress;

    public virtual string GetId() { return null; }
    public virtual string GetFlavorName() { return string.Empty; }
    public virtual bool ObjectiveMet() { return false; }
    public virtual bool ObjectiveFailed() { return false; }

    public virtual void Activate(ActivationInfo info) { }
    public virtual void Deactivate() { }

    /// <summary>
    /// Raises OnProgress and does nothing when nobody has subscribed.
    /// </summary>
    public virtual void ProgressMade()
    {
        if (OnProgress != null)
        {
            OnProgress();
        }
    }

    public virtual string ProgressReport() { return string.Empty; }
}

public class BMObjective_Count : BMObjective
{
    public int Goal;
    public int Current;

    public virtual void Increment()
    {
        // Stops counting at Goal, so extra increments neither overshoot nor raise OnProgress.
        if (Current < Goal)
        {
            ++Current;
            ProgressMade();
        }
    }

    public override bool ObjectiveMet()
    {
        return Current >= Goal;
    }

    public override bool ObjectiveFailed()
    {
        return LevelManager.Instance.IsLevelOver() && !ObjectiveMet();
    }

    public override string ProgressReport()
    {
        return string.Format("({0}/{1})", Current, Goal);
    }

    /// <summary>
    /// Resets the count and takes the goal from the activation info, so a reused objective starts
    /// at zero.
    /// </summary>
    public override void Activate(ActivationInfo info)
    {
        Current = 0;
        Goal = info.count;
    }
}
