/*
 * Defines the action objects that a player or an AI submits to answer an open decision. The
 * abstract base records the answering player's index. Each subtype adds only the ids or flags its
 * decision needs: hand card instance ids to play cards, a rune and a pay flag to nourish, creature
 * ids for combat, chosen ids for choices, and card order lists for revealed cards. Every property
 * is get-only and set once in its constructor.
 */
using System.Collections.Generic;
using Averrunes.Cards;

namespace Averrunes.Engine.Actions;

// Eine GameAction beantwortet genau eine offene PendingDecision. Sie traegt nur stabile IDs,
// nie Referenzen in den Zustand hinein.

public abstract class GameAction
{
    protected GameAction(int playerIndex)
    {
        this.PlayerIndex = playerIndex;
    }

    /// <summary>
    /// This is the index of the answering player; the main-phase tests in ActionValidator use
    /// state.Active instead.
    /// </summary>
    public int PlayerIndex { get; }
}

public sealed class MulliganAction : GameAction
{
    public MulliganAction(int playerIndex, bool takeMulligan)
        : base(playerIndex)
    {
        this.TakeMulligan = takeMulligan;
    }

    public bool TakeMulligan { get; }
}

public sealed class NourishAction : GameAction
{
    public NourishAction(int playerIndex, Rune rune, bool pay)
        : base(playerIndex)
    {
        this.Rune = rune;
        this.Pay = pay;
    }

    public Rune Rune { get; }

    /// <summary>
    /// True pays for the rune and false declines; only a paying answer has its rune and mana tested
    /// by the validator.
    /// </summary>
    public bool Pay { get; }
}

public sealed class PlayCreatureAction : GameAction
{
    public PlayCreatureAction(int playerIndex, int handCardInstanceId)
        : base(playerIndex)
    {
        this.HandCardInstanceId = handCardInstanceId;
    }

    public int HandCardInstanceId { get; }
}

public sealed class CastSpellAction : GameAction
{
    public CastSpellAction(int playerIndex, int handCardInstanceId, InvocationForm form)
        : base(playerIndex)
    {
        this.HandCardInstanceId = handCardInstanceId;
        this.Form = form;
    }

    public int HandCardInstanceId { get; }

    public InvocationForm Form { get; }
}

public sealed class PlaceShardAction : GameAction
{
    /// <summary>
    /// attachToCreatureId defaults to null, which places the shard without attaching it to a
    /// creature.
    /// </summary>
    public PlaceShardAction(int playerIndex, int handCardInstanceId, int? attachToCreatureId = null)
        : base(playerIndex)
    {
        this.HandCardInstanceId = handCardInstanceId;
        this.AttachToCreatureId = attachToCreatureId;
    }

    public int HandCardInstanceId { get; }

    // Nur bei anlegbaren Splittern gesetzt; sonst null.
    public int? AttachToCreatureId { get; }
}

public sealed class LayManaStoneAction : GameAction
{
    public LayManaStoneAction(int playerIndex, int handCardInstanceId)
        : base(playerIndex)
    {
        this.HandCardInstanceId = handCardInstanceId;
    }

    public int HandCardInstanceId { get; }
}

public sealed class ForgeAction : GameAction
{
    public ForgeAction(int playerIndex, Rune rune, IReadOnlyList<int> shardInstanceIds)
        : base(playerIndex)
    {
        this.Rune = rune;
        this.ShardInstanceIds = shardInstanceIds;
    }

    public Rune Rune { get; }

    /// <summary>
    /// These shard instance ids go unchanged to MainPhaseRules.ValidateForge together with Rune.
    /// </summary>
    public IReadOnlyList<int> ShardInstanceIds { get; }
}

public sealed class EndMainPhaseAction : GameAction
{
    public EndMainPhaseAction(int playerIndex)
        : base(playerIndex)
    {
    }
}

public sealed class DeclareAttackersAction : GameAction
{
    public DeclareAttackersAction(int playerIndex, IReadOnlyList<int> attackerIds)
        : base(playerIndex)
    {
        this.AttackerIds = attackerIds;
    }

    public IReadOnlyList<int> AttackerIds { get; }
}

/// <summary>
/// A readonly struct pairing one attacker id with one blocker id. A declaration holds one pair per
/// block, and the list type does not stop two pairs from naming the same creature; CombatRules
/// judges which combinations are legal.
/// </summary>
public readonly struct BlockAssignment
{
    public BlockAssignment(int attackerId, int blockerId)
    {
        this.AttackerId = attackerId;
        this.BlockerId = blockerId;
    }

    public int AttackerId { get; }

    public int BlockerId { get; }
}

public sealed class DeclareBlockersAction : GameAction
{
    public DeclareBlockersAction(int playerIndex, IReadOnlyList<BlockAssignment> assignments)
        : base(playerIndex)
    {
        this.Assignments = assignments;
    }

    public IReadOnlyList<BlockAssignment> Assignments { get; }
}

public sealed class ChooseAction : GameAction
{
    public ChooseAction(int playerIndex, IReadOnlyList<int> chosenIds)
        : base(playerIndex)
    {
        this.ChosenIds = chosenIds;
    }

    /// <summary>
    /// These are ids picked from ChooseDecision.Options, which reads them back through Chosen and
    /// Single.
    /// </summary>
    public IReadOnlyList<int> ChosenIds { get; }
}

// OrderCardsAction gibt die Reihenfolge der aufgedeckten Karten oben auf dem Stapel an und
// nennt die Karten, die unter den Stapel kommen.
public sealed class OrderCardsAction : GameAction
{
    public OrderCardsAction(int playerIndex, IReadOnlyList<int> topOrder, IReadOnlyList<int> underDeck)
        : base(playerIndex)
    {
        this.TopOrder = topOrder;
        this.UnderDeck = underDeck;
    }

    public IReadOnlyList<int> TopOrder { get; }

    public IReadOnlyList<int> UnderDeck { get; }
}

/// <summary>
/// A concession carries only the conceding player's index.
/// </summary>
public sealed class ConcedeAction : GameAction
{
    public ConcedeAction(int playerIndex)
        : base(playerIndex)
    {
    }
}
