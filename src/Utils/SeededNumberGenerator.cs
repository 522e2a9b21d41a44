using System;
using UnityEngine;

// Deterministic numbers from a text seed; only the seed and the number of generations are kept, then replayed
[Serializable]
public class SeededNumberGenerator
{
    [SerializeField]
    private string seed;

    [SerializeField]
    private int numberOfGenerations;

    [NonSerialized]
    private System.Random random;

    // No seed: a fresh random one, still readable to derive other seeds from
    public SeededNumberGenerator(string seed)
    {
        this.seed = seed ?? Guid.NewGuid().ToString();
    }

    public string Seed => seed;

    public int GetNumberOfGenerations() => numberOfGenerations;

    public void SetNumberOfGenerations(int generations)
    {
        int seedValue = 0;
        foreach (char character in seed)
        {
            seedValue = unchecked(seedValue * 31 + character);
        }

        random = new System.Random(seedValue);
        for (int i = 0; i < generations; i++)
        {
            random.NextDouble();
        }

        numberOfGenerations = generations;
    }

    // Between min (inclusive) and max
    public float GetRandomFloat(float min, float max) => min + (float)NextSample() * (max - min);

    // Between min (inclusive) and max (exclusive), like UnityEngine.Random.Range
    public int GetRandomInt(int min, int max)
    {
        if (max <= min)
            return min;

        return min + (int)(NextSample() * ((long)max - min));
    }

    private double NextSample()
    {
        if (random == null)
            SetNumberOfGenerations(numberOfGenerations);

        numberOfGenerations++;
        return random.NextDouble();
    }
}
