/*
 * An enemy that slows a little with every hit, down to a floor, and starts each life at full speed
 * again.
 */
using System.Collections.Generic;
using UnityEngine;

public class CentaurController: Enemy
{
    public float startSpeed;
    public float minSpeed;
    public float speedLoss;

    public override void TakeDamage(BigInteger val, bool crit, DamageSource dmgSource, Vector2 sourceTowerPos = default(Vector2), ProjectileType t = ProjectileType.Normal)
    {
        // Critical hits are always passed on as non-critical.
        base.TakeDamage(val, false, dmgSource, sourceTowerPos, t);
        // For example, with startSpeed 3, speedLoss 0.5 and minSpeed 1, four hits bring speed to 1
        // and later hits leave it there.
        speed -= speedLoss;
        speed = Mathf.Max(minSpeed, speed);
    }

    public override void Init(List<Waypoint> wp, BigInteger currentLevelHp, BigInteger rew, ObjectPool p = null, bool isBoss = false, bool spawnsGem = false)
    {
        base.Init(wp, currentLevelHp, rew, p, isBoss, spawnsGem);
        // Set after base.Init so a reused enemy drops the slowdown from its previous life.
        speed = startSpeed;
    }
}
