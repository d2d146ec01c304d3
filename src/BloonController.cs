/*
 * When a rewarded death happens during an unfinished wave, this enemy replaces itself with a new
 * enemy from the bloonSpawn pool. The new enemy is placed where it died, keeps the same target
 * waypoint and skin scale, and the game manager's list of live enemies is then rebuilt.
 */
using UnityEngine;
using System.Linq;

public class BloonController : Enemy
{
    public GameObject bloonSpawn;

    public override void Die(bool giveReward = true, bool playSound = true)
    {
        // Passing false makes the base record no reward, so achievements that need givesReward are
        // not counted for this enemy itself.
        base.Die(false, playSound);
        if(giveReward && !gameManager.waveCompleted)
        {
            var bloonBlueSpawn = PoolManager.GetPool(bloonSpawn);
            var bloon = bloonBlueSpawn.GetObject();
            bloon.GetComponent<Enemy>().Init(gameManager.map.waypoints, gameManager.waveInfo.enemyHP, gameManager.waveInfo.enemyReward, bloonBlueSpawn, boss, gemSpawner);
            // Init resets the target to waypoint 0, so this copy has to come after it.
            bloon.GetComponent<Enemy>().targetWaypoint = targetWaypoint;
            bloon.GetComponent<Enemy>().skin.transform.localScale = skin.transform.localScale;
            bloon.transform.SetParent(gameManager.map.enemiesContainer.transform, false);
            bloon.transform.position = transform.position;
            
            // The list is rebuilt from the container's children so it includes the new enemy.
            gameManager.currentSpawnedEnemies = gameManager.map.enemiesContainer.GetComponentsInChildren<Enemy>().ToList();
            gameManager.UpdateHealthbarText(bloon.GetComponent<Enemy>());
        }
    }
}
