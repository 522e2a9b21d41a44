/*
 * Shows or hides a creature's victory star, using the sprite for the highest difficulty at which
 * the creature was beaten.
 */
using UnityEngine;
using UnityEngine.UI;

public class BestiaryStar : MonoBehaviour
{
    [SerializeField] Image star;

    CreatureScriptableObject creature;

    public void SetCreature(CreatureScriptableObject creature)
    {
        this.creature = creature;

        var highestDifficultyLevel = UnlockablesManager.GetCreatureVictoryHighestDifficultyLevel(creature);
        // -1 means no victory is recorded, so the star is hidden and its sprite stays unchanged.
        star.enabled = highestDifficultyLevel != -1;

        if (highestDifficultyLevel != -1 )
        {
            star.sprite = DifficultyConfig.GetDifficulty(highestDifficultyLevel).victoryStar;
        }
    }
}
