/*
 * Checks the actions of the active player's main phase: playing creatures, placing or attaching
 * shards, laying mana stones, forging a high rune from three shards, and masters that lower these
 * costs. Hands are known because NoShuffler deals the deck list in order, and mana is often set
 * directly on the player. Spiel.Refused asserts that a wrong action returns the named error key
 * and leaves the open decision unchanged. Spiel.Ok then applies the valid action, and the test
 * reads mana, rows and events.
 */
using System.Linq;
using Averrunes.Cards;
using Averrunes.Engine.Actions;
using Averrunes.Engine.Rules;
using Averrunes.Engine.State;
using Xunit;

namespace Averrunes.Tests;

public class MainPhaseTests
{
    [Fact]
    public void PlayingACreaturePaysItAndItEntersTappedUnlessReady()
    {
        var engine = Spiel.Begin(
            Spiel.Deck(CardIds.MasterDruid, CardIds.VillageHealer, CardIds.ForestFox, CardIds.ShardOfWind, CardIds.SpellBarkskin, CardIds.PackMother),
            Spiel.Deck(CardIds.MasterDruid));
        var player = engine.State.Player(0);
        // Actions take instance ids, not card ids, so this resolves the first copy of a card in
        // player 0's hand.
        int Id(string cardId) => Spiel.InHand(engine, 0, cardId).InstanceId;

        // 999 matches no instance in the hand, so the lookup fails before any cost check.
        Spiel.Refused(engine, new PlayCreatureAction(0, 999), "error.cardNotInHand");
        Spiel.Refused(engine, new PlayCreatureAction(0, Id(CardIds.ShardOfWind)), "error.notACreature");
        // The healer costs more than the starting mana, while the fox below costs exactly all of
        // it.
        Spiel.Refused(engine, new PlayCreatureAction(0, Id(CardIds.VillageHealer)), "error.notEnoughMana");
        Spiel.Refused(engine, new CastSpellAction(0, Id(CardIds.ForestFox), InvocationForm.Gu), "error.notASpell");
        // The open question is the main-phase decision, so a ChooseAction answers the wrong kind
        // of question.
        Spiel.Refused(engine, new ChooseAction(0, new[] { 1 }), "error.notAMainPhaseAction");

        var fox = Spiel.Play(engine, CardIds.ForestFox);
        Assert.Equal(0, player.AvailableMana);
        Assert.True(fox.IsReady);

        // Mana is set by hand to 6, enough for the healer and the pack mother together; both are
        // paid from it and it ends at 0.
        player.AvailableMana = 6;
        var healer = Spiel.Play(engine, CardIds.VillageHealer);
        // Without the Eile rune a creature enters tapped and summoning-sick.
        Assert.True(healer.IsTapped && healer.HasSummoningSickness);

        // With the Eile rune every creature enters ready.
        Spiel.AddRune(player, Rune.Eile);
        Assert.True(Spiel.Play(engine, CardIds.PackMother).IsReady);
        Assert.Equal(0, player.AvailableMana);
        // Each of the three creatures played raised one CreatureEntered event.
        Assert.Equal(3, Spiel.Events(engine, GameEventKind.CreatureEntered).Count());
    }

