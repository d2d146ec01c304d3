/*
 * Shows and upgrades one skill whose per-level values and costs live in a Skill record. Load swaps
 * in the copy held by PlayerData for this skill name, and UpdateTexts renders the current level.
 * Upgrade spends rubies, raises the level and writes the record back.
 */
using System.Collections.Generic;
using UnityEngine;
using DoozyUI;
using TMPro;
using System;

[Serializable]
public class Skill
{
    public int level;

    /// <summary>
    /// values holds one entry per level, and its last index is the maximum level.
    /// </summary>
    public List<float> values;
    public List<int> upgradeCosts;
}

public class SkillController : MonoBehaviour {

    public string skillName;
    public Skill skillData;

    public TextMeshProUGUI currentValue;
    public TextMeshProUGUI upgradeValue;
    public TextMeshProUGUI upgradeCost;

    public GameObject icon;

    public string textSuffix;

    GameManager gameManager;
    SoundManager soundManager;


    bool loaded;

    private void Start()
    {
        Init();
    }

    private void Init()
    {
        if(gameManager == null)
        {
            gameManager = FindObjectOfType<GameManager>();
        }

        if (soundManager == null)
        {
            soundManager = FindObjectOfType<SoundManager>();
        }

        if (!loaded)
        {
            Load();
        }

        UpdateTexts();
    }

    public void Load()
    {
        // Uses the record AddSkill returns in place of the inspector copy; the cloud restore calls
        // this again to pick up restored data.
        skillData = PlayerData.Instance.AddSkill(skillName, skillData);
        loaded = true;
        UpdateTexts();
    }

    private void UpdateTexts()
    {
        // The index is clamped so that a level past the end of the list shows the last value.
        currentValue.text = skillData.values[Mathf.Min(skillData.level, skillData.values.Count - 1)].ToString() + textSuffix;

        if (skillData.level == skillData.values.Count-1)
        {
            upgradeCost.text = "MAX";
            upgradeValue.text = string.Empty;

            icon.SetActive(false);

            return;
        }

        long cost = skillData.upgradeCosts[Mathf.Min(skillData.level, skillData.values.Count - 1)];

        upgradeCost.text = Utils.GetFormattedCost(cost);
        // Shows the step to the next level. For example, values 1, 2, 4 at level 1 show 2 now and
        // "+2" next.
        upgradeValue.text = "+" + (skillData.values[skillData.level+1] - skillData.values[skillData.level]).ToString() + textSuffix;
    }


    public void Upgrade()
    {
        if (skillData.level == skillData.values.Count - 1)
        {
            return;
        }

        long cost = skillData.upgradeCosts[skillData.level];

        // Costs are indexed by the current level; if rubies fall short, a not-enough-gems event is
        // sent instead.
        if(cost <= PlayerData.Instance.Rubies)
        {
            PlayerData.Instance.Rubies -= cost;
            skillData.level++;
            PlayerData.Instance.SetSkill(skillName, skillData);
            UpdateTexts();
            soundManager.PlaySkillUpgrade();
        }
        else
        {
            UIManager.SendGameEvent("ShowNotEnoughGems");
        }
    }
}
