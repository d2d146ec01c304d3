/*
 * A path point that stores a left or right enemy facing.
 */
using UnityEngine;

public class Waypoint : MonoBehaviour
{
    public enum EnemyOrientation { LEFT, RIGHT }

    public EnemyOrientation enemyOrientation;
}