    [Fact]
    public void ShardsArePlacedOrAttachedToOwnCreatures()
    {
        var engine = Spiel.Begin(
            Spiel.Deck(CardIds.MasterDruid, CardIds.ShardOfLife, CardIds.ShardOfTheSpring, CardIds.ShardOfLife, CardIds.ForestFox),
            Spiel.Deck(CardIds.MasterDruid, CardIds.PluckedChicken));
        // Hands the turn to player 1, who plays the chicken as a foreign target, and the next
        // NextMain returns to player 0.
        Spiel.NextMain(engine);
        engine.State.Player(1).AvailableMana = 1;
        var enemy = Spiel.Play(engine, CardIds.PluckedChicken);
        Spiel.NextMain(engine);
        var player = engine.State.Player(0);
        player.AvailableMana = 10;
        var fox = Spiel.Play(engine, CardIds.ForestFox);
        // There are two Shards of Life in hand; this takes the first copy, and the second is used
        // at the end of the test.
        var life = player.Hand.First(c => c.CardId == CardIds.ShardOfLife).InstanceId;
        var spring = Spiel.InHand(engine, 0, CardIds.ShardOfTheSpring).InstanceId;

        // The fox is already in play, so its id is no longer a hand card.
        Spiel.Refused(engine, new PlaceShardAction(0, fox.InstanceId), "error.cardNotInHand");
        // The Shard of the Spring cannot be attached at all, whatever the target.
        Spiel.Refused(engine, new PlaceShardAction(0, Spiel.InHand(engine, 0, CardIds.ShardOfTheSpring).InstanceId, fox.InstanceId), "error.shard.notAttachable");
        // Attaching is limited to the owner's own creatures; the chicken belongs to player 1.
        Spiel.Refused(engine, new PlaceShardAction(0, life, enemy.InstanceId), "error.shard.attachTargetNotYours");
        Spiel.Ok(engine, new PlaceShardAction(0, life, fox.InstanceId));

        var shard = player.FindShard(life)!;
        Assert.Equal(fox.InstanceId, shard.AttachedToCreatureId);
        // 1, +2 from the shard, +1 from die Druidin for an animal.
        Assert.Equal(4, StatsCalculator.Compute(engine.State, fox).Health);
        // From 10 mana, the fox and the attached shard together took 3.
        Assert.Equal(7, player.AvailableMana);

        // Without a target id the shard is placed in the row unattached.
        Spiel.Ok(engine, new PlaceShardAction(0, spring));
        Assert.Null(player.FindShard(spring)!.AttachedToCreatureId);
        player.AvailableMana = 1;
        // With 1 mana the second Shard of Life is unaffordable.
        Spiel.Refused(engine, new PlaceShardAction(0, Spiel.InHand(engine, 0, CardIds.ShardOfLife).InstanceId), "error.notEnoughMana");
    }

    [Fact]
    public void OneManaStoneATurnAndThreeAtMost()
    {
        var engine = Spiel.Begin(
            Spiel.Deck(CardIds.MasterDruid, CardIds.ShardOfWind, CardIds.ShardOfWind, CardIds.ShardOfLife, CardIds.ShardOfLife, CardIds.ForestFox),
            Spiel.Deck(CardIds.MasterDruid));
        var player = engine.State.Player(0);
        // Returns the first shard still in hand, so after each stone is laid the next call finds
        // the next shard.
        int Shard() => player.Hand.First(c => c.Definition is ShardDefinition).InstanceId;

        // Only shard cards can be laid as mana stones.
        Spiel.Refused(engine, new LayManaStoneAction(0, Spiel.InHand(engine, 0, CardIds.ForestFox).InstanceId), "error.manaStone.notAShard");
        Spiel.Ok(engine, new LayManaStoneAction(0, Shard()));
        // A second stone in the same turn is refused even though a shard is still in hand.
        Spiel.Refused(engine, new LayManaStoneAction(0, Shard()), "error.manaStone.alreadyLaidThisTurn");
        Assert.Equal(2, player.TotalManaMax);
        Assert.Equal(1, player.AvailableMana);

        // Each pair of NextMain calls returns to player 0's next main phase, where one more stone
        // is laid; two rounds bring the count to three.
        for (var turn = 0; turn < 2; turn++)
        {
            Spiel.NextMain(engine);
            Spiel.NextMain(engine);
            Spiel.Ok(engine, new LayManaStoneAction(0, Shard()));
        }

        Spiel.NextMain(engine);
        Spiel.NextMain(engine);
        Assert.Equal(3, player.ManaStoneCount);
        Assert.Equal(7, player.AvailableMana);
        // A fourth stone is refused once three are laid, even in a new turn.
        Spiel.Refused(engine, new LayManaStoneAction(0, Shard()), "error.manaStone.limitReached");
    }

