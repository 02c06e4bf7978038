/*
 * Checks the text forms of the game log and of the state. After the opening and one played fox it
 * compares the first two log entries and the seven entries from index 12 onward. It then checks
 * the ToString of two hand-built events and the state and last event after player 0 concedes.
 */
using System.Linq;
using Averrunes.Engine.Actions;
using Averrunes.Engine.Rules;
using Averrunes.Engine.State;
using Xunit;

namespace Averrunes.Tests;

public class EventLogTests
{
    [Fact]
    public void TheLogRecordsTheGameInOrderAndPrintsEachEvent()
    {
        var engine = Spiel.Begin(Spiel.Deck(CardIds.MasterDruid, CardIds.ForestFox), Spiel.Deck(CardIds.MasterDruid));
        // The state line before any action: round, player to move and phase.
        Assert.Equal("Runde 1, Spieler 0 am Zug, Phase Main", engine.State.ToString());

        var fox = Spiel.Play(engine, CardIds.ForestFox);
        var log = engine.State.Events.Select(e => e.ToString()).ToList();
        Assert.Equal("GameStarted P0", log[0]);
        Assert.Equal($"CardDrawn P0 waldfuchs #{fox.InstanceId}", log[1]);
        // Entries 2 to 11 are not checked; from index 12 the log shows player 0's turn start,
        // phases, mana refill and the fox's entry in that order.
        Assert.Equal(
            new[] { "TurnStarted P0 (1)", "PhaseEntered P0 — Ready", "PhaseEntered P0 — Nourish", "ManaRefilled P0 (1)", "PhaseEntered P0 — Main",
                    "ManaSpent P0 waldfuchs (1)", $"CreatureEntered P0 waldfuchs #{fox.InstanceId}" },
            log.Skip(12));

        Assert.Equal("GameStarted", new GameEvent(GameEventKind.GameStarted).ToString());
        // The full format: kind, player, card id, instance number, amount in brackets and the
        // detail after a dash; a bare event prints only its kind.
        Assert.Equal("CreatureDamaged P1 kampfgans #7 (3) — verhindert",
            new GameEvent(GameEventKind.CreatureDamaged, 1, 7, 3, "kampfgans", "verhindert").ToString());

        // Player 0 concedes, so player 1 is named winner in both the state line and the last
        // event.
        Spiel.Ok(engine, new ConcedeAction(0));
        Assert.Equal("Partie beendet — Sieger Spieler 1 (Concede)", engine.State.ToString());
        Assert.Equal("GameEnded P1 — Concede", engine.State.Events.Last().ToString());
    }
}
