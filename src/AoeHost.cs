/*
 * Tracks which area effects currently touch one host and applies their periodic damage to it.
 * EffectStepper maps each Aoe to a pooled Effect that holds an active flag and the next tick time.
 * AddAoe, RemoveAoe and Clear only add entries or set flags; UpdateEffectStepper does all ticking
 * and removal. EffectStepper has no Update of its own, so nothing ticks unless UpdateEffectStepper
 * is called. Effect objects go back to a static pool through Recycle and are reused by
 * GetInstance.
 */
using System.Collections.Generic;
using UnityEngine;

public class Effect
{
    public float EffectTime;
    public bool Active;

    public void Reset()
    {
        Active = false;
        EffectTime = 0;
    }

    /// <summary>
    /// The pool is static, so every EffectStepper shares it. GetInstance takes from the front and
    /// Recycle appends, so a recycled Effect must not still be held by a dictionary.
    /// </summary>
    public static List<Effect> m_effectPool = new List<Effect>();

    public static Effect GetInstance()
    {
        if ( m_effectPool.Count > 0 )
        {
            Effect instance = m_effectPool[0];
            m_effectPool.RemoveAt( 0 );

            return instance;
        }

        return new Effect();
    }

    public static void Recycle( Effect ef )
    {
        // Resetting before pooling means a reused instance starts inactive with zero time,
        // although AddAoe overwrites both fields anyway.
        ef.Reset();
        m_effectPool.Add( ef );
    }
}

public class EffectStepper : MonoBehaviour
{
    public Dictionary<Aoe, Effect> m_aoes = new Dictionary<Aoe, Effect>();
    public List<Aoe> m_recycleList = new List<Aoe>();
    public IAoeHost Host;
    public bool m_pendingClear;

    public void Clear()
    {
        // Deferring the clear avoids changing m_aoes while UpdateEffectStepper may be enumerating
        // it; the actual clear runs at the start of the next update.
        m_pendingClear = true;
    }

    void ClearInternal()
    {
        m_pendingClear = false;

        foreach ( KeyValuePair<Aoe, Effect> pair in m_aoes )
        {
            Effect.Recycle( pair.Value );
        }

        m_aoes.Clear();
    }

    /// <summary>
    /// An entry that RemoveAoe marked inactive, and that the next update will drop, does not count.
    /// </summary>
    public bool HasAoe( Aoe aoe )
    {
        return m_aoes.ContainsKey( aoe ) && m_aoes[ aoe ].Active;
    }

    public bool HasAoeWithType( Aoe.AoeType type, out Aoe aoeWithType )
    {
        aoeWithType = null;

        // Returns the first match in dictionary enumeration order, which is not guaranteed. Unlike
        // HasAoe, it also matches entries that RemoveAoe has flagged inactive.
        foreach ( KeyValuePair<Aoe, Effect> pair in m_aoes )
        {
            if ( pair.Key.aoeType == type )
            {
                aoeWithType = pair.Key;
                return true;
            }
        }

        return false;
    }

    public void AddAoe( Aoe aoe )
    {
        if ( !m_aoes.ContainsKey( aoe ) )
        {
            Effect instance = Effect.GetInstance();
            instance.Active = true;
            // Setting EffectTime to the current time makes the first tick fire on the next update,
            // because Time.time >= EffectTime already holds.
            instance.EffectTime = Time.time;
            m_aoes.Add( aoe, instance );
        }
        else
        {
            // Re-entering before the next update finds the entry that RemoveAoe marked inactive.
            m_aoes[ aoe ].Active = true;
        }
    }

    public void RemoveAoe( Aoe aoe )
    {
        if ( m_aoes.ContainsKey( aoe ) )
        {
            // The entry is only flagged, not removed, so leaving and re-entering within one frame
            // keeps the original tick schedule; the update loop removes flagged entries.
            m_aoes[ aoe ].Active = false;
        }
    }

    public void UpdateEffectStepper()
    {
        if ( Host == null )
        {
            return;
        }

        if ( m_pendingClear )
        {
            ClearInternal();
        }

        var needClear = false;
        m_recycleList.Clear();

        foreach ( KeyValuePair<Aoe, Effect> pair in m_aoes )
        {
            // The host's state is checked inside the loop, so it is never consulted when m_aoes is
            // empty.
            if ( !Host.IsAlive() )
            {
                // Early out!
                needClear = true;
                break;
            }

            var effect = pair.Value;
            var aoe = pair.Key;

            // Entries are collected rather than removed here, because removing from m_aoes while
            // enumerating it would throw.
            if ( !effect.Active || !aoe.IsActive() )
            {
                // Handle removed outside of this class, should be removed at the next frame
                // As such, we treat the effect as already inactive
                m_recycleList.Add( aoe );
                continue;
            }

            if ( Time.time >= effect.EffectTime )
            {
                // Time to run the effect once again
                var nextTime = pair.Key.GetModifiedTickRate();
                // Adding to the previous time rather than to Time.time keeps a fixed schedule. For
                // example, a tick rate of 0.5 with EffectTime 2.0 gives 2.5 even if this frame ran
                // at 2.03. At most one tick runs per frame.
                effect.EffectTime += nextTime;

                // Run the logic DPS (e.g. damage)
                if ( !Host.IsBlastImmune() )
                {
                    HitModifier hitModifier = Host.GetBodyHitModifier();
                    HitResult result = HitModifier.Calculate( pair.Key.damageInfo, hitModifier, Host );

                    if ( result.Value > 0 )
                    {
                        if ( result.TypeFire > 0 )
                        {
                            // Fire damage on a frozen host also cuts the aoe's lifespan by 1000
                            // before the host is heated.
                            if ( Host.IsFrozen() )
                            {
                                aoe.DeltaLifespan( -1000 );
                            }

                            Host.Heat( 1000 );
                        }

                        Host.DeltaHpByAoe( -result.Value, result, Projectile.GetDamagedBy( result ) );
                    }
                }
            }
        }

        // ClearInternal recycles every Effect, including those in m_recycleList, so the list is
        // skipped to avoid pooling an instance twice.
        if ( needClear )
        {
            ClearInternal();
        }
        else
        {
            foreach (Aoe aoe in m_recycleList )
            {
                Effect effect = m_aoes[aoe];
                m_aoes.Remove( aoe );
                Effect.Recycle( effect );
            }
        }
    }
}
