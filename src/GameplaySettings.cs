/*
 * Holds tuned game values as a ScriptableObject asset and turns the per-level ones into BigInteger
 * curves. Each curve starts from a base value and, once for each level above 1, applies a growth
 * factor and adds a bonus. It uses integer fixed-point math so values can grow past long range.
 */
using UnityEngine;
using System.Numerics;
using UnityEngine.UI;
using DoozyUI;
using UnityEngine.AI;
using UnityEngine.Events;
using DanielLochner.Assets.SimpleSideMenu;
using UnityEngine.SceneManagement;
using DanielLochner.Assets;
using UnityEngine.Analytics;
using TMPro;
using DG.Tweening;
using System;

using Facebook.Unity;

[CreateAssetMenu(fileName = "GameplaySettings", menuName = "GameSettings/GamePlay", order = 1)]
public class GameplaySettings : ScriptableObject
{
	[Header("Skills")]

	public float knockBackDistance;
	public float stunDuration;

	[Header("Shop")]
	public long freeCoinsNumKillsReward;
	public long freeCoinsRefillTime; // In seconds

	[Header("Starting Values")]
	public long coins;

	[Header("Gameplay")]
	public int maxSpeedMultiplier;
	public int startingChestRequirement;
	public int chestIncrease;
	public int bossLevelFrequency;
	public int gemEnemyFrequency;
	public int enemyWeight;
	public float minSpawnRate;
	public float maxSpawnRate;
	[Range(0, 100)]
	public long percentageLeftoverCoins;
	[Range(0, 100)]
	public float towerSellPercentage;


	[Header("Wave Failed Popup")]
	public long continuePlayingCost;
	public int	timeForRestartLevel; // How many seconds to wait before automatic restart

	[Header("Wave Complete Popup")]
	public int timeForNextLevel; // How many seconds to wait before automatic next level


	[Header("Tap Damage")]
	public long baseDamage;
	public long damageBonus;
	public float damageMultiplier;

	[Header("Tap Damage Upgrade")]
	public long damageUpgradeBaseCost;
	public float damageUpgradeMultiplier;
	public long damageUpgradeBonus;

	[Header("Enemies")]
	public long enemyBaseHp;
	public long enemyBonus;
	public float enemyMultiplier;
	public long bossHpMultiplier; // multiplier for boss hp
	public long baseEnemyReward;
	public long enemyRewardBonus;
	public float rewardMultiplier;
	public long bossRewardMultiplier; // multiplier for enemyReward



	public BigInteger GetHpValueForLevel(long level)
	{
		BigInteger enemyHp = enemyBaseHp;

		// Levels 1 and below return enemyBaseHp unchanged. Here enemyMultiplier is the whole
		// growth factor, not 1 + multiplier as in the other curves.
		for (long i = 1; i < level; i++)
		{
			// Scales the factor by 10^8 so eight decimal places survive, then rounds the remainder
			// half up. Example: hp 10, multiplier 1.5, bonus 2 gives 1,500,000,000 with remainder
			// 0 and quotient 15, so level 2 hp is 15 + 2*2 = 19.
			BigInteger res = enemyHp * (long)(enemyMultiplier * 100000000);
			// Round result
			int mod100000000 = (int)(res % 100000000);
			res = res / 100000000;
			if (mod100000000 >= 50000000)
				res++;
			enemyHp = res + enemyBonus * (i + 1);
		}
		return enemyHp;
	}

	public BigInteger GetEnemyReward(long level)
	{
		BigInteger enemyReward = baseEnemyReward;

		long mult = (long)((1 + rewardMultiplier) * 1000);

		// The factor is 1 + rewardMultiplier in thousandths, and each step truncates. For example,
		// base 10, multiplier 0.5 and no bonus give 15 at level 2 and 22 at level 3 (22.5 cut
		// down).
		while ((--level) > 0)
		{
			enemyReward = (enemyReward * mult) / 1000 + enemyRewardBonus;
		}

		return enemyReward;
	}

	public BigInteger GetDamageForLevel(long level)
	{
		BigInteger dmg = baseDamage;

		while ((--level) > 0)
		{
			dmg *= (long)((1 + damageMultiplier) * 1000);
			dmg /= 1000;
			dmg += damageBonus;
		}

		return dmg;
	}

	public BigInteger GetDamageUpgradeCost(long level)
	{
		BigInteger cost = damageUpgradeBaseCost;
		while ((--level) > 0)
		{
			cost *= (long)((1 + damageUpgradeMultiplier) * 1000);
			cost /= 1000;
			cost += damageUpgradeBonus;
		}

		return cost;
	}
}
