using System.Linq;
using Averrunes.Cards;
using Averrunes.Engine.Actions;
using Averrunes.Engine.Rules;
using Averrunes.Engine.State;
using Xunit;

namespace Averrunes.Tests;

public class BorrowTests
{
    [Fact]
    public void BorrowedCardsPayTheSurchargeAndBelongToTheBorrowerOncePlayed()
    {
        var engine = Spiel.Begin(
            Spiel.Deck(CardIds.MasterRascal, CardIds.MindBreaker),
            Spiel.Deck(CardIds.MasterCaptainOfTheBorderlands, CardIds.ForestFox, CardIds.SpellBladeStorm, CardIds.PluckedChicken));
        var rascal = engine.State.Player(0);
        var captain = engine.State.Player(1);

        // Der Gedankenbrecher makes player 1 discard the fox, which der Lausbube borrows next turn.
        rascal.AvailableMana = 3;
        var breaker = Spiel.Play(engine, CardIds.MindBreaker);
        Spiel.Choose(engine, Spiel.InHand(engine, 1, CardIds.ForestFox).InstanceId);
        Spiel.NextMain(engine);
        Spiel.NextMain(engine);
        var foxCard = Spiel.InHand(engine, 0, CardIds.ForestFox);
        Assert.Contains(foxCard.InstanceId, rascal.BorrowedCardIds);

        rascal.AvailableMana = 2;
        var fox = Spiel.Play(engine, CardIds.ForestFox);
        Assert.Equal(0, rascal.AvailableMana);
        Assert.Same(rascal, engine.State.ControllerOf(fox));

        // The fox enters ready and hits for its own 1: it is in play for combat, and the
        // Hauptfrau's bonus of its former owner does not reach it.
        Spiel.Attack(engine, fox);
        Assert.Equal(19, captain.Life);

        // Player 1's Klingensturm kills it: it leaves the borrower's row for the borrower's graveyard.
        captain.AvailableMana = 3;
        Spiel.Play(engine, CardIds.PluckedChicken);
        Spiel.Cast(engine, CardIds.SpellBladeStorm, InvocationForm.Gu);
        Spiel.Choose(engine, fox.InstanceId);
        Assert.DoesNotContain(rascal.CreatureRow, c => c.InstanceId == fox.InstanceId);
        Assert.Contains(rascal.Graveyard, c => c.InstanceId == fox.InstanceId);

        // Next turn the spell is borrowed; casting it costs its Gu price plus one. With Hexerin's
        // surcharge on top, 3 Mana do not reach the enemy chicken.
        Spiel.NextMain(engine);
        rascal.AvailableMana = 3;
        Spiel.AddRune(captain, Rune.Hexerin);
        Spiel.Cast(engine, CardIds.SpellBladeStorm, InvocationForm.Gu);
        Assert.Equal(new[] { breaker.InstanceId }, ((ChooseDecision)engine.Pending!).Options);
        Spiel.Choose(engine, breaker.InstanceId);
        Assert.Equal(3, Spiel.Events(engine, GameEventKind.ManaSpent).Last().Amount);
        Assert.Equal(0, rascal.AvailableMana);

        // Cast, it is no longer borrowed and stays in the caster's graveyard.
        Spiel.NextMain(engine);
        Assert.Contains(rascal.Graveyard, c => c.CardId == CardIds.SpellBladeStorm);
        Assert.Empty(rascal.BorrowedCardIds);
    }
}
