namespace Averrunes.Engine.State;

// EndReason erklaert, warum ein Spiel endete.

public enum EndReason
{
    /// <summary>
    /// None means the game has not ended.
    /// </summary>
    None,
    LifeDepleted,
    SixthSign,
    Exhaustion,
    Concede,
}
