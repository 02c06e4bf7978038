/*
 * Casts spells in their forms and checks payment, targeting and results. Board builds one shared
 * position for every test: each player has a creature in play, player 1 also has a shard, and
 * player 0 is back in a main phase with 13 mana. Tests then cast with Spiel.Cast, answer target or
 * discard questions with Spiel.Choose or the AI, and read the event log and the board.
 */
using System.Collections.Generic;
using System.Linq;
using Averrunes.Cards;
using Averrunes.Engine;
using Averrunes.Engine.Actions;
using Averrunes.Engine.Effects;
using Averrunes.Engine.Rules;
using Averrunes.Engine.State;
using Xunit;

namespace Averrunes.Tests;

public class SpellTests
{
    // Masters without a spell hook of their own, one for each rune.
    private static readonly Dictionary<Rune, string> MasterFor = new()
    {
        [Rune.Kaelen] = CardIds.MasterKnightOfValandor,
        [Rune.Vitality] = CardIds.MasterDruid,
        [Rune.Eile] = CardIds.MasterDruid,
        [Rune.Vier] = CardIds.MasterHealerOfGruental,
        [Rune.Hexerin] = CardIds.MasterKeeper,
    };

    /// <summary>Both players have a creature (player 1 also a shard); player 0's second main phase, 13 mana.</summary>
    private static GameEngine Board(string spellId, string? master = null)
    {
        // The spell's rune picks a master from MasterFor unless the caller names one, so the deck
        // can include the spell.
        var spell = Spiel.Cards.Get<SpellDefinition>(spellId);
        var engine = Spiel.Begin(
            Spiel.Deck(master ?? MasterFor[spell.Rune], spellId, CardIds.PluckedChicken, CardIds.HappyPiglet, CardIds.BattleGoose, CardIds.StubbornSheep),
            Spiel.Deck(CardIds.MasterKeeper, CardIds.StubbornSheep, CardIds.ShardOfTheSpring, CardIds.PluckedChicken));
        // One mana for player 0's chicken, then player 1 gets 3 for the sheep and the Shard of the
        // Spring.
        engine.State.Player(0).AvailableMana = 1;
        Spiel.Play(engine, CardIds.PluckedChicken);
        Spiel.NextMain(engine);
        engine.State.Player(1).AvailableMana = 3;
        Spiel.Play(engine, CardIds.StubbornSheep);
        Spiel.Ok(engine, new PlaceShardAction(1, Spiel.InHand(engine, 1, CardIds.ShardOfTheSpring).InstanceId));
        // Mana is set after player 0's new turn has begun, so the 13 stands as set.
        Spiel.NextMain(engine);
        engine.State.Player(0).AvailableMana = 13;
        return engine;
    }

    [Fact]
    public void EveryScriptInEveryFormPaysItsPriceAndEndsInTheGraveyard()
    {
        // Takes every spell among all card ids, so each newly added spell is covered.
        foreach (var spellId in Spiel.AllIds.Where(id => Spiel.Cards.Get(id) is SpellDefinition))
        {
            foreach (var form in new[] { InvocationForm.Gu, InvocationForm.Ardai, InvocationForm.Vae })
            {
                // A fresh board for every form keeps one cast from changing the next.
                var engine = Board(spellId);
                var spell = Spiel.Cards.Get<SpellDefinition>(spellId);
                var card = Spiel.InHand(engine, 0, spellId);
                // Events before the cast are skipped below, so the checks see only this cast's
                // log.
                var events = engine.State.Events.Count;

                Spiel.Ok(engine, new CastSpellAction(0, card.InstanceId, form));
                // The AI answers any target or discard question the spell asks, until the main
                // phase is open again.
                Spiel.KiBisHauptphase(engine);

                var name = $"{spellId} {form}";
                var log = engine.State.Events.Skip(events).ToList();
                var price = SpellRules.PriceOf(spellId, form);
                Assert.True(log.Any(e => e.Kind == GameEventKind.SpellCast && e.CardId == spellId), name);
                // No event carries the missing-script marker, so every spell in every form has a
                // script.
                Assert.DoesNotContain(log, e => e.Detail == SpellScripts.MissingScriptMarker);
                // Exactly one mana payment, equal to the printed cost; the opponent has no
                // Hexerin, so nothing is added.
                Assert.Equal(spell[form].ManaCost, log.Single(e => e.Kind == GameEventKind.ManaSpent).Amount);
                Assert.Equal(price.LifeLoss, log.Where(e => e.Kind == GameEventKind.LifeLost && e.CardId == spellId).Sum(e => e.Amount));
                // Only a lower bound on discards tagged with this spell.
                Assert.True(log.Count(e => e.Kind == GameEventKind.CardDiscarded && e.PlayerIndex == 0 && e.Detail == spellId) >= price.Discard, name);
                Assert.Contains(card, engine.State.Player(0).Graveyard);
                Assert.DoesNotContain(card, engine.State.Player(0).Hand);
                // After resolving, the caster is back at a main-phase decision.
                Assert.IsType<MainPhaseDecision>(engine.Pending);
            }
        }
    }

