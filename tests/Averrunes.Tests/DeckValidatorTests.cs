/*
 * Checks the error codes that DeckValidator reports and the order in which it reports them. Codes
 * reduces a result to its codes, and Swap copies a master's reference deck from Spiel.Deck with
 * one card replaced. The tests cover a card of a third rune together with IsRuneAllowed, the
 * 30-card count with and without allowIncomplete, and the order of errors in a deck that breaks
 * several rules at once.
 */
using System.Linq;
using Averrunes.Cards;
using Averrunes.Engine.Decks;
using Averrunes.Engine.Rules;
using Xunit;

namespace Averrunes.Tests;

public class DeckValidatorTests
{
    /// <summary>
    /// allowIncomplete defaults to false, so a deck short of 30 cards counts as wrong unless a test
    /// asks otherwise.
    /// </summary>
    private static DeckErrorCode[] Codes(DeckList deck, bool allowIncomplete = false) =>
        DeckValidator.Validate(deck, Spiel.Cards, allowIncomplete).Errors.Select(e => e.Code).ToArray();

    private static DeckList Swap(string master, int index, string cardId)
    {
        // ToArray copies the ids, so the swap does not alter the list of the deck Spiel.Deck
        // returned.
        var ids = Spiel.Deck(master).CardIds.ToArray();
        ids[index] = cardId;
        return new DeckList("test", master, ids);
    }

    [Fact]
    public void CardOfAThirdRuneIsNotAllowed()
    {
        // der-zwergen-schmied leads Kaelen and Hexerin; a Vitality spell is a third rune.
        var errors = DeckValidator.Validate(Swap(CardIds.MasterDwarvenSmith, 0, CardIds.SpellRenewal), Spiel.Cards).Errors;
        // Single proves that the swap breaks no other rule: the count stays 30 and the copies stay
        // in bounds.
        var error = Assert.Single(errors);
        Assert.Equal(DeckErrorCode.RuneNotAllowed, error.Code);
        Assert.Equal(CardIds.SpellRenewal, error.CardId);
        // The message names the rune in German, as RuneNames.ToGerman gives it for Vitality.
        Assert.Contains("Lebenskraft", error.Message);

        var master = Spiel.Cards.Get<RuneMasterDefinition>(CardIds.MasterDwarvenSmith);
        // IsRuneAllowed judges one card against one master without a deck: the first two ids pass
        // and the Vitality spell fails.
        Assert.True(DeckValidator.IsRuneAllowed(Spiel.Cards.Get<DeckCardDefinition>(CardIds.PluckedChicken), master));
        Assert.True(DeckValidator.IsRuneAllowed(Spiel.Cards.Get<DeckCardDefinition>(CardIds.ShardOfWill), master));
        Assert.False(DeckValidator.IsRuneAllowed(Spiel.Cards.Get<DeckCardDefinition>(CardIds.SpellRenewal), master));
    }

    [Fact]
    public void CardCountIsExactlyThirtyUnlessIncompleteIsAllowed()
    {
        var full = Spiel.Deck(CardIds.MasterDruid);
        // Takes 12 of the 30 ids; longDeck appends one card to reach 31.
        var shortDeck = new DeckList("kurz", CardIds.MasterDruid, full.CardIds.Take(12));
        var longDeck = new DeckList("lang", CardIds.MasterDruid, full.CardIds.Append(CardIds.SpellRenewal));

        Assert.Equal(new[] { DeckErrorCode.WrongCardCount }, Codes(shortDeck));
        // allowIncomplete lets a deck short of 30 pass but not one over 30: the 31-card deck below
        // still fails the count.
        Assert.Empty(Codes(shortDeck, allowIncomplete: true));
        Assert.Equal(new[] { DeckErrorCode.WrongCardCount }, Codes(longDeck, allowIncomplete: true));
    }

    [Fact]
    public void EachProblemIsReportedInDiscoveryOrder()
    {
        // 27 ids from the druid deck plus six problem cards give 33: one unknown id, a high rune
        // that is no deck card, a Kaelen spell and three copies of one spell.
        var ids = Spiel.Deck(CardIds.MasterDruid).CardIds.Take(27)
            .Append("gibt-es-nicht")
            .Append(CardIds.HighRuneOfStrength)
            .Append(CardIds.SpellWarCry)
            .Append(CardIds.SpellRenewal).Append(CardIds.SpellRenewal).Append(CardIds.SpellRenewal);
        // The master id is unknown as well, so the first error concerns the master.
        var deck = new DeckList("alles", "gibt-es-nicht", ids);

        // Unknown master: no rune check for the Kaelen spell, count 33, then the card problems,
        // then the copies.
        Assert.Equal(
            new[] { DeckErrorCode.UnknownRuneMaster, DeckErrorCode.WrongCardCount, DeckErrorCode.UnknownCard, DeckErrorCode.NotADeckCard, DeckErrorCode.TooManyCopies },
            Codes(deck));

        // With a known master, RuneNotAllowed for the Kaelen spell appears between the card
        // problems and the copies.
        var known = new DeckList("alles", CardIds.MasterDruid, ids);
        Assert.Equal(
            new[] { DeckErrorCode.WrongCardCount, DeckErrorCode.UnknownCard, DeckErrorCode.NotADeckCard, DeckErrorCode.RuneNotAllowed, DeckErrorCode.TooManyCopies },
            Codes(known));

        // A null id is one unknown card; a known card that is not a rune master is an unknown master.
        Assert.Equal(new[] { DeckErrorCode.UnknownCard }, Codes(Swap(CardIds.MasterDruid, 0, null!)));
        Assert.Equal(new[] { DeckErrorCode.UnknownRuneMaster },
            Codes(new DeckList("x", CardIds.KingLeoric, Spiel.Deck(CardIds.MasterDruid).CardIds)));
    }
}
