namespace Averrunes.Engine.Decks;

/// <summary>
/// Reasons a deck is refused during deck building.
/// </summary>
/// <remarks>A single legality problem found in a deck.</remarks>
public enum DeckErrorCode
{
    UnknownRuneMaster,
    UnknownCard,
    WrongCardCount,
    /// <summary>Not <c>Neutral</c> and not one of the master's two runes.</summary>
    RuneNotAllowed,
    /// <summary>Cards that are not deck cards may not be in a deck.</summary>
    NotADeckCard,
    TooManyCopies,
}
