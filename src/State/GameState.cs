/*
 * Holds one game's complete mutable state: the two players, the card database, turn and phase, the
 * result, and an event log that is only appended to. Players are addressed by index 0 or 1, which
 * the constructor enforces, so the active, inactive and opponent helpers derive the other player
 * as 1 − index. Instance ids come from a single counter, and lookups search both players' rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Averrunes.Cards;

namespace Averrunes.Engine.State
{
    /// <summary>
    /// Complete in-memory state of one game: both players, the card database, the turn and phase,
    /// the event log, and the game result.
    /// </summary>
    public sealed class GameState
    {
        private int _nextInstanceId = 1;
        private readonly List<GameEvent> _events = new List<GameEvent>();

        public GameState(CardDatabase cards, PlayerState first, PlayerState second)
        {
            Cards = cards ?? throw new ArgumentNullException(nameof(cards));
            Players = new[] { first, second };
            // Checked after Players is set; without indices 0 and 1 the Players[index] lookups and
            // the 1 − index opponent arithmetic would pick the wrong player or go out of range.
            if (first.Index != 0 || second.Index != 1)
            {
                throw new ArgumentException("Spieler müssen die Indizes 0 und 1 tragen.");
            }
        }

        public CardDatabase Cards { get; }

        public IReadOnlyList<PlayerState> Players { get; }

        /// <summary>Index of the player whose turn it is.</summary>
        public int ActivePlayerIndex { get; internal set; }

        public PlayerState Active => Players[ActivePlayerIndex];

        public PlayerState Inactive => Players[1 - ActivePlayerIndex];

        public PlayerState Player(int index) => Players[index];

        public PlayerState Opponent(int index) => Players[1 - index];

        public Phase Phase { get; internal set; }

        public int RoundCounter { get; internal set; }

        public bool IsOver => Phase == Phase.Finished;

        public int? WinnerIndex { get; internal set; }

        public EndReason EndReason { get; internal set; }

        /// <summary>
        /// Post-increment: the first call returns 1, the next 2, so handed-out ids start at 1 and
        /// GameEvent's 0 can mean no instance.
        /// </summary>
        internal int NextInstanceId() => _nextInstanceId++;

        /// <summary>All events emitted since the game started, in order.</summary>
        public IReadOnlyList<GameEvent> Events => _events;

        internal void Emit(GameEvent gameEvent) => _events.Add(gameEvent);

        internal void Emit(
            GameEventKind kind,
            int playerIndex = -1,
            int instanceId = 0,
            int amount = 0,
            string? cardId = null,
            string? detail = null,
            int sourceInstanceId = 0) =>
            _events.Add(new GameEvent(kind, playerIndex, instanceId, amount, cardId, detail, sourceInstanceId));

        /// <summary>
        /// Lazy concatenation: player 0's creatures come first, and both rows are read when
        /// enumerated, not when the property is accessed.
        /// </summary>
        public IEnumerable<CreatureInstance> AllCreatures =>
            Players[0].CreatureRow.Concat(Players[1].CreatureRow);

        public IEnumerable<ShardInstance> AllShards =>
            Players[0].ShardRow.Concat(Players[1].ShardRow);

        public CreatureInstance? FindCreature(int instanceId) =>
            Players[0].FindCreature(instanceId) ?? Players[1].FindCreature(instanceId);

        public ShardInstance? FindShard(int instanceId) =>
            Players[0].FindShard(instanceId) ?? Players[1].FindShard(instanceId);

        /// <summary>
        /// A creature's controller is taken from its owner index, while a shard uses its separately
        /// settable ControllerIndex.
        /// </summary>
        public PlayerState ControllerOf(CreatureInstance creature) => Players[creature.OwnerIndex];

        public PlayerState ControllerOf(ShardInstance shard) => Players[shard.ControllerIndex];

        public override string ToString() => IsOver
            ? $"Partie beendet — Sieger Spieler {WinnerIndex} ({EndReason})"
            : $"Runde {RoundCounter}, Spieler {ActivePlayerIndex} am Zug, Phase {Phase}";
    }
}
