/*
 * Tests that creature, shard, rune and master abilities fire when cards enter play, when shards
 * are placed, after spells and in the end phase, and that they change the board and the creature
 * stats. Most tests use Field to build a board where player 1 already has cards in play and player
 * 0 has mana to spare. Each test then plays cards in order and checks life, hand size, deck order,
 * card zones, the decisions the engine asks for, or values from StatsCalculator. Later steps often
 * depend on earlier ones, because every step changes the same engine state.
 */
using System.Linq;
using Averrunes.Cards;
using Averrunes.Engine;
using Averrunes.Engine.Actions;
using Averrunes.Engine.Effects;
using Averrunes.Engine.Rules;
using Averrunes.Engine.State;
using Xunit;

namespace Averrunes.Tests;

public class TriggerTests
{
    /// <summary>Player 1 plays its given creatures and shards in its first turn; then player 0's second main phase with 30 mana.</summary>
    private static GameEngine Field(string master, string[] mine, string enemyMaster, params string[] theirs)
    {
        var engine = Spiel.Begin(Spiel.Deck(master, mine), Spiel.Deck(enemyMaster, theirs));
        Spiel.NextMain(engine);
        // 30 mana lets player 1 pay for every card in theirs, so each play is accepted whatever it
        // costs.
        engine.State.Player(1).AvailableMana = 30;
        foreach (var id in theirs)
        {
            var card = Spiel.InHand(engine, 1, id);
            // Shards and creatures are put into play by different actions, so the card's
            // definition type decides which action to send.
            Spiel.Ok(engine, card.Definition is ShardDefinition
                ? new PlaceShardAction(1, card.InstanceId)
                : new PlayCreatureAction(1, card.InstanceId));
            Spiel.KiBisHauptphase(engine);
        }

        Spiel.NextMain(engine);
        engine.State.Player(0).AvailableMana = 30;
        return engine;
    }

    /// <summary>
    /// Single throws if player 1 has no such creature in play or has more than one, so a test never
    /// gets the wrong creature by mistake.
    /// </summary>
    private static CreatureInstance Enemy(GameEngine engine, string cardId) =>
        engine.State.Player(1).CreatureRow.Single(c => c.CardId == cardId);

    [Fact]
    public void EnterTriggersHealDrawAndTheHealersBonusAddsOne()
    {
        var engine = Field(CardIds.MasterHealerOfGruental,
            new[] { CardIds.VillageHealer, CardIds.ElvenSeer, CardIds.MasterOfScriptures, CardIds.QueenElara, CardIds.TheronTheKeeper },
            CardIds.MasterDruid);
        var me = engine.State.Player(0);
        me.Life = 5;
        engine.State.Player(1).Life = 10;
        var hand = me.Hand.Count;

        Spiel.Play(engine, CardIds.VillageHealer);
        // 5 to 8 is a gain of 3, which is the Village Healer's heal plus one from the healer's
        // bonus.
        Assert.Equal(8, me.Life);
        Spiel.Play(engine, CardIds.ElvenSeer);
        Spiel.Play(engine, CardIds.MasterOfScriptures);
        Spiel.Play(engine, CardIds.QueenElara);
        Assert.Equal(12, me.Life);
        Spiel.Play(engine, CardIds.TheronTheKeeper);

        // On the last play player 0 gains 6 and player 1 gains 5, so the heal reaches both
        // players.
        Assert.Equal(18, me.Life);
        Assert.Equal(15, engine.State.Player(1).Life);
        // Five cards left the hand, and the enter triggers drew 1 + 2 + 1 cards.
        Assert.Equal(hand - 5 + 1 + 2 + 1, me.Hand.Count);
    }

