/*
 * Runs combats through the engine and judges them by creature rows, life totals, tapped flags and
 * logged events. Each test starts two small decks with Spiel.Begin and sets AvailableMana directly
 * instead of paying through turns. Spiel.NextMain passes play to the next main phase, so creatures
 * are played in alternating turns. The four tests cover block validation with first strike and
 * unblockable damage, trample past a first-striking blocker, untapping and drawing after a hit,
 * and which creatures may attack.
 */
using System.Linq;
using Averrunes.Cards;
using Averrunes.Engine.Actions;
using Averrunes.Engine.Rules;
using Averrunes.Engine.State;
using Xunit;

namespace Averrunes.Tests;

public class CombatTests
{
    [Fact]
    public void BlocksFirstStrikeSimultaneousAndUnblockableDamage()
    {
        var engine = Spiel.Begin(
            Spiel.Deck(CardIds.MasterAgentOfTheSilentHand, CardIds.BladeDancer, CardIds.ElvenRanger, CardIds.ShadowStalker),
            Spiel.Deck(CardIds.MasterKnightOfValandor, CardIds.YoungWarBoar, CardIds.WarDrummer, CardIds.PluckedChicken));
        var agent = engine.State.Player(0);
        var knight = engine.State.Player(1);
        // Both players get an Eile high rune before any card is played.
        Spiel.AddRune(agent, Rune.Eile);
        Spiel.AddRune(knight, Rune.Eile);
        Spiel.NextMain(engine);
        knight.AvailableMana = 3;
        var boar = Spiel.Play(engine, CardIds.YoungWarBoar);
        var drummer = Spiel.Play(engine, CardIds.WarDrummer);
        Spiel.NextMain(engine);
        agent.AvailableMana = 8;
        var dancer = Spiel.Play(engine, CardIds.BladeDancer);
        var ranger = Spiel.Play(engine, CardIds.ElvenRanger);
        var stalker = Spiel.Play(engine, CardIds.ShadowStalker);
        Spiel.Attack(engine, dancer, ranger, stalker);

        var decision = Assert.IsType<DeclareBlockersDecision>(engine.Pending);
        // The stalker is missing from the blockable attackers, and the order follows the order of
        // the attack.
        Assert.Equal(new[] { dancer.InstanceId, ranger.InstanceId }, decision.BlockableAttackerIds);
        Assert.Equal(new[] { boar.InstanceId, drummer.InstanceId }, decision.EligibleBlockerIds);
        BlockAssignment Block(CreatureInstance attacker, CreatureInstance blocker) => new(attacker.InstanceId, blocker.InstanceId);
        // Player 1 is the defender, so every block answer here is submitted in that player's name.
        DeclareBlockersAction Blocks(params BlockAssignment[] blocks) => new(1, blocks);

        Spiel.Refused(engine, new DeclareAttackersAction(1, new int[0]), "error.expectedBlockers");
        Spiel.Refused(engine, Blocks(Block(stalker, boar)), "error.block.attackerUnblockable");
        Spiel.Refused(engine, Blocks(Block(boar, drummer)), "error.block.notAnAttacker");
        Spiel.Refused(engine, Blocks(Block(dancer, ranger)), "error.block.notYourCreature");
        Spiel.Refused(engine, Blocks(Block(dancer, boar), Block(dancer, drummer)), "error.block.attackerBlockedTwice");
        Spiel.Refused(engine, Blocks(Block(dancer, boar), Block(ranger, boar)), "error.block.blockerUsedTwice");
        // Tapped only for this one check; it is untapped again so that the valid answer below may
        // use the drummer.
        drummer.IsTapped = true;
        Spiel.Refused(engine, Blocks(Block(dancer, drummer)), "error.block.blockerTapped");
        drummer.IsTapped = false;

        // The valid answer: dancer against drummer, ranger against boar, and the stalker left
        // unblocked.
        Spiel.Ok(engine, Blocks(Block(dancer, drummer), Block(ranger, boar)));

        // The first striker kills the drummer unharmed; ranger and boar kill each other at once;
        // the unblockable stalker hits the player.
        Assert.Contains(dancer, agent.CreatureRow);
        Assert.DoesNotContain(Spiel.Events(engine, GameEventKind.CreatureDamaged), e => e.InstanceId == dancer.InstanceId);
        Assert.DoesNotContain(ranger, agent.CreatureRow);
        Assert.Empty(knight.CreatureRow);
        // Knight's life falls to 18, matching the single CombatDamageDealt event of 2; Single also
        // proves that no blocked attacker dealt damage to the player.
        Assert.Equal(18, knight.Life);
        Assert.Equal(2, Spiel.Events(engine, GameEventKind.CombatDamageDealt).Single().Amount);
    }