    [Fact]
    public void OpponentSurchargeFollowsTheTargetAndTheHexerinRune()
    {
        var engine = Board(CardIds.SpellBladeStorm);
        // The chicken is player 0's only creature.
        var chicken = engine.State.Player(0).CreatureRow.Single();
        Spiel.AddRune(engine.State.Player(1), Rune.Hexerin);
        engine.State.Player(0).AvailableMana = 2;

        // Gu costs 2; the Hexerin surcharge makes the enemy sheep unaffordable, so only the own
        // chicken is offered.
        Spiel.Cast(engine, CardIds.SpellBladeStorm, InvocationForm.Gu);
        // Only the chicken is offered as a target.
        Assert.Equal(new[] { chicken.InstanceId }, ((ChooseDecision)engine.Pending!).Options);
        Spiel.Choose(engine, chicken.InstanceId);
        Assert.DoesNotContain(chicken, engine.State.Player(0).CreatureRow);
        // Gu costs 2 against the caster's own creature, which uses up the 2 mana.
        Assert.Equal(0, engine.State.Player(0).AvailableMana);

        var second = Board(CardIds.SpellBladeStorm);
        var sheep = second.State.Player(1).CreatureRow.Single();
        Spiel.AddRune(second.State.Player(1), Rune.Hexerin);
        second.State.Player(0).AvailableMana = 5;
        Spiel.Cast(second, CardIds.SpellBladeStorm, InvocationForm.Ardai);
        Spiel.Choose(second, sheep.InstanceId);
        // Ardai on the enemy sheep, with the Hexerin surcharge, takes all 5 mana.
        Assert.Equal(5, Spiel.Events(second, GameEventKind.ManaSpent).Last().Amount);
        Assert.Equal(3, sheep.Damage);

        // A form that always affects the opponent counts the surcharge in its minimum cost.
        var zwang = Board(CardIds.SpellCompulsion);
        Spiel.AddRune(zwang.State.Player(1), Rune.Hexerin);
        zwang.State.Player(0).AvailableMana = 2;
        // The surcharge counted in the minimum cost makes 2 mana fall short.
        Spiel.Refused(zwang, new CastSpellAction(0, Spiel.InHand(zwang, 0, CardIds.SpellCompulsion).InstanceId, InvocationForm.Gu), "error.notEnoughMana");

        // Machtwort Vae with Mana for its plain price only affects no enemy and pays no surcharge.
        var word = Board(CardIds.SpellWordOfPower);
        Spiel.AddRune(word.State.Player(1), Rune.Hexerin);
        word.State.Player(0).AvailableMana = Spiel.Cards.Get<SpellDefinition>(CardIds.SpellWordOfPower).Vae.ManaCost;
        Spiel.Cast(word, CardIds.SpellWordOfPower, InvocationForm.Sovereign);
        Assert.Equal(0, word.State.Player(0).AvailableMana);
        // The opponent's creature is left without modifiers.
        Assert.Empty(word.State.Player(1).CreatureRow.Single().Modifiers);
    }

