/*
 * Serializable wave settings: a colored display name, a duration with a force flag, an enable flag
 * and unit keys.
 */
using System;
using UnityEngine;

[Serializable]
public struct EnemyWaveInfo
{
    public string WaveName;
    public Color WaveNameColor;
    public float Duration;
    public bool ForceDuration;

    public bool Enabled;
    public string[] UnitKeys;
}
