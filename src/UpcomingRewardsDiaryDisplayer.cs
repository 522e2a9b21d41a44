/*
 * Rebuilds the list on each refresh: it removes the old entries, hides the section when there are
 * no rewards, and spawns one prefab per reward showing its illustration and name.
 */
using System.Collections.Generic;
using DisplayScripts;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// The journal's section that shows, during a battle, the food rewards its encounter gives when won
public class UpcomingRewardsDiaryDisplayer : MonoBehaviour
{
    [SerializeField] private GameObject upcomingRewardsSection;
    [SerializeField] private Transform rewardsParent;
    [SerializeField] private GameObject rewardPrefab;

    public void RefreshUpcomingRewardsSection()
    {
        for (int i = 0; i < rewardsParent.childCount; i++)
        {
            // Destroy is deferred to the end of the frame, so childCount stays constant during
            // this loop, and the old entries sit beside the new ones until then.
            Destroy(rewardsParent.GetChild(i).gameObject);
        }

        // When either manager is missing, the list is empty and the section is hidden.
        List<ItemInstance> rewards = DiaryProgressionManager.Instance != null && BoardDisplayManager.Instance != null
            ? DiaryProgressionManager.Instance.SelectedRewards
            : new List<ItemInstance>();
        upcomingRewardsSection.SetActive(rewards.Count > 0);
        foreach (ItemInstance reward in rewards)
        {
            GameObject spawnedReward = Instantiate(rewardPrefab, rewardsParent);
            CardIllustrationDisplayer.LoadOffsetedIllustration(spawnedReward.GetComponentInChildren<Image>(), reward.ItemData.Illustration);
            spawnedReward.GetComponentInChildren<TextMeshProUGUI>().text = reward.ItemName;
        }
    }
}