    [Fact]
    public void LookAtTopTriggersOrderTheDeckOrPutCardsUnder()
    {
        var engine = Spiel.Begin(
            Spiel.Deck(CardIds.MasterScholarOfTheWatchtower, CardIds.TravellingMerchant, CardIds.ShardOfInsight, CardIds.FieldScribe),
            Spiel.Deck(CardIds.MasterDruid));
        var me = engine.State.Player(0);
        me.AvailableMana = 5;
        // These references are taken before any play, so the asserts below follow the same card
        // objects as the deck is reordered.
        var first = me.Deck[0];
        var second = me.Deck[1];

        Spiel.Play(engine, CardIds.TravellingMerchant);
        var order = Assert.IsType<OrderCardsDecision>(engine.Pending);
        Assert.Equal(new[] { first.InstanceId, second.InstanceId }, order.CardIds);
        Assert.False(order.MayPutUnderDeck);
        // The first array is the new order from the top, and the empty second array puts no card
        // under the deck.
        Spiel.Ok(engine, new OrderCardsAction(0, new[] { second.InstanceId, first.InstanceId }, new int[0]));
        Assert.Equal(new[] { second, first }, me.Deck.Take(2));

        Spiel.Ok(engine, new PlaceShardAction(0, Spiel.InHand(engine, 0, CardIds.ShardOfInsight).InstanceId));
        Assert.True(((OrderCardsDecision)engine.Pending!).MayPutUnderDeck);
        // No card stays on top and the shown card goes under, so the card below it becomes the top
        // card.
        Spiel.Ok(engine, new OrderCardsAction(0, new int[0], new[] { second.InstanceId }));
        Assert.Same(first, me.Deck[0]);
        Assert.Same(second, me.Deck[^1]);
        // Moving a card under the deck leaves the count alone, so the deck is still 25: the
        // 30-card deck minus the five-card opening hand.
        Assert.Equal(30 - 5, me.Deck.Count);
    }

    [Fact]
    public void EnterTriggersReachTheEnemysCreaturesAndShards()
    {
        var engine = Field(CardIds.MasterScholarOfTheWatchtower,
            new[] { CardIds.BanMistress, CardIds.WatchtowerMagistra, CardIds.TheSilentHand, CardIds.RunawayGoat, CardIds.ArchScholarOfTheCouncil, CardIds.TheAshen, CardIds.BanMistress },
            CardIds.MasterDruid, CardIds.ForestFox, CardIds.ElvenRanger, CardIds.ShardOfTheSpring, CardIds.ShardOfLife);
        var me = engine.State.Player(0);
        var enemy = engine.State.Player(1);
        var fox = Enemy(engine, CardIds.ForestFox);
        var ranger = Enemy(engine, CardIds.ElvenRanger);
        var spring = enemy.ShardRow.Single(s => s.CardId == CardIds.ShardOfTheSpring);
        var life = enemy.ShardRow.Single(s => s.CardId == CardIds.ShardOfLife);

        Spiel.Play(engine, CardIds.BanMistress);
        Spiel.Choose(engine, ranger.InstanceId);
        // The -2 lasts until player 0's next turn begins, so the weakening covers the whole of
        // player 1's turn between.
        Assert.Equal(Lifetime.StartOfNextTurnOf(0), ranger.Modifiers.Single(m => m.Attack == -2).Lifetime);

        // Only creatures of cost less than 2 may be sent back.
        Spiel.Play(engine, CardIds.WatchtowerMagistra);
        // The Forest Fox is the only enemy creature offered, so the ranger is left out by the cost
        // rule.
        Assert.Equal(new[] { fox.InstanceId }, ((ChooseDecision)engine.Pending!).Options);
        Spiel.Choose(engine, fox.InstanceId);
        Assert.Contains(fox.Card, enemy.Hand);

        Spiel.Play(engine, CardIds.TheSilentHand);
        Spiel.Choose(engine, spring.InstanceId);
        Assert.Contains(spring, me.ShardRow);
        // The stolen shard sits in player 0's row and its controller changes to player 0.
        Assert.Equal(0, spring.ControllerIndex);

        Spiel.Play(engine, CardIds.RunawayGoat);
        Spiel.Choose(engine, life.InstanceId);
        Assert.Contains(life.Card, enemy.Graveyard);

        var hand = me.Hand.Count;
        Spiel.Play(engine, CardIds.ArchScholarOfTheCouncil);
        Spiel.Choose(engine, ranger.InstanceId);
        Assert.Empty(enemy.CreatureRow);
        // Playing the scholar takes it out of the hand, so a count equal to the earlier one means
        // one card came into the hand.
        Assert.Equal(hand, me.Hand.Count);

        // The sweep sends the stolen shard to its owner's graveyard.
        Spiel.Play(engine, CardIds.TheAshen);
        Assert.Empty(me.ShardRow);
        Assert.Contains(spring.Card, enemy.Graveyard);

        // With no enemy creature left the second Bannmeisterin fizzles.
        Spiel.Play(engine, CardIds.BanMistress);
        Assert.Equal(CardIds.BanMistress, Spiel.Events(engine, GameEventKind.TriggerFizzled).Single().CardId);
        // A fizzled trigger asks for no choice, and control goes back to the main phase.
        Assert.IsType<MainPhaseDecision>(engine.Pending);
    }

