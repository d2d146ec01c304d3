/*
 * Holds an inspector-editable list of Tower references and has no behaviour of its own.
 */
using System.Collections.Generic;
using UnityEngine;

public class TowerFactory : MonoBehaviour
{

    public List<Tower> towerIdMap;
}
