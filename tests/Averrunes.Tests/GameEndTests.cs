/*
 * Exercises four ways a game ends: combat damage taking life to zero, drawing from an empty deck,
 * the sixth sign from nourishing three runes, and conceding. Each test starts through Spiel.Begin,
 * so the decks are unshuffled and the game waits at player 0's first main phase. The tests then
 * shorten the way to the end by editing life, deck or runes directly on the state. Each one checks
 * the winner index and end reason, and some also check that the engine stops taking answers.
 */
using System.Linq;
using Averrunes.Cards;
using Averrunes.Engine;
using Averrunes.Engine.Actions;
using Averrunes.Engine.Rules;
using Averrunes.Engine.State;
using Xunit;

namespace Averrunes.Tests;

public class GameEndTests
{
    [Fact]
    public void CombatDamageToZeroLifeEndsTheGame()
    {
        var engine = Spiel.Begin(Spiel.Deck(CardIds.MasterDruid, CardIds.ForestFox), Spiel.Deck(CardIds.MasterDruid));
        // One point of life is left, so the fox's single unblocked attack in the next line decides
        // the game.
        engine.State.Player(1).Life = 1;
        var fox = Spiel.Play(engine, CardIds.ForestFox);
        Spiel.Attack(engine, fox);

        Assert.True(engine.IsOver);
        // Once the game has ended, no decision stays open for anyone to answer.
        Assert.Null(engine.Pending);
        Assert.Equal(0, engine.State.WinnerIndex);
        Assert.Equal(EndReason.LifeDepleted, engine.State.EndReason);
        Assert.Equal(Phase.Finished, engine.State.Phase);
        Assert.Equal("LifeDepleted", engine.State.Events.Last().Detail);
        // A finished game refuses submissions with error.gameOver instead of applying them.
        Assert.Equal("error.gameOver", engine.Submit(new EndMainPhaseAction(0)).ErrorKey);
    }

    [Fact]
    public void DrawingFromAnEmptyDeckLoses()
    {
        var engine = Spiel.Begin(Spiel.Deck(CardIds.MasterDruid), Spiel.Deck(CardIds.MasterDruid));
        // With player 1's deck empty, passing the turn makes player 1's draw fail, and that loss
        // is reported as Exhaustion.
        engine.State.Player(1).Deck.Clear();
        Spiel.Ok(engine, new EndMainPhaseAction(0));

        Assert.Equal(0, engine.State.WinnerIndex);
        Assert.Equal(EndReason.Exhaustion, engine.State.EndReason);
    }

    [Fact]
    public void TheSixthSignWinsOnceThreeRunesAreNourishedButMadnessComesFirst()
    {
        // Gives player 0 the three runes directly, plays through player 1's turn and returns at
        // player 0's nourish choices, with player 0's life set to the given value.
        GameEngine ToNourish(int life)
        {
            var engine = Spiel.Begin(Spiel.Deck(CardIds.MasterDruid), Spiel.Deck(CardIds.MasterDruid));
            foreach (var rune in new[] { Rune.Kaelen, Rune.Vitality, Rune.Eile })
            {
                Spiel.AddRune(engine.State.Player(0), rune);
            }

            engine.State.Player(0).BaseManaMax = 5;
            engine.State.Player(0).Life = life;
            Spiel.NextMain(engine);
            Spiel.Ok(engine, new EndMainPhaseAction(1));
            return engine;
        }

        var sign = ToNourish(20);
        // The bool selects nourishing (true) or fading (false), as the faded game below shows.
        Spiel.Ok(sign, new NourishAction(0, Rune.Kaelen, true));
        Spiel.Ok(sign, new NourishAction(0, Rune.Vitality, true));
        // Two nourished runes are not yet enough; the third one in the next call ends the game.
        Assert.False(sign.IsOver);
        Spiel.Ok(sign, new NourishAction(0, Rune.Eile, true));
        Assert.Equal(0, sign.State.WinnerIndex);
        Assert.Equal(EndReason.SixthSign, sign.State.EndReason);
        // The winning game still ends at 14 of the starting 20 life.
        Assert.Equal(14, sign.State.Player(0).Life);

        // Fading one of the three prevents it.
        var faded = ToNourish(20);
        Spiel.Ok(faded, new NourishAction(0, Rune.Kaelen, false));
        Spiel.Ok(faded, new NourishAction(0, Rune.Vitality, true));
        Spiel.Ok(faded, new NourishAction(0, Rune.Eile, true));
        Assert.False(faded.IsOver);

        // Madness of 6 at 6 life ends the game before any rune is nourished.
        var mad = ToNourish(6);
        // At 6 life the game is already over when ToNourish returns, so no NourishAction is sent
        // here.
        Assert.Equal(1, mad.State.WinnerIndex);
        Assert.Equal(EndReason.LifeDepleted, mad.State.EndReason);
    }

    [Fact]
    public void TheActivePlayerMayConcedeToo()
    {
        var engine = Spiel.Begin(Spiel.Deck(CardIds.MasterDruid), Spiel.Deck(CardIds.MasterDruid));
        // Player 0 concedes during their own main phase, which makes the other player the winner.
        Spiel.Ok(engine, new ConcedeAction(0));
        Assert.Equal(1, engine.State.WinnerIndex);
        Assert.Equal(EndReason.Concede, engine.State.EndReason);
        Assert.Equal(GameEventKind.GameEnded, engine.State.Events.Last().Kind);
    }
}
