using System.Collections.Generic;

public static class ServiceWeightedRandom
{
    /// <summary>
    /// Lets T be inferred from the dictionary; each int is the weight handed on for its key.
    /// </summary>
    public static ServiceWeightedRandom<T> From<T> (this Dictionary<T, int> spawnRate)
    {
        return new ServiceWeightedRandom<T> (spawnRate);
    }
}

/// <summary>
/// Picks keys at random, each as often as its weight says: with weights 1 and 3 the second key
/// comes three times in four. Keys with no weight above zero are never picked.
/// </summary>
public class ServiceWeightedRandom<T>
{
    private readonly Dictionary<T, int> weights;

    public ServiceWeightedRandom(Dictionary<T, int> spawnRate)
    {
        weights = spawnRate;
    }

    public T TakeOne()
    {
        int total = 0;
        foreach (var pair in weights)
        {
            total += System.Math.Max(pair.Value, 0);
        }

        int roll = UnityEngine.Random.Range(0, total);
        foreach (var pair in weights)
        {
            if (pair.Value <= 0)
            {
                continue;
            }
            if (roll < pair.Value)
            {
                return pair.Key;
            }
            roll -= pair.Value;
        }
        return default(T);
    }
}