    [Fact]
    public void ShardAndEndPhaseTriggers()
    {
        var engine = Field(CardIds.MasterDruid,
            new[] { CardIds.AncientGroveGuardian, CardIds.PanickedRooster, CardIds.ShardOfTheSpring, CardIds.ShardOfWind, CardIds.HappyPiglet },
            CardIds.MasterDwarvenSmith, CardIds.PluckedChicken);
        var me = engine.State.Player(0);
        me.Life = 10;
        var chicken = Enemy(engine, CardIds.PluckedChicken);

        var guardian = Spiel.Play(engine, CardIds.AncientGroveGuardian);
        var rooster = Spiel.Play(engine, CardIds.PanickedRooster);
        Spiel.Ok(engine, new PlaceShardAction(0, Spiel.InHand(engine, 0, CardIds.ShardOfTheSpring).InstanceId));
        Assert.Equal(12, me.Life);

        Spiel.Ok(engine, new PlaceShardAction(0, Spiel.InHand(engine, 0, CardIds.ShardOfWind).InstanceId));
        // Both of player 0's creatures are offered and the enemy chicken is not, so the Shard of
        // Wind picks only from the player's own creatures.
        Assert.Equal(new[] { guardian.InstanceId, rooster.InstanceId }, ((ChooseDecision)engine.Pending!).Options);
        Spiel.Choose(engine, guardian.InstanceId);
        Assert.True(guardian.IsReady);

        // End phase: the Hainwächter heals 2, the rooster runs back to the hand.
        Spiel.Ok(engine, new EndMainPhaseAction(0));
        // Player 0 declares no attackers, so nothing fights before the end phase and the checks
        // see only the end-phase triggers.
        Spiel.Ok(engine, new DeclareAttackersAction(0, new int[0]));
        Assert.Equal(14, me.Life);
        Assert.Contains(rooster.Card, me.Hand);
        Assert.DoesNotContain(rooster, me.CreatureRow);
        // The chicken stays in player 1's row, so the rooster's effect moves only the rooster.
        Assert.Contains(chicken, engine.State.Player(1).CreatureRow);
    }

