using System;
using System.Collections.Generic;
using System.Linq;

public static class ListExtensions
{
    // Default when there is nothing to pick
    public static T GetRandomElement<T>(this IList<T> list)
    {
        return list.Count == 0 ? default : list[RandomManager.RandomInt(0, list.Count)];
    }

    // The elements already picked can be left out so a draw has no duplicates
    public static T GetRandomElementWithSeed<T>(this IList<T> list, SeededNumberGenerator seededNumberGenerator,
        IEnumerable<T> excludedElements = null)
    {
        List<T> candidates = list.Where(element => excludedElements?.Contains(element) != true).ToList();
        return candidates.Count == 0 ? default : candidates[seededNumberGenerator.GetRandomInt(0, candidates.Count)];
    }

    // Each element's chance is its weight over the total; no generator: an unseeded draw
    public static T GetRandomWeightedElementWithSeed<T>(this IList<T> list, SeededNumberGenerator seededNumberGenerator,
        Func<T, float> getWeight)
    {
        seededNumberGenerator ??= new SeededNumberGenerator(null);
        float roll = seededNumberGenerator.GetRandomFloat(0f, list.Sum(getWeight));
        foreach (T element in list)
        {
            float weight = getWeight(element);
            if (weight > 0 && roll < weight)
                return element;

            roll -= weight;
        }

        return list.LastOrDefault(element => getWeight(element) > 0);
    }

    // The middle value, or the mean of the two middle values when the count is even
    public static float Median(this IEnumerable<float> values)
    {
        List<float> sorted = values.OrderBy(value => value).ToList();
        if (sorted.Count == 0)
            return 0f;

        int middle = sorted.Count / 2;
        return sorted.Count % 2 == 1 ? sorted[middle] : (sorted[middle - 1] + sorted[middle]) / 2f;
    }
}
