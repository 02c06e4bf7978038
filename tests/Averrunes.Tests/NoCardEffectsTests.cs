/*
 * Runs a game with NoCardEffects to show the base rules work with every card hook empty. Creatures
 * and shards are still paid for and enter, but no heal, trigger or surcharge happens.
 */
using Averrunes.Cards;
using Averrunes.Engine.Actions;
using Averrunes.Engine.Effects;
using Averrunes.Engine.Rules;
using Averrunes.Engine.State;
using Xunit;

namespace Averrunes.Tests;

public class NoCardEffectsTests
{
    [Fact]
    public void TheRulesRunWithoutCardText()
    {
        var engine = Spiel.Begin(
            Spiel.Deck(CardIds.MasterDruid, CardIds.VillageHealer, CardIds.PanickedRooster, CardIds.ShardOfTheSpring),
            Spiel.Deck(CardIds.MasterKeeper, CardIds.SpellCompulsion),
            NoCardEffects.Instance);
        var me = engine.State.Player(0);
        // Life is lowered to 10 so that any heal on entry would be visible.
        me.Life = 10;
        me.AvailableMana = 4;

        Spiel.Play(engine, CardIds.VillageHealer);
        var rooster = Spiel.Play(engine, CardIds.PanickedRooster);
        Spiel.Ok(engine, new PlaceShardAction(0, Spiel.InHand(engine, 0, CardIds.ShardOfTheSpring).InstanceId));
        // No heal took place and the 4 mana was spent in full.
        Assert.Equal(10, me.Life);
        Assert.Equal(0, me.AvailableMana);
        Assert.True(rooster.IsReady);

        // The rooster's end phase trigger does not run; a spell costs its printed form alone.
        Spiel.NextMain(engine);
        // The rooster is still in the row after the end phase.
        Assert.Contains(rooster, me.CreatureRow);
        Spiel.AddRune(me, Rune.Hexerin);
        var zwang = Spiel.Cards.Get<SpellDefinition>(CardIds.SpellCompulsion);
        // Player 0 holds Hexerin, so for player 1's Gu Compulsion the hooked effects add 1 to the
        // plain 2.
        Assert.Equal(2, NoCardEffects.Instance.MinimumSpellCost(engine.State, engine.State.Player(1), zwang, InvocationForm.Gu));
        Assert.Equal(3, CardEffects.Instance.MinimumSpellCost(engine.State, engine.State.Player(1), zwang, InvocationForm.Gu));
        // One NextMain has moved the round counter to 2.
        Assert.Equal(2, engine.State.RoundCounter);
    }
}
