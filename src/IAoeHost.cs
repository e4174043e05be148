/*
 * Contract for something an area effect can hit: its hit modifier, frozen and alive state, heat
 * and HP changes, callbacks for purges and kills, its body sprite, depth and stepper.
 */
using System;
using UnityEngine;

public interface IAoeHost
{
    HitModifier GetBodyHitModifier();
    bool IsFrozen();
    bool IsAlive();
    void Heat(int delt);
    void DeltaHpByAoe(int delt, HitResult hr, Enemy.DamagedBy db);
    void AddOnPurgeStuckThingsHandler(Action cb);
    void RemoveOnPurgeStuckInThingsHandler(Action cb);
    void AddOnKilled(Action cb);
    void RemoveOnKilled(Action cb);
    SpriteRenderer GetBody();
    int GetNextSubDepth();
    EffectStepper GetEffectStepper();
    bool IsBlastImmune();
}