    [Fact]
    public void VaeFormsAskTheirDiscardBeforeTheLifePrice()
    {
        var engine = Board(CardIds.SpellMindFlash);
        var hand = engine.State.Player(0).Hand.Count;
        Spiel.Cast(engine, CardIds.SpellMindFlash, InvocationForm.Vae);

        var discard = Assert.IsType<ChooseDecision>(engine.Pending);
        Assert.Equal("prompt.discard", discard.PromptKey);
        // The discard question comes first: the life price of 2 is still unpaid at 20.
        Assert.Equal(20, engine.State.Player(0).Life);
        Spiel.Choose(engine, discard.Options[0]);

        // Gedankenblitz Vae: one card discarded, 2 life lost, three cards drawn.
        Assert.Equal(18, engine.State.Player(0).Life);
        // Hand size: minus the spell, minus the discarded card, plus three draws.
        Assert.Equal(hand - 1 - 1 + 3, engine.State.Player(0).Hand.Count);
        // The Vae form costs 6 of the 13 mana.
        Assert.Equal(7, engine.State.Player(0).AvailableMana);
    }

    [Fact]
    public void ASpellWithoutTargetFizzlesAfterPaying()
    {
        // A plain game with no creatures in play, so Heroism finds no target.
        var engine = Spiel.Begin(Spiel.Deck(CardIds.MasterKnightOfValandor, CardIds.SpellHeroism), Spiel.Deck(CardIds.MasterDruid));
        Spiel.Cast(engine, CardIds.SpellHeroism, InvocationForm.Gu);

        // The mana is paid even though the effect then fizzles.
        Assert.Equal(0, engine.State.Player(0).AvailableMana);
        Assert.Equal(CardIds.SpellHeroism, Spiel.Events(engine, GameEventKind.TriggerFizzled).Single().CardId);
        Assert.Equal(CardIds.SpellHeroism, engine.State.Player(0).Graveyard.Single().CardId);
        Assert.IsType<MainPhaseDecision>(engine.Pending);
    }

    [Fact]
    public void BlessingOfTheSpringHealsAboveTwentyAndLaterHealingKeepsIt()
    {
        var engine = Board(CardIds.SpellBlessingOfTheSpring);
        Spiel.Cast(engine, CardIds.SpellBlessingOfTheSpring, InvocationForm.Gu);
        // Healing takes life from 20 to 23, above the usual cap.
        Assert.Equal(23, engine.State.Player(0).Life);

        // The piglet heals 2 under the usual cap, which does not take the overheal away.
        Spiel.Play(engine, CardIds.HappyPiglet);
        // The piglet's capped heal leaves the 23 as it is.
        Assert.Equal(23, engine.State.Player(0).Life);
    }

    [Fact]
    public void TargetedFormsChangeTheChosenCreatures()
    {
        var engine = Board(CardIds.SpellParalysingOath);
        var sheep = engine.State.Player(1).CreatureRow.Single();
        Spiel.Cast(engine, CardIds.SpellParalysingOath, InvocationForm.Column);
        Spiel.Choose(engine, sheep.InstanceId);
        // The Column form marks the chosen sheep so that it cannot attack on player 1's next turn.
        Assert.True(sheep.CannotAttackNextControllerTurn);

        var word = Board(CardIds.SpellWordOfPower);
        var goat = word.State.Player(1).CreatureRow.Single();
        // Sovereign asks for no choice and puts an attack modifier of -1 on the enemy creature.
        Spiel.Cast(word, CardIds.SpellWordOfPower, InvocationForm.Sovereign);
        Assert.Equal(-1, goat.Modifiers.Single().Attack);

        var snare = Board(CardIds.SpellSnare);
        var target = snare.State.Player(1).CreatureRow.Single();
        Spiel.Cast(snare, CardIds.SpellSnare, InvocationForm.Ardai);
        Spiel.Choose(snare, target.InstanceId);
        // Snare's Ardai form taps the target and keeps it tapped through its next untap.
        Assert.True(target.IsTapped && target.SkipsNextUntap);

        var seal = Board(CardIds.SpellSealOfSilence);
        var shard = seal.State.Player(1).ShardRow.Single();
        Spiel.Cast(seal, CardIds.SpellSealOfSilence, InvocationForm.Absolute);
        Spiel.Choose(seal, shard.InstanceId);
        // The Absolute form returns the chosen shard's card to player 1's hand.
        Assert.Contains(shard.Card, seal.State.Player(1).Hand);
    }
}
