/*
 * Holds the skill panels that a cloud restore reloads one by one.
 */
using System.Collections.Generic;
using UnityEngine;

public class SkillsController : MonoBehaviour {

    public List<SkillController> skills;
    
}
