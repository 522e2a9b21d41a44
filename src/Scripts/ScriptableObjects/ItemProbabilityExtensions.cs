/*
 * Weighted random pick over ItemProbability lists, rolled with the caller's SeededNumberGenerator.
 */
using System.Collections.Generic;

public static class ItemProbabilityExtensions
{
    // Weighted draw by probability among the entries not excluded; null when nothing can be drawn
    public static T GetRandomElementByProbability<T>(this List<ItemProbability<T>> itemProbabilities, List<T> excludedItems,
        SeededNumberGenerator seededNumberGenerator) where T : class
    {
        // Entries with zero or negative weight and excluded items drop out; null items always
        // stay.
        List<ItemProbability<T>> candidates = itemProbabilities.FindAll(p => p.probability > 0 && (p.item == null || !excludedItems.Contains(p.item)));
        float totalProbability = 0f;
        candidates.ForEach(p => totalProbability += p.probability);
        if (totalProbability <= 0f)
        {
            return null;
        }

        // Example: with weights 2, 3 and 5 and a roll of 4.2, 4.2≥2 leaves 2.2, then 2.2<3 picks
        // the second entry.
        float roll = seededNumberGenerator.GetRandomFloat(0f, totalProbability);
        foreach (ItemProbability<T> candidate in candidates)
        {
            if (roll < candidate.probability)
            {
                return candidate.item;
            }
            roll -= candidate.probability;
        }
        // Covers a roll that never falls below a remaining weight, such as one equal to the total.
        return candidates[^1].item;
    }
}
