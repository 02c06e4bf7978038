namespace Averrunes.Engine.State
{
    /// <summary>
    /// A structured log event emitted by the rules engine.
    /// </summary>
    public sealed class GameEvent
    {
        /// <summary>
        /// Only the kind is required. The defaults -1 and 0 mean "no player" and "no instance", so
        /// callers pass only the fields that apply to the event.
        /// </summary>
        public GameEvent(
            GameEventKind kind,
            int playerIndex = -1,
            int instanceId = 0,
            int amount = 0,
            string? cardId = null,
            string? detail = null,
            int sourceInstanceId = 0)
        {
            Kind = kind;
            PlayerIndex = playerIndex;
            InstanceId = instanceId;
            Amount = amount;
            CardId = cardId;
            Detail = detail;
            SourceInstanceId = sourceInstanceId;
        }

        public GameEventKind Kind { get; }

        /// <summary>-1 when the event is not tied to a single player.</summary>
        public int PlayerIndex { get; }

        /// <summary>0 when the event is not tied to a card instance.</summary>
        public int InstanceId { get; }

        /// <summary>Damage amount, life/mana delta, card count — depends on the kind.</summary>
        public int Amount { get; }

        public string? CardId { get; }
        public string? Detail { get; }

        public int SourceInstanceId { get; }

        /// <summary>
        /// Parts still at their "none" value (-1 player, 0 instance, 0 amount, null strings) are
        /// left out. An event with only a kind prints as just the kind name.
        /// </summary>
        public override string ToString()
        {
            string text = $"{Kind}";
            if (PlayerIndex >= 0) text += $" P{PlayerIndex}";
            if (CardId is not null) text += $" {CardId}";
            if (InstanceId != 0) text += $" #{InstanceId}";
            if (Amount != 0) text += $" ({Amount})";
            if (Detail is not null) text += $" — {Detail}";
            return text;
        }
    }
}
