/*
 * Two lifetime kinds, valued from 0 in declaration order.
 */
using Averrunes.Cards;

namespace Averrunes.Engine.State;

public enum LifetimeKind
{
    UntilEndOfRound,
    UntilStartOfNextTurnOf,
}
