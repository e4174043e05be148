using UnityEngine;

/// <summary>
/// Base of the pooled effects that run their own lifetime. VFXManager.Spawn sets PrefabKey and
/// the duration, then calls Initialize and SetRotation; the subclass counts m_duration down and
/// calls Destroy when it runs out, which gives the object back to its pool.
/// </summary>
public abstract class VFXBase : MonoBehaviour
{
    /// <summary>
    /// The pool key the instance was taken with; Destroy releases it under this key.
    /// </summary>
    public string PrefabKey;

    protected float m_duration;
    protected float m_maxDuration;

    /// <summary>
    /// Sets the remaining and the full lifetime, in seconds.
    /// </summary>
    public void SetDuration(float duration)
    {
        m_duration = m_maxDuration = duration;
    }

    /// <summary>
    /// Gives the effect the next sorting depth from the band the Aoe effects cycle through.
    /// Overrides call this first.
    /// </summary>
    public virtual void Initialize()
    {
        SetSpriteDepth(Aoe.GetNextDepth());
    }

    /// <summary>
    /// Angle in degrees around z, in world space.
    /// </summary>
    public virtual void SetRotation(float rotation)
    {
        transform.rotation = Quaternion.Euler(0f, 0f, rotation);
    }

    protected abstract void SetSpriteDepth(int depth);

    /// <summary>
    /// Gives the object back to its pool, which takes it at its next Update; a repeat call in the
    /// meantime is ignored by the pool.
    /// </summary>
    protected void Destroy()
    {
        PrefabManager.Instance.ReleaseInstance(PrefabKey, gameObject);
    }
}
