/*
 * Tests the turn structure: untapping in the ready step and modifiers running out, the nourish
 * phase with its mana, madness and rune decisions, the first-turn draw rule, and the hand limit in
 * the end phase. Each test builds a game, changes player fields directly to reach the case it
 * wants, moves through turns with Spiel.NextMain or explicit actions, and checks state and logged
 * events. Refused actions are checked by their error keys, and the state is used again afterwards
 * to show that a corrected action is accepted.
 */
using System.Linq;
using Averrunes.Cards;
using Averrunes.Engine.Actions;
using Averrunes.Engine.Rules;
using Averrunes.Engine.State;
using Xunit;

namespace Averrunes.Tests;

public class TurnPhaseTests
{
    [Fact]
    public void ReadyUntapsSkipsAMarkedUntapAndEndsTheTurnsModifiers()
    {
        var engine = Spiel.Begin(Spiel.Deck(CardIds.MasterDruid, CardIds.PluckedChicken, CardIds.HappyPiglet), Spiel.Deck(CardIds.MasterDruid));
        engine.State.Player(0).AvailableMana = 2;
        var chicken = Spiel.Play(engine, CardIds.PluckedChicken);
        var piglet = Spiel.Play(engine, CardIds.HappyPiglet);
        Assert.True(chicken.IsTapped && chicken.HasSummoningSickness && chicken.TappedBySummoning);
        piglet.SkipsNextUntap = true;
        chicken.Modifiers.Add(CreatureModifier.Stats("test", 1, 0, Lifetime.StartOfNextTurnOf(0)));
        // The three modifiers run out at different times: one at the start of player 0's next
        // turn, one at the start of player 1's next turn, and one at the end of the round.
        chicken.Modifiers.Add(CreatureModifier.Stats("test", 2, 0, Lifetime.StartOfNextTurnOf(1)));
        chicken.Modifiers.Add(CreatureModifier.Stats("test", 3, 0, Lifetime.EndOfRound));

        Spiel.NextMain(engine);
        // When player 1's turn begins, the round modifier and the one set for player 1 are gone,
        // and only the +1 is left.
        Assert.Equal(1, chicken.Modifiers.Single().Attack);

        Spiel.NextMain(engine);
        Assert.Empty(chicken.Modifiers);
        Assert.False(chicken.IsTapped || chicken.HasSummoningSickness);
        Assert.Contains(Spiel.Events(engine, GameEventKind.CreatureUntapped), e => e.InstanceId == chicken.InstanceId);
        // The piglet skips this untap and stays tapped, but the flag is cleared, so it skips only
        // one untap.
        Assert.True(piglet.IsTapped);
        Assert.False(piglet.SkipsNextUntap || piglet.HasSummoningSickness);
    }

    [Fact]
    public void NourishRaisesManaChargesMadnessAndNourishesOrFadesEachRune()
    {
        var engine = Spiel.Begin(Spiel.Deck(CardIds.MasterHealerOfGruental), Spiel.Deck(CardIds.MasterDruid));
        var player = engine.State.Player(0);
        var vitality = Spiel.AddRune(player, Rune.Vitality);
        Spiel.AddRune(player, Rune.Vier);
        player.BaseManaMax = 9;
        player.Life = 10;
        Spiel.NextMain(engine);
        // Ending player 1's main phase moves on to player 0's turn, which stops at the nourish
        // decision.
        Spiel.Ok(engine, new EndMainPhaseAction(1));

        var decision = Assert.IsType<NourishDecision>(engine.Pending);
        // Both runes wait for a decision, listed in the order they were added.
        Assert.Equal(new[] { Rune.Vitality, Rune.Vier }, decision.UndecidedRunes);
        Assert.Equal(10, player.BaseManaMax);
        Assert.Equal(10, player.AvailableMana);
        // Life drops from 10 to 8 because of 2 madness.
        Assert.Equal(8, player.Life);
        Assert.Equal(2, Spiel.Events(engine, GameEventKind.MadnessInflicted).Single().Amount);

        Spiel.Ok(engine, new NourishAction(0, Rune.Vier, false));
        Assert.Equal(CardIds.HighRuneOfKnowledge, Spiel.Events(engine, GameEventKind.RuneFaded).Single().CardId);
        // A rune that faded can't be nourished afterwards.
        Spiel.Refused(engine, new NourishAction(0, Rune.Vier, true), "error.nourish.runeNotActive");
        vitality.ExtraNourishCost = 10;
        // An extra cost of 10 raises the price beyond the 10 mana available, so the action is
        // refused.
        Spiel.Refused(engine, new NourishAction(0, Rune.Vitality, true), "error.notEnoughMana");
        vitality.ExtraNourishCost = 1;
        Spiel.Ok(engine, new NourishAction(0, Rune.Vitality, true));

        // Paid 2 with the extra cost, which is then used up; the Vitality rune heals 1, which the
        // healer's bonus does not raise; with Vier gone, the draw is one card.
        Assert.Equal(8, player.AvailableMana);
        Assert.Equal(0, vitality.ExtraNourishCost);
        Assert.Equal(9, player.Life);
        Assert.Equal(6, player.Hand.Count);
        Assert.IsType<MainPhaseDecision>(engine.Pending);

        Spiel.NextMain(engine);
        Spiel.NextMain(engine);
        // A later turn of player 0 does not raise BaseManaMax above 10.
        Assert.Equal(10, player.BaseManaMax);
    }

