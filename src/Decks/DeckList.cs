using System;
using System.Collections.Generic;
using System.Linq;

namespace Averrunes.Engine.Decks
{
    /// <summary>
    /// An unvalidated deck: a runemaster plus an ordered card-id list. The 30-cards-with-copy-limit
    /// rule is checked by <see cref="DeckValidator"/> rather than being unrepresentable.
    /// </summary>
    public sealed class DeckList
    {
        public DeckList(string name, string runeMasterId, IEnumerable<string> cardIds)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
            RuneMasterId = runeMasterId ?? throw new ArgumentNullException(nameof(runeMasterId));
            // The ids are copied into an array, so later changes to the caller's sequence do not
            // reach the deck. A null element is not rejected here.
            CardIds = (cardIds ?? throw new ArgumentNullException(nameof(cardIds))).ToArray();
        }

        public string Name { get; }
        public string RuneMasterId { get; }
        /// <summary>One entry per card *copy*: three identical ids mean three copies.</summary>
        public IReadOnlyList<string> CardIds { get; }
        /// <summary>
        /// Counts copies, not distinct cards, so it is the number the exact-30 rule compares.
        /// </summary>
        public int CardCount => CardIds.Count;
    }
}