    [Fact]
    public void TrampleSendsTheExcessPastAFirstStrikingBlocker()
    {
        var engine = Spiel.Begin(
            Spiel.Deck(CardIds.MasterDruid, CardIds.BladeDancer),
            Spiel.Deck(CardIds.MasterDwarvenSmith, CardIds.OldCaveBear));
        var druid = engine.State.Player(0);
        var smith = engine.State.Player(1);
        Spiel.AddRune(druid, Rune.Eile);
        Spiel.AddRune(smith, Rune.Eile);
        druid.AvailableMana = 3;
        var dancer = Spiel.Play(engine, CardIds.BladeDancer);
        Spiel.NextMain(engine);
        smith.AvailableMana = 5;
        var bear = Spiel.Play(engine, CardIds.OldCaveBear);
        Spiel.Attack(engine, bear);
        // Player 0 answers the block here, as the defender in the smith's turn.
        Spiel.Ok(engine, new DeclareBlockersAction(0, new[] { new BlockAssignment(bear.InstanceId, dancer.InstanceId) }));

        // The dancer strikes first for 3; the bear then assigns lethal 2 and tramples 2 over.
        Assert.DoesNotContain(dancer, druid.CreatureRow);
        Assert.Contains(bear, smith.CreatureRow);
        Assert.Equal(18, druid.Life);
        Assert.Equal(new[] { 3, 2 }, Spiel.Events(engine, GameEventKind.CreatureDamaged).Select(e => e.Amount));
        // The bear took 3 from the dancer yet survives and shows no damage once combat is over.
        Assert.Equal(0, bear.Damage);
    }

    [Fact]
    public void SecondWindUntapsAndTheSpiritShardDrawsAfterAHit()
    {
        var engine = Spiel.Begin(
            Spiel.Deck(CardIds.MasterElvenPreserver, CardIds.ForestFox, CardIds.ShardOfTheSpirit, CardIds.SpellSecondWind),
            Spiel.Deck(CardIds.MasterDruid));
        var player = engine.State.Player(0);
        player.AvailableMana = 4;
        var fox = Spiel.Play(engine, CardIds.ForestFox);
        // The shard is placed onto the fox by its instance id, in player 0's name.
        Spiel.Ok(engine, new PlaceShardAction(0, Spiel.InHand(engine, 0, CardIds.ShardOfTheSpirit).InstanceId, fox.InstanceId));
        Spiel.Cast(engine, CardIds.SpellSecondWind, InvocationForm.Gu);
        Spiel.Choose(engine, fox.InstanceId);
        var hand = player.Hand.Count;
        Spiel.Attack(engine, fox);

        Assert.Equal(19, engine.State.Player(1).Life);
        // The fox attacked, yet it is untapped after combat.
        Assert.False(fox.IsTapped);
        Assert.Equal(hand + 1, player.Hand.Count);
        Assert.Equal(CardIds.ShardOfTheSpirit, Spiel.Events(engine, GameEventKind.CardDrawn).Last(e => e.PlayerIndex == 0).Detail);
    }

    [Fact]
    public void EligibilityLeavesOutSickNeverAttackingAndOathBoundCreatures()
    {
        var engine = Spiel.Begin(
            Spiel.Deck(CardIds.MasterKeeper, CardIds.StubbornSheep, CardIds.PluckedChicken, CardIds.HappyPiglet),
            Spiel.Deck(CardIds.MasterDruid));
        var player = engine.State.Player(0);
        player.AvailableMana = 4;
        var sheep = Spiel.Play(engine, CardIds.StubbornSheep);
        var chicken = Spiel.Play(engine, CardIds.PluckedChicken);
        Spiel.Ok(engine, new EndMainPhaseAction(0));
        // Ending player 0's main phase leads directly to player 1's main phase, with no attack
        // decision in between, as both new creatures cannot attack yet.
        Assert.Equal(1, ((MainPhaseDecision)engine.Pending!).PlayerIndex);

        Spiel.NextMain(engine);
        // Set by hand in player 0's own main phase, so it bars the chicken for this turn.
        chicken.CannotAttackNextControllerTurn = true;
        player.AvailableMana = 1;
        var piglet = Spiel.Play(engine, CardIds.HappyPiglet);
        // None of the three qualifies: the sheep by its kind, the chicken by the mark, the piglet
        // by summoning sickness.
        Assert.Empty(CombatRules.EligibleAttackers(engine.State, player));
        // The sheep is left out without being tapped.
        Assert.False(sheep.IsTapped);
        Assert.True(piglet.HasSummoningSickness);

        // The mark is cleared in the controller's own clean-up.
        Spiel.NextMain(engine);
        Assert.False(chicken.CannotAttackNextControllerTurn);
    }
}
