using UnityEngine;

/// <summary>
/// An achievement on one AchievementStrings property: reaching its goal for the first time shows
/// the quests notification and plays the quest-complete sound.
/// </summary>
[CreateAssetMenu(fileName = "Achievement", menuName = "GameSettings/Achievement")]
public class AchievementBase : ScriptableObject
{
    public string property;
    public long goal;

    bool completed;

    public void Init()
    {
        completed = PlayerData.Instance.GetAchievementValue(property) >= goal;
        PlayerData.Instance.OnAchievementDataUpdated.AddListener(CheckGoal);
    }

    void CheckGoal()
    {
        if (completed || PlayerData.Instance.GetAchievementValue(property) < goal)
        {
            return;
        }

        completed = true;
        FindObjectOfType<UIReferences>().questsNotification.SetActive(true);
        FindObjectOfType<SoundManager>().PlayQuestComplete();
    }
}
