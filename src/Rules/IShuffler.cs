/*
 * Declares in-place list shuffling behind an interface, so the source of randomness is
 * replaceable.
 */
using System.Collections.Generic;

namespace Averrunes.Engine.Rules;

public interface IShuffler
{
    void Shuffle<T>(IList<T> items);
}
