/*
 * Checks the shipped card data against the expected ids, per-kind counts and sample fields, and
 * checks that each of the five runes finds its high rune. A second test checks that the three
 * throwing lookups throw CardDatabaseException and that TryGet answers false for the same miss. A
 * third builds each rune master's deck through Spiel.Deck, requiring 30 cards that pass
 * DeckValidator. It also requires that the shards of every rune together allow at least the three
 * copies a forge needs.
 */
using System.Linq;
using Averrunes.Cards;
using Averrunes.Engine.Decks;
using Averrunes.Engine.Rules;
using Xunit;

namespace Averrunes.Tests;

public class CardDatabaseTests
{
    [Fact]
    public void ShippedDataResolvesEveryCardIdAndHighRune()
    {
        var cards = Spiel.Cards;
        // The four kinds counted below account for 43 + 25 + 10 + 11 = 89 of these 94 ids.
        Assert.Equal(94, Spiel.AllIds.Count);
        foreach (var id in Spiel.AllIds)
        {
            Assert.Equal(id, cards.Get(id).Id);
            Assert.True(cards.TryGet(id, out var card));
            // Same, not Equal: repeated lookups hand out the one stored instance rather than a new
            // object.
            Assert.Same(cards.Get(id), card);
        }

        Assert.Equal(43, Spiel.AllIds.Count(id => cards.Get(id) is CreatureDefinition));
        Assert.Equal(25, Spiel.AllIds.Count(id => cards.Get(id) is SpellDefinition));
        Assert.Equal(10, Spiel.AllIds.Count(id => cards.Get(id) is ShardDefinition));
        Assert.Equal(11, Spiel.AllIds.Count(id => cards.Get(id) is RuneMasterDefinition));
        Assert.Equal("König Leoric", cards.Get(CardIds.KingLeoric).Name);
        Assert.Equal(Race.Person, cards.Get<CreatureDefinition>(CardIds.KeeperOfTheOath).Race);
        // The indexer maps InvocationForm.Gu to the Gu form, whose cost is 2 for this spell.
        Assert.Equal(2, cards.Get<SpellDefinition>(CardIds.SpellBladeStorm)[InvocationForm.Gu].ManaCost);

        Assert.Equal(CardIds.HighRuneOfStrength, cards.HighRuneOf(Rune.Kaelen).Id);
        Assert.Equal(CardIds.HighRuneOfVitality, cards.HighRuneOf(Rune.Vitality).Id);
        Assert.Equal(CardIds.HighRuneOfAgility, cards.HighRuneOf(Rune.Eile).Id);
        Assert.Equal(CardIds.HighRuneOfKnowledge, cards.HighRuneOf(Rune.Vier).Id);
        Assert.Equal(CardIds.HighRuneOfWill, cards.HighRuneOf(Rune.Hexerin).Id);
        Assert.All(RuneNames.All, rune => Assert.Equal(rune, cards.HighRuneOf(rune).Rune));
    }

    [Fact]
    public void UnknownIdOrWrongTypeIsCardDatabaseException()
    {
        Assert.Throws<CardDatabaseException>(() => Spiel.Cards.Get("gibt-es-nicht"));
        Assert.Throws<CardDatabaseException>(() => Spiel.Cards.Get<SpellDefinition>(CardIds.KingLeoric));
        // Neutral has no high rune, so HighRuneOf reaches its exception.
        Assert.Throws<CardDatabaseException>(() => Spiel.Cards.HighRuneOf(Rune.Neutral));
        Assert.False(Spiel.Cards.TryGet("gibt-es-nicht", out _));
    }

    [Fact]
    public void EveryRuneMasterFieldsAValidDeckAndEveryRuneCanForge()
    {
        foreach (var master in Spiel.AllIds.Where(id => Spiel.Cards.Get(id) is RuneMasterDefinition))
        {
            var deck = Spiel.Deck(master);
            Assert.Equal(30, deck.CardCount);
            Assert.True(DeckValidator.Validate(deck, Spiel.Cards).IsValid, master);
        }

        foreach (var rune in RuneNames.All)
        {
            var shards = Spiel.AllIds.Select(Spiel.Cards.Get).OfType<ShardDefinition>().Where(s => s.Rune == rune);
            // The summed MaxCopies must reach 3 across all shards of the rune, e.g. one shard
            // allowed twice plus another allowed once.
            Assert.True(shards.Sum(s => s.MaxCopies) >= 3, rune.ToString());
        }
    }
}
