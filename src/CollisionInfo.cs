/*
 * Pairs an Enemy with the time at which this record expires.
 */
using UnityEngine;

public struct CollisionInfo
{
    public float expireTime;
    public Enemy enemy;
}
