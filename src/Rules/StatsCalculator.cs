/*
 * Derives a creature's current attack, health, keywords and damage prevention from its definition
 * and everything in play that affects it, recomputing on each call. Bonuses come in a fixed order:
 * attached unsilenced shards, other creatures in the same row, the creature's own conditions, the
 * rune master, the Kaelen rune, then modifiers. Attack is then floored at 0, and attack-dependent
 * unblockability is judged on that final value. GameOps relies on Compute for damage prevention
 * and death checks.
 */
using System.Collections.Generic;
using Averrunes.Cards;
using Averrunes.Engine.State;

namespace Averrunes.Engine.Rules;

public static class StatsCalculator
{
    public static CreatureStats Compute(GameState state, CreatureInstance creature)
    {
        PlayerState controller = state.Player(creature.OwnerIndex);
        CreatureDefinition definition = creature.Definition;

        int attack = definition.Attack;
        int health = definition.Health;
        Keywords keywords = IntrinsicAbilities.KeywordsOf(definition.Id);

        // Only splitter-der-starke (+1 attack) and splitter-des-lebens (+2 health) change stats
        // here; other attached shards matter elsewhere.
        foreach (int shardId in creature.AttachedShardIds)
        {
            ShardInstance? shard = state.FindShard(shardId);
            if (shard is null || shard.IsSilenced) continue;
            switch (shard.CardId)
            {
                case "splitter-der-starke":
                    attack += 1;
                    break;
                case "splitter-des-lebens":
                    health += 2;
                    break;
            }
        }

        // Bonuses from other creatures in the owner's row stack per copy, so a 2/2 Person beside
        // konig-leoric and grenzland-hauptmann becomes 3/4.
        foreach (CreatureInstance other in controller.CreatureRow)
        {
            if (ReferenceEquals(other, creature)) continue;
            switch (other.CardId)
            {
                case "konig-leoric" when definition.Race == Race.Person:
                    attack += 1;
                    health += 1;
                    break;
                case "grenzland-hauptmann" when definition.Race == Race.Person:
                    health += 1;
                    break;
                case "huter-des-eids":
                    health += 1;
                    break;
            }
        }

        switch (definition.Id)
        {
            case "junger-kampfeber" when controller.ActiveRuneCount >= 1:
                attack += 1;
                break;
            // Counts the other creatures in the row, so with four in the row including itself,
            // bannerhauptmann gets +2.
            case "bannerhauptmann" when controller.CreatureRow.Count - 1 >= 3:
                attack += 2;
                break;
        }

        switch (controller.RuneMaster.Id)
        {
            case "der-ritter-von-valandor" when definition.Race == Race.Person && creature.IsAttacking:
                attack += 1;
                break;
            case "die-hauptfrau-der-grenzlande" when definition.ManaCost >= 1 && definition.ManaCost <= 2:
                attack += 1;
                break;
            case "die-druidin":
                if (definition.Race == Race.Tier) health += 1;
                break;
        }

        if (controller.HasActiveRune(Rune.Kaelen))
        {
            attack += 1;
        }

        keywords |= IntrinsicAbilities.KeywordsOf(definition.Id);
        bool preventsAllDamage = false;
        foreach (CreatureModifier modifier in creature.Modifiers)
        {
            attack += modifier.Attack;
            health += modifier.Health;
            keywords |= modifier.Keywords;
            if (modifier.PreventsAllDamage) preventsAllDamage = true;
        }

        // Only attack is floored. Modifiers can leave health at or below 0, which CheckDeaths
        // treats as lethal even with no damage.
        if (attack < 0) attack = 0;
        keywords |= ComputeAttackDependentUnblockable(state, creature, controller, definition, attack);

        return new CreatureStats(attack, health, keywords, preventsAllDamage);
    }

    /// <summary>
    /// Returns Unblockable on the first matching rule. An Elbe beside another uralter-waldhuter
    /// qualifies regardless of attack. An attack of 2 or less qualifies for an Elbe under
    /// die-elben-bewahrerin, or for any creature with an unsilenced splitter-der-boe. A 2-attack
    /// creature with that shard and a +1 modifier reaches 3 and loses it.
    /// </summary>
    private static Keywords ComputeAttackDependentUnblockable(GameState state, CreatureInstance creature, PlayerState controller, CreatureDefinition definition, int attack)
    {
        if (definition.Race == Race.Elbe)
        {
            foreach (CreatureInstance other in controller.CreatureRow)
            {
                if (!ReferenceEquals(other, creature) && other.CardId == "uralter-waldhuter") return Keywords.Unblockable;
            }
        }

        if (controller.RuneMaster.Id == "die-elben-bewahrerin" && definition.Race == Race.Elbe && attack <= 2)
        {
            return Keywords.Unblockable;
        }

        foreach (int shardId in creature.AttachedShardIds)
        {
            ShardInstance? shard = state.FindShard(shardId);
            if (shard is null || shard.IsSilenced) continue;
            if (shard.CardId == "splitter-der-boe" && attack <= 2)
            {
                return Keywords.Unblockable;
            }
        }

        return Keywords.None;
    }

    /// <summary>
    /// Protection comes only from an attached, unsilenced splitter-des-willens.
    /// </summary>
    public static bool IsProtectedFromOpponentSpells(GameState state, CreatureInstance creature)
    {
        foreach (int shardId in creature.AttachedShardIds)
        {
            ShardInstance? shard = state.FindShard(shardId);
            if (shard is not null && !shard.IsSilenced && shard.CardId == "splitter-des-willens")
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Yields lazily and skips ids with no shard in state; unlike Compute, it includes silenced
    /// shards.
    /// </summary>
    public static IEnumerable<ShardInstance> AttachedShards(GameState state, CreatureInstance creature)
    {
        foreach (int shardId in creature.AttachedShardIds)
        {
            ShardInstance? shard = state.FindShard(shardId);
            if (shard is not null) yield return shard;
        }
    }
}
