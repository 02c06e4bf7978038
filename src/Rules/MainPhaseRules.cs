/*
 * Computes main-phase costs and checks without changing state. It covers shard placement and forge
 * costs with rune-master discounts, the borrow surcharge, and whether a creature enters ready. It
 * also reports which runes can be forged and whether a forge request is valid.
 */
using System.Collections.Generic;
using System.Linq;
using Averrunes.Cards;
using Averrunes.Engine.State;

namespace Averrunes.Engine.Rules;

public static class MainPhaseRules
{
    /// <summary>
    /// der-agent-der-stillen-hand pays 1 less for shards of a rune the master has, never below 0,
    /// so a cost of 1 becomes 0 and a cost of 0 stays 0.
    /// </summary>
    public static int ShardPlacementCost(PlayerState player, ShardDefinition shard)
    {
        int cost = shard.ManaCost;
        if (player.RuneMaster.Id == "der-agent-der-stillen-hand" && player.RuneMaster.HasRune(shard.Rune))
        {
            cost -= 1;
        }

        return cost < 0 ? 0 : cost;
    }

    public static int ForgeCost(PlayerState player, Rune rune)
    {
        if (player.RuneMaster.Id == "der-zwergen-schmied" && player.RuneMaster.HasRune(rune))
        {
            return 0;
        }

        return GameConstants.ForgeManaCost;
    }

    public static int BorrowSurcharge(PlayerState player, CardInstance card)
    {
        return player.BorrowedCardIds.Contains(card.InstanceId) ? GameConstants.BorrowSurcharge : 0;
    }

    public static bool EntersReady(PlayerState player, CreatureDefinition creature)
    {
        return player.HasActiveRune(Rune.Eile)
            || IntrinsicAbilities.EntersReady(creature.Id);
    }

    /// <summary>
    /// A rune is offered only if it is not already active, the shard row holds at least
    /// ShardsPerForge shards of it, and the player can pay its forge cost.
    /// </summary>
    public static IReadOnlyList<Rune> ForgeableRunes(PlayerState player)
    {
        var runes = new List<Rune>();
        foreach (Rune rune in RuneNames.All)
        {
            if (player.HasActiveRune(rune)) continue;
            int held = player.ShardRow.Count(s => s.Definition.Rune == rune);
            if (held < GameConstants.ShardsPerForge) continue;
            if (player.AvailableMana < ForgeCost(player, rune)) continue;
            runes.Add(rune);
        }

        return runes;
    }

    /// <summary>
    /// Returns the error key of the first failed check, or null when the forge is valid. The shard
    /// ids must be distinct, must be found among the player's own shards, and must all match the
    /// chosen rune.
    /// </summary>
    public static string? ValidateForge(PlayerState player, Rune rune, IReadOnlyList<int> shardIds)
    {
        if (player.HasActiveRune(rune)) return "error.forge.runeAlreadyActive";
        if (shardIds.Count != GameConstants.ShardsPerForge) return "error.forge.needThreeShards";
        if (shardIds.Distinct().Count() != shardIds.Count) return "error.forge.duplicateShard";
        foreach (int id in shardIds)
        {
            ShardInstance? shard = player.FindShard(id);
            if (shard is null) return "error.forge.shardNotYours";
            if (shard.Definition.Rune != rune) return "error.forge.wrongRune";
        }

        if (player.AvailableMana < ForgeCost(player, rune)) return "error.notEnoughMana";
        return null;
    }
}
