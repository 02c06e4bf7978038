using System.Collections.Generic;
using System.Linq;
using Averrunes.Engine.State;
using Averrunes.Engine.Actions;

namespace Averrunes.Engine.Rules
{
    /// <summary>One proposed assignment for combat: each blocker blocks exactly one attacker.</summary>
    public sealed class CombatPair
    {
        public CombatPair(CreatureInstance attacker, CreatureInstance blocker)
        {
            Attacker = attacker;
            Blocker = blocker;
        }

        public CreatureInstance Attacker { get; }
        public CreatureInstance Blocker { get; }
    }

    /// <summary>
    /// These are pure queries and checks. They read computed stats and never change the state.
    /// </summary>
    public static class CombatRules
    {
        /// <summary>
        /// Attacker-selection candidates: ready (untapped and not summoning sick),
        /// not <see cref="CreatureInstance.CannotAttackNextControllerTurn"/>, and not a
        /// Creature that never attacks.
        /// </summary>
        public static IReadOnlyList<CreatureInstance> EligibleAttackers(GameState state, PlayerState attacker)
        {
            var list = new List<CreatureInstance>();
            foreach (CreatureInstance creature in attacker.CreatureRow)
            {
                if (creature.IsReady
                    && !creature.CannotAttackNextControllerTurn
                    && !IntrinsicAbilities.NeverAttacks(creature.CardId))
                {
                    list.Add(creature);
                }
            }

            return list;
        }

        /// <summary>
        /// May be blocked, or cannot if it has <see cref="Keywords.Unblockable"/>.
        /// </summary>
        public static bool CanBeBlocked(GameState state, CreatureInstance attacker)
        {
            return !StatsCalculator.Compute(state, attacker).Has(Keywords.Unblockable);
        }

        /// <summary>Blocker candidates: untapped Creatures only.</summary>
        public static IReadOnlyList<CreatureInstance> EligibleBlockers(GameState state, PlayerState defender)
        {
            var list = new List<CreatureInstance>();
            foreach (CreatureInstance creature in defender.CreatureRow)
            {
                if (!creature.IsTapped)
                {
                    list.Add(creature);
                }
            }

            return list;
        }

        /// <summary>
        /// Validates the whole Block Step selection: each Creature blocks exactly one
        /// attacker, each attacker is blocked at most once, only untapped Creatures block.
        /// Returns an error-message key, or null when valid.
        /// </summary>
        public static string? ValidateBlocks(
            GameState state,
            PlayerState defender,
            IReadOnlyList<CreatureInstance> attackers,
            IReadOnlyList<BlockAssignment> assignments)
        {
            var usedBlockers = new HashSet<int>();
            var blockedAttackers = new HashSet<int>();
            foreach (BlockAssignment assignment in assignments)
            {
                CreatureInstance? attacker = attackers.FirstOrDefault(a => a.InstanceId == assignment.AttackerId);
                if (attacker is null)
                {
                    return "error.block.notAnAttacker";
                }

                // The attacker is recorded as blocked before the unblockable check. A later
                // failure still returns at once, so this mark has no lasting effect.
                if (!blockedAttackers.Add(assignment.AttackerId))
                {
                    return "error.block.attackerBlockedTwice";
                }

                if (!CanBeBlocked(state, attacker))
                {
                    return "error.block.attackerUnblockable";
                }

                // The blocker is looked up only in the defender's row. This rejects blockers on
                // the attacker's side, on neither side, or not in play.
                CreatureInstance? blocker = defender.FindCreature(assignment.BlockerId);
                if (blocker is null)
                {
                    return "error.block.notYourCreature";
                }

                if (blocker.IsTapped)
                {
                    return "error.block.blockerTapped";
                }

                if (!usedBlockers.Add(assignment.BlockerId))
                {
                    return "error.block.blockerUsedTwice";
                }
            }

            return null;
        }

        // A First Strike Step applies iff exactly one of attacker/blocker has the First
        // Strike keyword. If both or neither have it, the First Strike Step is skipped.
        public static bool HasFirstStrikeStep(GameState state, CombatPair pair)
        {
            bool attackerFs = StatsCalculator.Compute(state, pair.Attacker).Has(Keywords.FirstStrike);
            bool blockerFs = StatsCalculator.Compute(state, pair.Blocker).Has(Keywords.FirstStrike);
            return attackerFs != blockerFs;
        }

        /// <summary>
        /// This is only meaningful when HasFirstStrikeStep is true. Outside that, a false result
        /// does not mean the blocker strikes first.
        /// </summary>
        public static bool AttackerStrikesFirst(GameState state, CombatPair pair)
        {
            return StatsCalculator.Compute(state, pair.Attacker).Has(Keywords.FirstStrike);
        }

        /// <summary>
        /// Trample: lethal assigned first to the blocker, rest to the defending player.
        /// </summary>
        public static (int AssignedToBlocker, int ToDefender) SplitTrampleDamage(
            GameState state, CreatureInstance attacker, CreatureInstance blocker)
        {
            CreatureStats attackerStats = StatsCalculator.Compute(state, attacker);
            CreatureStats blockerStats = StatsCalculator.Compute(state, blocker);
            if (!attackerStats.Has(Keywords.Trample))
            {
                return (attackerStats.Attack, 0);
            }

            // Lethal is the remaining health, never below 0. With health 2 and Damage 3, lethal is
            // 0, so a trampler sends all of its attack to the player.
            int lethalToBlocker = blockerStats.Health - blocker.Damage;
            if (lethalToBlocker < 0)
            {
                lethalToBlocker = 0;
            }

            // If the attack is no more than lethal, all of it goes to the blocker. A non-trampler
            // returns its whole attack, even 0 or less, with 0 to the player.
            if (attackerStats.Attack <= lethalToBlocker)
            {
                return (attackerStats.Attack, 0);
            }

            return (lethalToBlocker, attackerStats.Attack - lethalToBlocker);
        }
    }
}
