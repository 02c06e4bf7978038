/*
 * Holds one player's zones, life, mana and per-turn flags, with lookups that scan the zones
 * linearly. Life starts at the starting-life constant and the base mana maximum at its starting
 * constant; the total mana maximum adds the number of mana stones, and laying a stone is gated by
 * a per-turn flag and the stone cap.
 */
using System.Collections.Generic;
using Averrunes.Cards;

namespace Averrunes.Engine.State
{
    /// <summary>Complete state of one player.</summary>
    public sealed class PlayerState
    {
        public PlayerState(int index, RuneMasterDefinition runeMaster)
        {
            Index = index;
            RuneMaster = runeMaster;
            Life = GameConstants.StartingLife;
            BaseManaMax = GameConstants.StartingBaseMana;
        }

        public int Index { get; }

        /// <summary>
        /// 1 − Index: 0 gives 1 and 1 gives 0, matching the two-player indices GameState requires.
        /// </summary>
        public int OpponentIndex => 1 - Index;

        public RuneMasterDefinition RuneMaster { get; }

        public int Life { get; internal set; }

        public int BaseManaMax { get; internal set; }

        public int AvailableMana { get; internal set; }

        public List<CardInstance> Deck { get; } = new List<CardInstance>();

        public List<CardInstance> Hand { get; } = new List<CardInstance>();

        public List<CardInstance> Graveyard { get; } = new List<CardInstance>();

        public List<CreatureInstance> CreatureRow { get; } = new List<CreatureInstance>();

        public List<ShardInstance> ShardRow { get; } = new List<ShardInstance>();

        public List<CardInstance> ManaStones { get; } = new List<CardInstance>();

        public List<HighRuneInstance> RuneArea { get; } = new List<HighRuneInstance>();

        /// <summary>Turns this player has taken.</summary>
        public int TurnsTaken { get; internal set; }

        public bool ManaStoneLaidThisTurn { get; internal set; }

        public bool HasTakenMulligan { get; internal set; }

        public bool HasCastGuFormThisTurn { get; internal set; }

        /// <summary>
        /// A set, so adding the same card id twice records it once.
        /// </summary>
        public HashSet<int> BorrowedCardIds { get; } = new HashSet<int>();

        public int ManaStoneCount => ManaStones.Count;

        /// <summary>Total mana maximum = base maximum + number of mana stones (0–13).</summary>
        public int TotalManaMax => BaseManaMax + ManaStoneCount;

        /// <summary>
        /// Both conditions must hold: with MaxManaStones at 3, a player holding 3 stones cannot lay
        /// another even if none was laid this turn.
        /// </summary>
        public bool CanLayManaStone => !ManaStoneLaidThisTurn && ManaStoneCount < GameConstants.MaxManaStones;

        /// <summary>Count of High Runes in the Rune Area.</summary>
        public int ActiveRuneCount => RuneArea.Count;

        public bool HasActiveRune(Rune rune)
        {
            foreach (HighRuneInstance highRune in RuneArea)
            {
                if (highRune.Rune == rune) return true;
            }

            return false;
        }

        /// <summary>
        /// Linear scan that returns the first matching rune or null, so if RuneArea held two of the
        /// same rune only the first would be returned.
        /// </summary>
        public HighRuneInstance? FindRune(Rune rune)
        {
            foreach (HighRuneInstance highRune in RuneArea)
            {
                if (highRune.Rune == rune) return highRune;
            }

            return null;
        }

        /// <summary>
        /// Searches only this player's CreatureRow and returns null when the id is not there, which
        /// GameState.FindCreature relies on to fall through to the other player.
        /// </summary>
        public CreatureInstance? FindCreature(int instanceId)
        {
            foreach (CreatureInstance creature in CreatureRow)
            {
                if (creature.InstanceId == instanceId) return creature;
            }

            return null;
        }

        public ShardInstance? FindShard(int instanceId)
        {
            foreach (ShardInstance shard in ShardRow)
            {
                if (shard.InstanceId == instanceId) return shard;
            }

            return null;
        }

        /// <summary>
        /// Searches only the Hand, not Deck or Graveyard; null when absent.
        /// </summary>
        public CardInstance? FindHandCard(int instanceId)
        {
            foreach (CardInstance card in Hand)
            {
                if (card.InstanceId == instanceId) return card;
            }

            return null;
        }

        /// <summary>True if a Creature Card with the given id is currently in the Creature Row.</summary>
        public bool ControlsCreature(string cardId)
        {
            // Matches by card id, so any copy counts, including several instances of the same
            // card.
            foreach (CreatureInstance creature in CreatureRow)
            {
                if (creature.CardId == cardId) return true;
            }

            return false;
        }

        public override string ToString() =>
            $"Spieler {Index} ({RuneMaster.Name}): {Life} Leben, {AvailableMana}/{TotalManaMax} Mana";
    }
}
