/*
 * Applies the basic state changes of a match to a GameState: healing, life loss, creature damage
 * and death, draws, discards, mana, shard movement, rune fading, modifiers and the end of the
 * game. Each change emits an event through state.Emit. Operations that can lower a creature's
 * computed health finish by calling CheckDeaths, which recomputes stats through StatsCalculator.
 * AddDamageWithoutDeathCheck leaves that call to its caller. A loss goes through EndGame, which
 * records the winner and throws GameOverException, so the operation that triggered it stops there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Averrunes.Cards;
using Averrunes.Engine.State;

namespace Averrunes.Engine.Rules;

public static class GameOps
{
    /// <summary>
    /// Returns the life actually gained. The die-heilerin-von-gruntal bonus is applied only when
    /// verstaerkbar is set and the base healing gained something. The extra point is a separate,
    /// capped heal with its own LifeGained event. With room under the cap, healing 3 yields 3 + 1 =
    /// 4, while a heal that gains 0 gets no bonus.
    /// </summary>
    public static int Heal(GameState state, PlayerState player, int amount, string? sourceCardId = null, bool verstaerkbar = true, bool allowOverheal = false)
    {
        if (amount <= 0) return 0;
        int gained = ApplyHealing(state, player, amount, sourceCardId, allowOverheal);
        if (gained == 0) return 0;
        if (verstaerkbar && player.RuneMaster.Id == "die-heilerin-von-gruntal")
        {
            gained += ApplyHealing(state, player, 1, "die-heilerin-von-gruntal");
        }

        return gained;
    }

    private static int ApplyHealing(GameState state, PlayerState player, int amount, string? sourceCardId, bool allowOverheal = false)
    {
        int before = player.Life;
        // Life is capped at 20, so healing 5 at 18 gains only 2; an overheal passes the cap, and
        // the cap never lowers life that an overheal raised above it.
        player.Life = allowOverheal ? player.Life + amount : Math.Max(before, Math.Min(GameConstants.MaxLife, player.Life + amount));
        int gained = player.Life - before;
        if (gained > 0) state.Emit(GameEventKind.LifeGained, player.Index, 0, gained, sourceCardId);
        return gained;
    }

    /// <summary>
    /// Life may fall below zero. The LifeLost event is emitted first; at 0 or less the opponent
    /// wins through EndGame, which throws, so code after this call does not run.
    /// </summary>
    public static void LoseLife(GameState state, PlayerState player, int amount, string? sourceCardId = null)
    {
        if (amount <= 0) return;
        player.Life -= amount;
        state.Emit(GameEventKind.LifeLost, player.Index, 0, amount, sourceCardId);
        if (player.Life <= 0) EndGame(state, player.OpponentIndex, EndReason.LifeDepleted);
    }

    /// <summary>
    /// If the computed stats prevent damage, the creature takes none, but a zero-amount
    /// CreatureDamaged event tagged "verhindert" is still emitted. Otherwise damage accumulates on
    /// the instance, and CheckDeaths compares it with the computed health.
    /// </summary>
    public static void DealDamageToCreature(GameState state, CreatureInstance creature, int amount, string? sourceCardId = null)
    {
        if (amount <= 0) return;
        if (StatsCalculator.Compute(state, creature).DamagePrevented)
        {
            state.Emit(GameEventKind.CreatureDamaged, creature.OwnerIndex, creature.InstanceId, 0, sourceCardId, "verhindert");
            return;
        }

        creature.Damage += amount;
        state.Emit(GameEventKind.CreatureDamaged, creature.OwnerIndex, creature.InstanceId, amount, sourceCardId);
        CheckDeaths(state);
    }

    /// <summary>
    /// Follows the same damage path and also puts the source instance id in the event, but skips
    /// CheckDeaths. The caller must run CheckDeaths after its last hit, or a creature at lethal
    /// damage stays in play.
    /// </summary>
    internal static void AddDamageWithoutDeathCheck(GameState state, CreatureInstance creature, int amount, string sourceCardId, int sourceInstanceId = 0)
    {
        if (amount <= 0) return;
        if (StatsCalculator.Compute(state, creature).DamagePrevented)
        {
            state.Emit(GameEventKind.CreatureDamaged, creature.OwnerIndex, creature.InstanceId, 0, sourceCardId, "verhindert", sourceInstanceId);
            return;
        }

        creature.Damage += amount;
        state.Emit(GameEventKind.CreatureDamaged, creature.OwnerIndex, creature.InstanceId, amount, sourceCardId, null, sourceInstanceId);
    }

    /// <summary>
    /// Repeats full passes over both rows until a pass removes nothing, because a death can lower
    /// the health of others. A creature with base health 2 and 2 damage survives at 3 beside
    /// huter-des-eids. Once huter-des-eids dies, its health drops to 2 and it dies in the same pass
    /// or the next one.
    /// </summary>
    public static void CheckDeaths(GameState state)
    {
        bool died;
        do
        {
            died = false;
            foreach (PlayerState player in state.Players)
            {
                // Iterates a copy because Die removes from CreatureRow; the Contains check skips
                // any creature no longer in the row.
                foreach (CreatureInstance creature in player.CreatureRow.ToList())
                {
                    if (!player.CreatureRow.Contains(creature)) continue;
                    CreatureStats stats = StatsCalculator.Compute(state, creature);
                    if (creature.Damage >= stats.Health)
                    {
                        Die(state, creature);
                        died = true;
                    }
                }
            }
        }
        while (died);
    }

    /// <summary>
    /// The card goes to the graveyard of the player at OwnerIndex, and the event fires after the
    /// creature has left the row.
    /// </summary>
    private static void Die(GameState state, CreatureInstance creature)
    {
        PlayerState controller = state.Player(creature.OwnerIndex);
        RemoveFromPlay(state, creature);
        controller.Graveyard.Add(creature.Card);
        state.Emit(GameEventKind.CreatureDied, creature.OwnerIndex, creature.InstanceId, 0, creature.CardId);
    }

    /// <summary>
    /// Leaving play can remove bonuses this creature gave others, such as konig-leoric's +1 health
    /// to Persons, so deaths are rechecked.
    /// </summary>
    public static void ReturnToHand(GameState state, CreatureInstance creature, string? sourceCardId = null)
    {
        PlayerState controller = state.Player(creature.OwnerIndex);
        RemoveFromPlay(state, creature);
        controller.Hand.Add(creature.Card);
        state.Emit(GameEventKind.CardReturnedToHand, creature.OwnerIndex, creature.InstanceId, 0, creature.CardId, sourceCardId);
        CheckDeaths(state);
    }

    /// <summary>
    /// Resets damage, modifiers and every turn and combat flag so nothing carries over if the card
    /// returns to play. Attached shards stay in their shard row but are marked unattached.
    /// </summary>
    private static void RemoveFromPlay(GameState state, CreatureInstance creature)
    {
        foreach (ShardInstance shard in StatsCalculator.AttachedShards(state, creature).ToList())
        {
            shard.AttachedToCreatureId = null;
        }

        creature.AttachedShardIds.Clear();
        creature.Modifiers.Clear();
        creature.Damage = 0;
        creature.IsTapped = false;
        creature.HasSummoningSickness = false;
        creature.SkipsNextUntap = false;
        creature.CannotAttackNextControllerTurn = false;
        creature.SecondWindSelected = false;
        creature.AttackedThisTurn = false;
        creature.IsAttacking = false;
        state.Player(creature.OwnerIndex).CreatureRow.Remove(creature);
    }

    /// <summary>
    /// Takes cards from index 0 of Deck one at a time; a count of 0 or less returns an empty list.
    /// An empty deck ends the game with Exhaustion for the opponent, and because EndGame always
    /// throws, Deck[0] is never read on an empty deck.
    /// </summary>
    public static IReadOnlyList<CardInstance> Draw(GameState state, PlayerState player, int count, string? sourceCardId = null)
    {
        var drawn = new List<CardInstance>();
        for (int i = 0; i < count; i++)
        {
            if (player.Deck.Count == 0)
            {
                EndGame(state, player.OpponentIndex, EndReason.Exhaustion);
            }

            CardInstance card = player.Deck[0];
            player.Deck.RemoveAt(0);
            player.Hand.Add(card);
            drawn.Add(card);
            state.Emit(GameEventKind.CardDrawn, player.Index, card.InstanceId, 0, card.CardId, sourceCardId);
        }

        return drawn;
    }

    public static void Discard(GameState state, PlayerState player, CardInstance card, string? sourceCardId = null)
    {
        if (!player.Hand.Remove(card)) return;
        player.Graveyard.Add(card);
        state.Emit(GameEventKind.CardDiscarded, player.Index, card.InstanceId, 0, card.CardId, sourceCardId);
    }

    /// <summary>
    /// Overwrites rather than adds, so unspent mana is lost; the new pool is TotalManaMax capped at
    /// MaxTotalMana.
    /// </summary>
    public static void RefillMana(GameState state, PlayerState player)
    {
        player.AvailableMana = Math.Min(GameConstants.MaxTotalMana, player.TotalManaMax);
        state.Emit(GameEventKind.ManaRefilled, player.Index, 0, player.AvailableMana);
    }

    public static bool CanPay(PlayerState player, int cost) => cost <= player.AvailableMana;

    /// <summary>
    /// Subtracts without an affordability check, so CanPay must hold first for AvailableMana to
    /// stay non-negative. Costs of 0 or less do nothing and emit no event.
    /// </summary>
    public static void Pay(GameState state, PlayerState player, int cost, string? sourceCardId = null)
    {
        if (cost <= 0) return;
        player.AvailableMana -= cost;
        state.Emit(GameEventKind.ManaSpent, player.Index, 0, cost, sourceCardId);
    }

    /// <summary>
    /// The shard leaves its controller's row, but the card goes to its owner's graveyard. Deaths
    /// are rechecked because a detached splitter-des-lebens no longer gives +2 health.
    /// </summary>
    public static void ShardToGraveyard(GameState state, ShardInstance shard, string? sourceCardId = null)
    {
        Detach(state, shard);
        state.Player(shard.ControllerIndex).ShardRow.Remove(shard);
        state.Player(shard.OwnerIndex).Graveyard.Add(shard.Card);
        state.Emit(GameEventKind.ShardToGraveyard, shard.OwnerIndex, shard.InstanceId, 0, shard.CardId, sourceCardId);
        CheckDeaths(state);
    }

    public static void ShardToHand(GameState state, ShardInstance shard, string? sourceCardId = null)
    {
        Detach(state, shard);
        state.Player(shard.ControllerIndex).ShardRow.Remove(shard);
        state.Player(shard.OwnerIndex).Hand.Add(shard.Card);
        state.Emit(GameEventKind.CardReturnedToHand, shard.OwnerIndex, shard.InstanceId, 0, shard.CardId, sourceCardId);
        CheckDeaths(state);
    }

    /// <summary>
    /// Does nothing for an unattached shard. If the creature it points to is no longer found, only
    /// the shard's side is cleared.
    /// </summary>
    public static void Detach(GameState state, ShardInstance shard)
    {
        if (shard.AttachedToCreatureId is not { } creatureId) return;
        state.FindCreature(creatureId)?.AttachedShardIds.Remove(shard.InstanceId);
        shard.AttachedToCreatureId = null;
    }

    public static void FadeRune(GameState state, PlayerState player, HighRuneInstance rune)
    {
        player.RuneArea.Remove(rune);
        state.Emit(GameEventKind.RuneFaded, player.Index, 0, 0, rune.Definition.Id);
        CheckDeaths(state);
    }

    /// <summary>
    /// Records the result, moves to Phase.Finished, emits GameEnded and then always throws, so it
    /// never returns normally.
    /// </summary>
    public static void EndGame(GameState state, int winnerIndex, EndReason reason)
    {
        state.WinnerIndex = winnerIndex;
        state.EndReason = reason;
        state.Phase = Phase.Finished;
        state.Emit(GameEventKind.GameEnded, winnerIndex, 0, 0, null, reason.ToString());
        throw new GameOverException(winnerIndex, reason);
    }

    public static void AddModifier(GameState state, CreatureInstance creature, CreatureModifier modifier)
    {
        creature.Modifiers.Add(modifier);
        state.Emit(GameEventKind.ModifierApplied, creature.OwnerIndex, creature.InstanceId, modifier.Attack, modifier.SourceCardId);
        CheckDeaths(state);
    }

    /// <summary>
    /// The caller's predicate decides which lifetimes end now. Matching modifiers are removed from
    /// every creature, with one ModifierExpired event per affected creature carrying the count.
    /// Matching shard silences are lifted. Deaths are checked once at the end, since losing a
    /// health buff can kill.
    /// </summary>
    public static void ExpireModifiers(GameState state, Func<Lifetime, bool> expires)
    {
        foreach (CreatureInstance creature in state.AllCreatures.ToList())
        {
            int removed = creature.Modifiers.RemoveAll(m => expires(m.Lifetime));
            if (removed > 0)
            {
                state.Emit(GameEventKind.ModifierExpired, creature.OwnerIndex, creature.InstanceId, removed);
            }
        }

        foreach (ShardInstance shard in state.AllShards.ToList())
        {
            if (shard.SilencedUntil is { } lifetime && expires(lifetime))
            {
                shard.SilencedUntil = null;
            }
        }

        CheckDeaths(state);
    }
}

/// <summary>
/// Carries the winner index and end reason from EndGame; its message is in German.
/// </summary>
public sealed class GameOverException : Exception
{
    public GameOverException(int winnerIndex, EndReason reason)
        : base($"Partie beendet: Spieler {winnerIndex} gewinnt ({reason}).")
    {
        WinnerIndex = winnerIndex;
        Reason = reason;
    }

    public int WinnerIndex { get; }
    public EndReason Reason { get; }
}
