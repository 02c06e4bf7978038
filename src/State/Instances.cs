using System.Collections.Generic;
using Averrunes.Cards;

namespace Averrunes.Engine.State
{
    /// <summary>One copy of a Deck card.</summary>
    public sealed class CardInstance
    {
        /// <summary>
        /// The id and owner are fixed for the life of the instance. Creature and shard wrappers
        /// read both through Card, so they keep the same id when they enter play.
        /// </summary>
        public CardInstance(int instanceId, int ownerIndex, DeckCardDefinition definition)
        {
            InstanceId = instanceId;
            OwnerIndex = ownerIndex;
            Definition = definition;
        }

        public int InstanceId { get; }

        public int OwnerIndex { get; }

        public DeckCardDefinition Definition { get; }

        public string CardId => Definition.Id;

        public string Name => Definition.Name;

        public override string ToString() => $"#{InstanceId} {Name}";
    }

    /// <summary>A Creature Card on the battlefield.</summary>
    public sealed class CreatureInstance
    {
        /// <summary>
        /// The CreatureDefinition is kept apart from Card.Definition. CardId and Name come from
        /// this definition, not from the deck card.
        /// </summary>
        public CreatureInstance(CardInstance card, CreatureDefinition definition)
        {
            Card = card;
            Definition = definition;
        }

        public List<CreatureModifier> Modifiers { get; } = new List<CreatureModifier>();

        public List<int> AttachedShardIds { get; } = new List<int>();

        public CardInstance Card { get; }

        public CreatureDefinition Definition { get; }

        public int InstanceId => Card.InstanceId;

        public int OwnerIndex => Card.OwnerIndex;

        public string CardId => Definition.Id;

        public string Name => Definition.Name;

        /// <summary>Accumulated damage.</summary>
        public int Damage { get; internal set; }

        public bool IsTapped { get; internal set; }

        /// <summary>True while tapped by summoning.</summary>
        public bool TappedBySummoning { get; internal set; }

        /// <summary>True while the Creature cannot yet attack or tap for its ability.</summary>
        public bool HasSummoningSickness { get; internal set; }

        /// <summary>Fallstrick: does not untap in its controller's next untap.</summary>
        public bool SkipsNextUntap { get; internal set; }

        /// <summary>Lähmender Eid: cannot attack in its controller's next turn.</summary>
        public bool CannotAttackNextControllerTurn { get; internal set; }

        /// <summary>Second Wind was selected for this Creature this turn.</summary>
        public bool SecondWindSelected { get; internal set; }

        public bool AttackedThisTurn { get; internal set; }

        public bool IsAttacking { get; internal set; }

        /// <summary>True if it is untapped and not summoning sick.</summary>
        public bool IsReady => !IsTapped && !HasSummoningSickness;

        public override string ToString() => $"#{InstanceId} {Name} (Schaden {Damage})";
    }

    /// <summary>A Shard Card in play: in the Shard Row, attached to a Creature, or silenced.</summary>
    public sealed class ShardInstance
    {
        public ShardInstance(CardInstance card, ShardDefinition definition, int controllerIndex)
        {
            Card = card;
            Definition = definition;
            ControllerIndex = controllerIndex;
        }

        public CardInstance Card { get; }

        public ShardDefinition Definition { get; }

        public int InstanceId => Card.InstanceId;

        public int OwnerIndex => Card.OwnerIndex;

        public string CardId => Definition.Id;

        public string Name => Definition.Name;

        public int ControllerIndex { get; internal set; }

        /// <summary>Set when the Shard is Attached.</summary>
        public int? AttachedToCreatureId { get; internal set; }

        /// <summary>
        /// A null value means the shard is active. Any set Lifetime counts as silenced, whatever
        /// its value.
        /// </summary>
        public Lifetime? SilencedUntil { get; internal set; }

        public bool IsSilenced => SilencedUntil != null;

        /// <summary>Once-per-turn Shard effects, e.g. Splitter of the Spirit.</summary>
        public bool UsedThisTurn { get; internal set; }

        public override string ToString() =>
            $"#{InstanceId} {Name}" + (AttachedToCreatureId is { } c ? $" → Kreatur #{c}" : "");
    }

    /// <summary>A High Rune in a player's Rune Area.</summary>
    public sealed class HighRuneInstance
    {
        public HighRuneInstance(HighRuneDefinition definition)
        {
            Definition = definition;
        }

        public HighRuneDefinition Definition { get; }

        public Rune Rune => Definition.Rune;

        /// <summary>True once the rune was nourished in the current nourish phase.</summary>
        public bool NourishedThisPhase { get; internal set; }

        public int ExtraNourishCost { get; internal set; }

        public override string ToString() => Definition.Name;
    }
}
