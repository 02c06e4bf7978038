/*
 * Provides two shufflers: a seeded in-place Fisher–Yates shuffle that repeats its order for the
 * same seed, and one that leaves the order unchanged.
 */
using System;
using System.Collections.Generic;

namespace Averrunes.Engine.Rules;

public sealed class SeededShuffler : IShuffler
{
    private readonly Random _random;

    public SeededShuffler(int seed)
    {
        _random = new Random(seed);
    }

    public void Shuffle<T>(IList<T> items)
    {
        for (int i = items.Count - 1; i > 0; i--)
        {
            // j ranges over 0..i inclusive, so an item may stay in place.
            int j = _random.Next(i + 1);
            (items[i], items[j]) = (items[j], items[i]);
        }
    }
}

public sealed class NoShuffler : IShuffler
{
    public void Shuffle<T>(IList<T> items)
    {
    }
}
