/*
 * Orders the available enemies by unlock point in Awake, so 5, 1, 3 become 1, 3, 5.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class SpawningManager : MonoBehaviour
{
    public List<Enemy> availableEnemies;

    public GameObject gemEnemyPrefab;

    public Enemy tutorialEnemy;
    
    void Awake()
    {
        availableEnemies.Sort((a, b) => a.unlocksAt - b.unlocksAt);
    }

}
