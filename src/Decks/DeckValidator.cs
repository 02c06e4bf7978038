using System;
using System.Collections.Generic;

using Averrunes.Cards;

namespace Averrunes.Engine.Decks
{
    public sealed class DeckError
    {
        public DeckError(DeckErrorCode code, string message, string cardId = null)
        {
            Code = code;
            Message = message;
            CardId = cardId;
        }

        public DeckErrorCode Code { get; }
        public string Message { get; }
        /// <summary>The offending card ID, or <c>null</c> for deck-level problems.</summary>
        public string CardId { get; }

        public override string ToString() => Message;
    }

    /// <summary>Result of <see cref="DeckValidator.Validate(DeckList, CardDatabase)"/>.</summary>
    public sealed class DeckValidationResult
    {
        public DeckValidationResult(RuneMasterDefinition master, IReadOnlyList<DeckError> errors)
        {
            RuneMaster = master;
            Errors = errors;
        }

        /// <summary>The chosen master, or <c>null</c> if the master id was unknown.</summary>
        public RuneMasterDefinition RuneMaster { get; }
        public IReadOnlyList<DeckError> Errors { get; }
        public bool IsValid => Errors.Count == 0;
    }

    /// <summary>
    /// The deck legality rules: exactly 30 cards (when <c>allowIncomplete</c> is false),
    /// at most <see cref="CardDefinition.MaxCopies"/> of each card, and every card either
    /// <c>Neutral</c> or of one of the runemaster's two runes.
    /// </summary>
    public static class DeckValidator
    {
        public const int RequiredDeckSize = 30;

        /// <summary>Validate a complete (30-card) deck.</summary>
        public static DeckValidationResult Validate(DeckList deck, CardDatabase cards)
            => Validate(deck, cards, allowIncomplete: false);

        /// <param name="allowIncomplete">
        /// Skip the exact-30 rule and let a *short* deck through, so the cards present can be
        /// validated while the deck is still being built. A deck with MORE than 30 cards
        /// is an error either way.
        /// </param>
        public static DeckValidationResult Validate(DeckList deck, CardDatabase cards, bool allowIncomplete)
        {
            if (deck == null) throw new ArgumentNullException(nameof(deck));
            if (cards == null) throw new ArgumentNullException(nameof(cards));

            var errors = new List<DeckError>();
            RuneMasterDefinition master = null;

            // A known id that is not a RuneMasterDefinition is reported the same way as an unknown
            // id, and master stays null.
            if (!cards.TryGet(deck.RuneMasterId, out var masterCard)
                || !(masterCard is RuneMasterDefinition m))
            {
                errors.Add(new DeckError(
                    DeckErrorCode.UnknownRuneMaster,
                    "'" + deck.RuneMasterId + "' ist kein bekannter Runenmeister.",
                    deck.RuneMasterId));
            }
            else
            {
                master = m;
            }

            bool tooFew = deck.CardCount < RequiredDeckSize;
            // With allowIncomplete, 12 cards pass and 31 still fail; without it, both 12 and 31
            // fail.
            if (deck.CardCount != RequiredDeckSize && !(allowIncomplete && tooFew))
            {
                errors.Add(new DeckError(
                    DeckErrorCode.WrongCardCount,
                    string.Format("Das Deck hat {0} Karten, erlaubt sind genau {1}.",
                        deck.CardCount, RequiredDeckSize)));
            }

            // Ordinal comparison means ids differing only in case are counted as separate cards.
            var copies = new Dictionary<string, int>(StringComparer.Ordinal);
            foreach (var id in deck.CardIds)
            {
                if (!cards.TryGet(id, out var card))
                {
                    errors.Add(new DeckError(
                        DeckErrorCode.UnknownCard, "Unbekannte Karte '" + id + "'.", id));
                    // Unknown ids never enter the copy count, so they cannot also raise
                    // TooManyCopies.
                    continue;
                }

                // Counting happens before the deck-card check, so a non-deck card is still
                // tallied. The second loop then skips it because it is not a DeckCardDefinition.
                copies.TryGetValue(id, out int seen);
                copies[id] = seen + 1;

                if (!(card is DeckCardDefinition deckCard))
                {
                    errors.Add(new DeckError(
                        DeckErrorCode.NotADeckCard,
                        "'" + card.Name + "' ist keine Deckkarte (" + DescribeKind(card.Kind) + ").",
                        id));
                    continue;
                }

                // With no valid master there are no runes to check against, so rune errors are
                // skipped rather than reported for every card.
                if (master != null && !IsRuneAllowed(deckCard, master))
                {
                    errors.Add(new DeckError(
                        DeckErrorCode.RuneNotAllowed,
                        "'" + card.Name + "' gehört zur Rune " + RuneNames.ToGerman(deckCard.Rune)
                        + "; " + master.Name + " erlaubt nur " + RuneNames.ToGerman(master.FirstRune)
                        + ", " + RuneNames.ToGerman(master.SecondRune) + " und Neutral.",
                        id));
                }
            }

            // Copy limits are reported once per card, not once per occurrence.
            foreach (var pair in copies)
            {
                // Every key here was found on the first pass, so this lookup only recovers the
                // definition for its name and MaxCopies.
                if (!cards.TryGet(pair.Key, out var card)) continue;
                // With a limit of 2, three copies give exactly one error naming 3 copies, whatever
                // their positions in the list.
                if (card is DeckCardDefinition deckCard && pair.Value > deckCard.MaxCopies)
                {
                    errors.Add(new DeckError(
                        DeckErrorCode.TooManyCopies,
                        string.Format("'{0}': {1} Kopien, erlaubt sind {2}.",
                            card.Name, pair.Value, deckCard.MaxCopies),
                        pair.Key));
                }
            }

            // Errors keep discovery order: master, card count, per-card problems in deck order,
            // then copy limits.
            return new DeckValidationResult(master, errors);
        }

        /// <summary>
        /// Whether a deck card may go into a deck led by the given runemaster: it is a token,
        /// it is <c>Neutral</c>, or its rune is one of the master's two runes.
        /// </summary>
        public static bool IsRuneAllowed(DeckCardDefinition card, RuneMasterDefinition master)
        {
            // Tokens pass whatever their rune, before the Neutral and master-rune checks.
            if (card.Kind == CardKind.Token) return true;
            if (card.Rune == Rune.Neutral) return true;
            return master.HasRune(card.Rune);
        }

        static string DescribeKind(CardKind kind)
        {
            switch (kind)
            {
                case CardKind.RuneMaster: return "Runenmeister";
                case CardKind.HighRune:   return "hohe Rune";
                case CardKind.Creature:   return "Kreatur";
                case CardKind.Spell:      return "Zauber";
                case CardKind.Token:      return "Splitter";
                // Kinds without a German label fall back to the enum name, so the message is never
                // empty.
                default:                  return kind.ToString();
            }
        }
    }
}