    [Fact]
    public void MadnessGrowsWithTheRunesAndMastersOrKaelenLessenIt()
    {
        var engine = Spiel.Begin(Spiel.Deck(CardIds.MasterKeeper), Spiel.Deck(CardIds.MasterKnightOfValandor, CardIds.KaelenTheConstant));
        var keeper = engine.State.Player(0);
        var knight = engine.State.Player(1);
        foreach (var rune in new[] { Rune.Kaelen, Rune.Vitality, Rune.Hexerin })
        {
            Spiel.AddRune(keeper, rune);
            Spiel.AddRune(knight, rune);
        }

        // With the same three runes each, the knight's master gets 6 madness and the keeper's
        // master gets 4.
        Assert.Equal(6, NourishRules.MadnessFor(knight));
        Assert.Equal(4, NourishRules.MadnessFor(keeper));
        keeper.RuneArea.RemoveAt(0);
        // Taking out the first rune, Kaelen, drops the keeper to 0 madness.
        Assert.Equal(0, NourishRules.MadnessFor(keeper));

        Spiel.NextMain(engine);
        knight.AvailableMana = 4;
        Spiel.Play(engine, CardIds.KaelenTheConstant);
        // Once Kaelen the Constant is in play, the knight has 0 madness even though it still holds
        // all three runes.
        Assert.Equal(0, NourishRules.MadnessFor(knight));
    }

    [Fact]
    public void OnlyTheStarterSkipsItsFirstDrawAndTheVierRuneDrawsOneMore()
    {
        var engine = Spiel.Begin(Spiel.Deck(CardIds.MasterHealerOfGruental), Spiel.Deck(CardIds.MasterDruid));
        Assert.Equal(5, engine.State.Player(0).Hand.Count);
        // The starting player keeps its five-card opening hand because its first turn logs no Draw
        // phase.
        Assert.DoesNotContain(Spiel.Events(engine, GameEventKind.PhaseEntered), e => e.Detail == "Draw");

        Spiel.AddRune(engine.State.Player(0), Rune.Vier);
        Spiel.NextMain(engine);
        Assert.Equal(7, engine.State.Player(1).Hand.Count);

        Spiel.NextMain(engine);
        // Player 0 goes from 5 to 7: the normal draw plus one more from the Vier rune.
        Assert.Equal(7, engine.State.Player(0).Hand.Count);
    }

    [Fact]
    public void EndPhaseReturnsBorrowedCardsThenKeepsSevenCards()
    {
        var engine = Spiel.Begin(Spiel.Deck(CardIds.MasterRascal), Spiel.Deck(CardIds.MasterDruid));
        var rascal = engine.State.Player(0);
        var druid = engine.State.Player(1);
        Spiel.NextMain(engine);
        var lent = druid.Hand[0];
        // The card goes into player 1's graveyard by hand, so player 0's master can borrow it from
        // there in its next turn.
        druid.Hand.Remove(lent);
        druid.Graveyard.Add(lent);
        Spiel.NextMain(engine);
        Assert.Contains(lent, rascal.Hand);

        // 5 + 1 drawn + the borrowed card + 2 more: the borrowed card goes back first, one over seven.
        rascal.Hand.AddRange(rascal.Deck.Take(2));
        // These two cards are moved from the deck to the hand so that the hand goes over the
        // limit.
        rascal.Deck.RemoveRange(0, 2);
        Spiel.Ok(engine, new EndMainPhaseAction(0));

        var discard = Assert.IsType<ChooseDecision>(engine.Pending);
        Assert.Equal("prompt.handLimitDiscard", discard.PromptKey);
        Assert.Equal(1, discard.Minimum);
        Assert.Equal(1, discard.Maximum);
        Assert.Contains(lent, druid.Graveyard);
        // The borrowed card has already gone back to player 1's graveyard, so it is not offered
        // for the discard.
        Assert.DoesNotContain(lent.InstanceId, discard.Options);
        // Offering two cards when the maximum is 1 is refused, and the same decision stays pending
        // for the valid choice.
        Spiel.Refused(engine, new ChooseAction(0, discard.Options.Take(2).ToList()), "error.choose.tooMany");
        Spiel.Choose(engine, discard.Options[0]);

        Assert.Equal(7, rascal.Hand.Count);
        Assert.Equal(1, Spiel.Events(engine, GameEventKind.HandLimitDiscard).Single().Amount);
        Assert.Empty(rascal.BorrowedCardIds);
    }
}