    [Fact]
    public void KaelenAndHexerinShardsBuffWeakenShieldAndStrengthen()
    {
        var engine = Field(CardIds.MasterDwarvenSmith,
            new[] { CardIds.ShardOfTheWarrior, CardIds.ShardOfTheOath, CardIds.ShardOfWill, CardIds.ShardOfStrength, CardIds.YoungWarBoar },
            CardIds.MasterDruid, CardIds.PackMother);
        var mother = Enemy(engine, CardIds.PackMother);
        var boar = Spiel.Play(engine, CardIds.YoungWarBoar);
        // These local helpers look the card up and compute the stats again at each call, so every
        // assert sees the current state.
        int Shard(string id) => Spiel.InHand(engine, 0, id).InstanceId;
        CreatureStats Stats(CreatureInstance c) => StatsCalculator.Compute(engine.State, c);

        Spiel.Ok(engine, new PlaceShardAction(0, Shard(CardIds.ShardOfTheWarrior)));
        Spiel.Choose(engine, mother.InstanceId);
        Spiel.Ok(engine, new PlaceShardAction(0, Shard(CardIds.ShardOfTheOath)));
        Spiel.Choose(engine, mother.InstanceId);
        // 3/4, +1 from die Druidin for an animal, +1/+1 from the warrior, -1 from the oath.
        Assert.Equal((3, 6), (Stats(mother).Attack, Stats(mother).Health));

        // The third argument places the shard on the boar, which is its target.
        Spiel.Ok(engine, new PlaceShardAction(0, Shard(CardIds.ShardOfStrength), boar.InstanceId));
        Spiel.Ok(engine, new PlaceShardAction(0, Shard(CardIds.ShardOfWill), boar.InstanceId));
        Assert.Equal((2, 2), (Stats(boar).Attack, Stats(boar).Health));
        Assert.True(StatsCalculator.IsProtectedFromOpponentSpells(engine.State, boar));

        // In player 1's turn the warrior's round is over and the oath's -1 lasts; the willens
        // shard hides the boar from player 1's spells.
        Spiel.NextMain(engine);
        // The warrior's +1/+1 has ended, so (3, 6) drops to (2, 5).
        Assert.Equal((2, 5), (Stats(mother).Attack, Stats(mother).Health));
        // This context acts as player 1 casting Spell Snare, and it checks targets from that
        // player's side.
        var enemyEffect = new EffectContext(engine.State, new NoShuffler(), 1, CardIds.SpellSnare);
        // The boar is player 0's only creature, so an empty list shows that the Shard of Will
        // hides it from player 1's spells.
        Assert.Empty(enemyEffect.TargetableEnemyCreatures());
        Assert.Contains(mother.InstanceId, enemyEffect.OwnCreatures());
    }

    [Fact]
    public void AurasRunesAndMastersInTheStats()
    {
        var engine = Field(CardIds.MasterKnightOfValandor,
            new[] { CardIds.KingLeoric, CardIds.BorderlandCaptain, CardIds.YoungWarBoar, CardIds.BannerCaptain, CardIds.WarDrummer },
            CardIds.MasterElvenPreserver, CardIds.ElvenMessenger, CardIds.ElvenRanger, CardIds.AncientGroveWarden, CardIds.ElvenScholar);
        CreatureStats Stats(CreatureInstance c) => StatsCalculator.Compute(engine.State, c);
        var me = engine.State.Player(0);

        var boar = Spiel.Play(engine, CardIds.YoungWarBoar);
        var banner = Spiel.Play(engine, CardIds.BannerCaptain);
        Assert.Equal((1, 2), (Stats(boar).Attack, Stats(boar).Health));
        Assert.Equal(2, Stats(banner).Attack);

        Spiel.Play(engine, CardIds.KingLeoric);
        Spiel.Play(engine, CardIds.BorderlandCaptain);
        // Leoric gives persons +1/+1, the Hauptmann +0/+1; three allies give the banner +2.
        Assert.Equal((2 + 1 + 2, 3 + 1 + 1), (Stats(banner).Attack, Stats(banner).Health));
        // The boar is left at (1, 2), so neither bonus reaches it.
        Assert.Equal((1, 2), (Stats(boar).Attack, Stats(boar).Health));

        // The Kaelen rune gives +1 attack, and the boar +1 more with any rune.
        Spiel.AddRune(me, Rune.Kaelen);
        // The boar's attack goes from 1 to 3: +1 from the Kaelen rune and +1 more from its own
        // rune bonus.
        Assert.Equal(3, Stats(boar).Attack);

        // Der Ritter von Valandor: an attacking person gets +1.
        banner.IsAttacking = true;
        // The rune raises the banner from 5 to 6, and attacking adds 1 to reach 7.
        Assert.Equal(7, Stats(banner).Attack);
        // The flag is cleared so that the attack bonus does not change the asserts that come
        // after.
        banner.IsAttacking = false;

        // Der Kriegstrommler: the others +1 attack for the round.
        Spiel.Play(engine, CardIds.WarDrummer);
        Assert.Equal(4, Stats(boar).Attack);
        Spiel.NextMain(engine);
        // Once player 1's turn begins the drummer's round bonus is gone, and the boar is back at
        // 3.
        Assert.Equal(3, Stats(boar).Attack);

        // Die Elben-Bewahrerin: elves of attack 2 or less are unblockable; with the Waldhüter all
        // other elves are.
        var messenger = Enemy(engine, CardIds.ElvenMessenger);
        var warden = Enemy(engine, CardIds.AncientGroveWarden);
        Assert.True(Stats(messenger).Has(Keywords.Unblockable));
        Assert.True(Stats(Enemy(engine, CardIds.ElvenScholar)).Has(Keywords.Unblockable));
        Assert.False(Stats(warden).Has(Keywords.Unblockable));
    }

