/*
 * Marks colliders as friend targets; both hit callbacks have empty bodies.
 */
using UnityEngine;

public class FriendTarget : MonoBehaviour
{
    public void Hit(Projectile proj)
    {
        
    }

    public void HitByExplosion(Explosion explosion)
    {

    }
}
