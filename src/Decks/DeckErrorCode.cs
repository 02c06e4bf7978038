namespace Averrunes.Engine.Decks;

/// <summary>
/// Reasons a deck is refused during deck building.
/// </summary>
public enum DeckErrorCode
{
    UnknownRuneMaster,
    UnknownCard,
    WrongCardCount,
    RuneNotAllowed,
    NotADeckCard,
    TooManyCopies,
}