    [Fact]
    public void ThreeShardsOfARuneForgeItsHighRune()
    {
        var engine = Spiel.Begin(
            Spiel.Deck(CardIds.MasterDruid, CardIds.ShardOfWind, CardIds.ShardOfWind, CardIds.ShardOfTheGust, CardIds.ShardOfLife),
            Spiel.Deck(CardIds.MasterDruid));
        var player = engine.State.Player(0);
        // Ten mana is enough to place all four shards in turn.
        player.AvailableMana = 10;
        // ToList snapshots the shards first, because each placement removes a card from the hand
        // being iterated.
        foreach (var card in player.Hand.Where(c => c.Definition is ShardDefinition).ToList())
        {
            Spiel.Ok(engine, new PlaceShardAction(0, card.InstanceId));
        }

        // The two Shards of Wind and the Shard of the Gust are the three Eile shards; the Shard of
        // Life is Vitality.
        var wind = player.ShardRow.Where(s => s.Definition.Rune == Rune.Eile).Select(s => s.InstanceId).ToList();
        var life = player.ShardRow.Single(s => s.Definition.Rune == Rune.Vitality).InstanceId;
        Assert.Equal(new[] { Rune.Eile }, MainPhaseRules.ForgeableRunes(player));
        // Lets the AI answer any question the placements left open, so the main-phase decision is
        // current again.
        Spiel.KiBisHauptphase(engine);
        // Each refusal breaks one forge rule in turn: two shards, a repeated id, a shard of
        // another rune, an id not in the row.
        Spiel.Refused(engine, new ForgeAction(0, Rune.Eile, wind.Take(2).ToList()), "error.forge.needThreeShards");
        Spiel.Refused(engine, new ForgeAction(0, Rune.Eile, new[] { wind[0], wind[0], wind[1] }), "error.forge.duplicateShard");
        Spiel.Refused(engine, new ForgeAction(0, Rune.Eile, new[] { wind[0], wind[1], life }), "error.forge.wrongRune");
        Spiel.Refused(engine, new ForgeAction(0, Rune.Eile, new[] { wind[0], wind[1], 999 }), "error.forge.shardNotYours");
        // Mana is saved, lowered to 1 to force the cost refusal, and restored for the real forge.
        var mana = player.AvailableMana;
        player.AvailableMana = 1;
        Spiel.Refused(engine, new ForgeAction(0, Rune.Eile, wind), "error.notEnoughMana");
        player.AvailableMana = mana;

        Spiel.Ok(engine, new ForgeAction(0, Rune.Eile, wind));
        // Forging the Eile rune costs 2 here.
        Assert.Equal(mana - 2, player.AvailableMana);
        Assert.Equal(Rune.Eile, player.RuneArea.Single().Rune);
        // The three consumed shards go to the graveyard, and the Vitality shard stays in the row.
        Assert.Equal(3, player.Graveyard.Count);
        Assert.Equal(life, player.ShardRow.Single().InstanceId);
        Assert.Equal(CardIds.HighRuneOfAgility, Spiel.Events(engine, GameEventKind.RuneForged).Single().CardId);
        // The wind ids now lie in the graveyard, yet the error reported is runeAlreadyActive.
        Spiel.Refused(engine, new ForgeAction(0, Rune.Eile, wind), "error.forge.runeAlreadyActive");
    }

    [Fact]
    public void MastersMakeForgingAndShardsOfTheirRunesCheaper()
    {
        var engine = Spiel.Begin(
            Spiel.Deck(CardIds.MasterDwarvenSmith, CardIds.ShardOfStrength, CardIds.ShardOfStrength, CardIds.ShardOfTheWarrior),
            Spiel.Deck(CardIds.MasterAgentOfTheSilentHand, CardIds.ShardOfWind, CardIds.ShardOfTheOath));
        var smith = engine.State.Player(0);
        // The smith forges his own Kaelen rune for 0, while another rune keeps the cost of 2.
        Assert.Equal(0, MainPhaseRules.ForgeCost(smith, Rune.Kaelen));
        Assert.Equal(2, MainPhaseRules.ForgeCost(smith, Rune.Vier));

        // Four mana pays for all three shard placements, and the forge itself is free, so the
        // player ends at 0.
        smith.AvailableMana = 4;
        foreach (var card in smith.Hand.Where(c => c.Definition is ShardDefinition).ToList())
        {
            Spiel.Ok(engine, new PlaceShardAction(0, card.InstanceId));
            // Any question raised by a placement is answered by the AI before the next placement.
            Spiel.KiBisHauptphase(engine);
        }

        Spiel.Ok(engine, new ForgeAction(0, Rune.Kaelen, smith.ShardRow.Select(s => s.InstanceId).ToList()));
        Assert.Equal(0, smith.AvailableMana);
        Assert.True(smith.HasActiveRune(Rune.Kaelen));

        // Der Agent der Stillen Hand places shards of his runes one mana cheaper, never below 0.
        Spiel.NextMain(engine);
        var agent = engine.State.Player(1);
        agent.AvailableMana = 1;
        Spiel.Ok(engine, new PlaceShardAction(1, Spiel.InHand(engine, 1, CardIds.ShardOfWind).InstanceId));
        Spiel.KiBisHauptphase(engine);
        Spiel.Ok(engine, new PlaceShardAction(1, Spiel.InHand(engine, 1, CardIds.ShardOfTheOath).InstanceId));
        Spiel.KiBisHauptphase(engine);
        Assert.Equal(0, agent.AvailableMana);
    }
}
