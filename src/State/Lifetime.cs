using System;

namespace Averrunes.Engine.State
{
    /// <summary>
    /// Dauer temporärer Verhältnisse oder Ausweichpflichten.
    /// </summary>
    public readonly struct Lifetime : IEquatable<Lifetime>
    {
        private Lifetime(LifetimeKind kind, int playerIndex)
        {
            Kind = kind;
            PlayerIndex = playerIndex;
        }

        public LifetimeKind Kind { get; }

        /// <summary>
        /// Gilt <see cref="LifetimeKind.UntilStartOfNextTurnOf"/>, ist das die Seite
        /// des Spielers, an dessen Zug das Ende träte. Gilt
        /// <see cref="LifetimeKind.UntilEndOfRound"/>, ist der Wert bedeutungslos.
        /// </summary>
        public int PlayerIndex { get; }

        /// <summary>
        /// Bis zum Ende der Runde (Kernregel §2.4, §7.3.4).
        /// </summary>
        public static Lifetime EndOfRound
            => new Lifetime(LifetimeKind.UntilEndOfRound, -1);

        /// <summary>
        /// Bis zum Beginn der nächsten Runde des angegebenen Spielers
        /// (Kernregel §3.4).
        /// </summary>
        public static Lifetime StartOfNextTurnOf(int playerIndex)
        {
            // Only two seats exist. Rejecting everything else, including the -1 marker, means a
            // turn-bound lifetime can never equal EndOfRound.
            if (playerIndex != 0 && playerIndex != 1)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(playerIndex), playerIndex,
                    "Spielerindex muss 0 oder 1 sein.");
            }
            return new Lifetime(LifetimeKind.UntilStartOfNextTurnOf, playerIndex);
        }

        public bool IsCrossTurn
            => Kind == LifetimeKind.UntilStartOfNextTurnOf;

        /// <summary>
        /// PlayerIndex is compared even for UntilEndOfRound, which is sound only because that kind
        /// is always built with -1.
        /// </summary>
        public bool Equals(Lifetime other)
            => Kind == other.Kind && PlayerIndex == other.PlayerIndex;

        public override bool Equals(object obj)
            => obj is Lifetime other && Equals(other);

        /// <summary>
        /// unchecked keeps the multiply from throwing in checked builds. Every EndOfRound shares
        /// index -1, so equal values always hash alike.
        /// </summary>
        public override int GetHashCode()
            => unchecked((int)Kind * 397 ^ PlayerIndex);

        public override string ToString()
            => Kind == LifetimeKind.UntilEndOfRound
                ? "bis Rundenende"
                : $"bis zum Beginn der nächsten Runde von Spieler {PlayerIndex}";
    }
}
