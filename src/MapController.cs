/*
 * Holds a level's tower tiles, waypoints and object containers, and relays selector display calls
 * to the Cell under each tower tile.
 */
using System.Collections.Generic;
using UnityEngine;


public class MapController : MonoBehaviour
{
    public List<GameObject> towerTiles;
    public List<Waypoint> waypoints;

    public GameObject enemiesContainer;
    public GameObject projectiles;
    public GameObject texts;
    public GameObject coins;

    public void ShowSelector(bool status)
    {
        // Each tile needs a Cell on itself or a child, or this call throws.
        towerTiles.ForEach((t) => { t.GetComponentInChildren<Cell>().ShowSelector(status); });
    }

    public void ShowSelectorAll()
    {
        towerTiles.ForEach((t) => { t.GetComponentInChildren<Cell>().ShowSelectorAll(); });
    }
}
