using System.Collections.Generic;

public static class ServiceWeightedRandom
{
    /// <summary>
    /// Lets T be inferred from the dictionary; each int is the weight handed on for its key.
    /// </summary>
    public static ServiceWeightedRandom<T> From<T> (Dictionary<T, int> spawnRate)
    {
        return new ServiceWeightedRandom<T> (spawnRate);
    }
}
