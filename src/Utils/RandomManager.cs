// Unseeded chance rolls in battle (critical hits, taming, AI choices)
public static class RandomManager
{
    public static float RandomFloat(float min, float max) => UnityEngine.Random.Range(min, max);

    // max is exclusive
    public static int RandomInt(int min, int max) => UnityEngine.Random.Range(min, max);
}
