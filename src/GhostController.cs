/*
 * An enemy whose Init only forwards to the base class and whose TakeDamage repeats the base steps
 * with two differences: frost tints only active skin sprites, and a death calls Die with its
 * default arguments.
 */
using System.Collections.Generic;
using UnityEngine;

public class GhostController : Enemy
{

    public override void Init(List<Waypoint> wp, BigInteger currentLevelHp, BigInteger rew, ObjectPool p = null, bool isBoss = false, bool spawnsGem = false)
    {
        base.Init(wp, currentLevelHp, rew, p, isBoss, spawnsGem);
    }

    public override void TakeDamage(BigInteger val, bool crit, DamageSource dmgSource, Vector2 sourceTowerPos = default(Vector2), ProjectileType t = ProjectileType.Normal)
    {
        // Health can go below zero here; when it does, the health bar update below is skipped.
        currentHp -= val;
        if (t == ProjectileType.Frost && immuneTo != Towers.DamageType.Magical)
        {
            speedModifier = 0.5f;
            speedModifierTimer = 0f;
            frosty = true;
            // Without the includeInactive argument, sprites on inactive children keep their
            // colour.
            SpriteRenderer[] skinSprites = skin.GetComponentsInChildren<SpriteRenderer>();
            foreach (var skinS in skinSprites)
            {
                var c = skinS.color;
                c.r = 0.5f;
                skinS.color = c;
            }
        }

        if(!currentHp.IsNegative)
        {
            // Same integer percent as the base class: 37 of 120 HP shows 0.30.
            healthBar.SetPercentage(BigInteger.ToInt64(currentHp * 100 / maxHp) / 100f);
        }

        DamageInfo info;
        info.value = val;
        info.critical = crit;
        info.source = dmgSource;
        OnTookDamageValue.Invoke(info, transform.localPosition, this, sourceTowerPos);
        PlayTakeDamageAnim();

        // Die() uses its defaults, so the death gives a reward and plays a sound, like Die(true)
        // in the base class.
        if (currentHp <= 0)
        {
            Die();
            if (dmgSource == DamageSource.Tower)
            {
                PlayerData.Instance.MakeAchievementProgress(AchievementStrings.towerKills, 1);
            }
        }

        // Tap damage adds to tapDamage on every hit, and enemiesTapped counts only once per life
        // through tapped.
        if (dmgSource == DamageSource.Tap)
        {
            PlayerData.Instance.MakeAchievementProgress(AchievementStrings.tapDamage, val);
            if (!tapped)
            {
                tapped = true;
                PlayerData.Instance.MakeAchievementProgress(AchievementStrings.enemiesTapped, 1);
            }
        }
        else
        {
            PlayerData.Instance.MakeAchievementProgress(AchievementStrings.towerDamage, val);
        }
    }
}
