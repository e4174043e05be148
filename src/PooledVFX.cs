using UnityEngine;

/// <summary>
/// An instance that VFXManager gives back to its pool itself: a spawned effect without a VFXBase,
/// or a piece of debris, which also moves.
/// </summary>
public class PooledVFX
{
    public string Key;
    public GameObject Instance;
    public float Life;
    public bool Moves;
    public Vector2 Velocity;
    public float AngularVelocity;
}