    [Fact]
    public void RuneMastersActAfterSpellsAndOnCheapCreatures()
    {
        var blade = Spiel.Begin(Spiel.Deck(CardIds.MasterRunebladeMaster, CardIds.YoungWarBoar, CardIds.SpellMindFlash), Spiel.Deck(CardIds.MasterDruid));
        blade.State.Player(0).AvailableMana = 5;
        var boar = Spiel.Play(blade, CardIds.YoungWarBoar);
        Spiel.Cast(blade, CardIds.SpellMindFlash, InvocationForm.Gu);
        // The spell's Gu form leads to a choice whose source is the Runeblade Master, so the
        // master's ability runs after the spell.
        var pick = Assert.IsType<ChooseDecision>(blade.Pending);
        Assert.Equal(CardIds.MasterRunebladeMaster, pick.SourceCardId);
        Spiel.Choose(blade, boar.InstanceId);
        // The chosen boar goes from attack 1 to attack 2.
        Assert.Equal(2, StatsCalculator.Compute(blade.State, boar).Attack);

        // Die Gelehrte des Wahrturms looks at the top card after the first Gu form of a turn only.
        var scholar = Spiel.Begin(Spiel.Deck(CardIds.MasterScholarOfTheWatchtower, CardIds.SpellMindFlash, CardIds.SpellMindFlash), Spiel.Deck(CardIds.MasterDruid));
        scholar.State.Player(0).AvailableMana = 5;
        for (var cast = 0; cast < 2; cast++)
        {
            Spiel.Cast(scholar, CardIds.SpellMindFlash, InvocationForm.Gu);
            Spiel.KiBisHauptphase(scholar);
        }

        // The spell is cast twice in one turn, but only one deck look comes from the scholar.
        Assert.Single(Spiel.Events(scholar, GameEventKind.DeckLookedAt), e => e.CardId == CardIds.MasterScholarOfTheWatchtower);

        // Die Hauptfrau der Grenzlande: +1 attack for creatures of cost 1 or 2.
        var captain = Spiel.Begin(Spiel.Deck(CardIds.MasterCaptainOfTheBorderlands, CardIds.WarDrummer, CardIds.BladeDancer), Spiel.Deck(CardIds.MasterDruid));
        captain.State.Player(0).AvailableMana = 5;
        var drummer = Spiel.Play(captain, CardIds.WarDrummer);
        var dancer = Spiel.Play(captain, CardIds.BladeDancer);
        // Both creatures reach attack 3 together with the master's +1, so the cost 1 or 2 rule
        // takes in each of them.
        Assert.Equal(3, StatsCalculator.Compute(captain.State, drummer).Attack);
        Assert.Equal(3, StatsCalculator.Compute(captain.State, dancer).Attack);
    }
}
