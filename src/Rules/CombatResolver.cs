using System.Collections.Generic;
using Averrunes.Engine.State;

namespace Averrunes.Engine.Rules
{
    /// <summary>
    /// Combat damage assignment: First Strike Creatures deal their damage first, in a separate
    /// damage-only step; the remaining damage is then dealt simultaneously and deaths are
    /// checked afterwards. Trample splits at deal time, with the lethal threshold read at
    /// that step.
    /// </summary>
    public static class CombatResolver
    {
        /// <summary>
        /// The order is fixed. First strike damage goes on the creature at once, regular damage is
        /// worked out next from the state left by that step, and after-combat effects run last
        /// using the set of attackers that hit the player.
        /// </summary>
        public static void Resolve(
            GameState state,
            PlayerState attackerPlayer,
            PlayerState defenderPlayer,
            IReadOnlyList<CreatureInstance> attackers,
            IReadOnlyList<CombatPair> pairs)
        {
            // First Strike Step: exactly one of attacker/blocker has the keyword → that
            // side damages first. Such pairs skip that side in the regular step.
            HashSet<CombatPair> firstStrike = ResolveFirstStrike(state, pairs);

            HashSet<int> hitPlayer = ResolveRegularDamage(state, attackerPlayer,
                defenderPlayer, attackers, pairs, firstStrike);
            ResolveAfterCombat(state, attackerPlayer, hitPlayer);
        }

        // Exactly one of attacker/blocker has First Strike → that side deals its damage
        // first. The pair is returned so ResolveRegularDamage does not let that side deal
        // damage again.
        private static HashSet<CombatPair> ResolveFirstStrike(
            GameState state,
            IReadOnlyList<CombatPair> pairs)
        {
            var firstStrikeSteps = new HashSet<CombatPair>();
            foreach (CombatPair pair in pairs)
            {
                if (!CombatRules.HasFirstStrikeStep(state, pair))
                {
                    continue;
                }

                firstStrikeSteps.Add(pair);
                if (CombatRules.AttackerStrikesFirst(state, pair))
                {
                    (int assigned, _) = CombatRules.SplitTrampleDamage(state, pair.Attacker, pair.Blocker);
                    // Even in first strike a trampler deals only the blocker share. The part that
                    // would go to the player is dropped and is not added to player damage later.
                    GameOps.DealDamageToCreature(state, pair.Blocker, assigned, pair.Attacker.CardId);
                }
                else
                {
                    // A blocker striking first deals its full attack to the attacker. There is no
                    // trample split on this side.
                    GameOps.DealDamageToCreature(state, pair.Attacker, StatsCalculator.Compute(state, pair.Blocker).Attack, pair.Blocker.CardId);
                }
            }

            return firstStrikeSteps;
        }

        private static HashSet<int> ResolveRegularDamage(
            GameState state,
            PlayerState attackerPlayer,
            PlayerState defenderPlayer,
            IReadOnlyList<CreatureInstance> attackers,
            IReadOnlyList<CombatPair> pairs,
            HashSet<CombatPair> firstStrikeSteps)
        {
            var blocked = new HashSet<int>();
            foreach (CombatPair pair in pairs)
            {
                blocked.Add(pair.Attacker.InstanceId);
            }

            var hitPlayer = new HashSet<int>();
            int playerDirect = 0;

            // simultaneous (snapshot) damage assignment: blockers hit back, Trample splits.
            //
            // Trample split is chosen here (at deal time) but the damage is queued and applied
            // after the snapshot loop so a dying blocker does not clamp the player damage in the
            // same snapshot.
            var dealtToCreatures =
                new List<(CreatureInstance target, int amount, CreatureInstance source)>();

            foreach (CombatPair pair in pairs)
            {
                // A creature killed in the first strike step is no longer in its row. It deals no
                // regular damage, and no damage is dealt to it.
                bool liveAttacker = IsInPlay(state, pair.Attacker);
                bool liveBlocker = IsInPlay(state, pair.Blocker);
                // A pair is in the first strike set only when exactly one side had the keyword, so
                // checking AttackerStrikesFirst again shows which side already struck.
                bool attackerDidFirstStrike = firstStrikeSteps.Contains(pair)
                    && CombatRules.AttackerStrikesFirst(state, pair);
                bool blockerDidFirstStrike = firstStrikeSteps.Contains(pair)
                    && !CombatRules.AttackerStrikesFirst(state, pair);
                if (liveAttacker && liveBlocker && !attackerDidFirstStrike)
                {
                    (int assigned, int toDefender) = CombatRules.SplitTrampleDamage(state, pair.Attacker, pair.Blocker);
                    dealtToCreatures.Add((pair.Blocker, assigned, pair.Attacker));
                    if (toDefender > 0)
                    {
                        playerDirect += toDefender;
                        hitPlayer.Add(pair.Attacker.InstanceId);
                    }
                }

                if (liveBlocker && liveAttacker && !blockerDidFirstStrike)
                {
                    CreatureStats power = StatsCalculator.Compute(state, pair.Blocker);
                    dealtToCreatures.Add((pair.Attacker, power.Attack, pair.Blocker));
                }
            }

            // Unblocked attackers with 0 or less attack are skipped. They add no player damage and
            // do not count toward the Splitter draw.
            foreach (CreatureInstance attacker in attackers)
            {
                if (!blocked.Contains(attacker.InstanceId) && IsInPlay(state, attacker))
                {
                    CreatureStats power = StatsCalculator.Compute(state, attacker);
                    if (power.Attack > 0)
                    {
                        playerDirect += power.Attack;
                        hitPlayer.Add(attacker.InstanceId);
                    }
                }
            }

            // Damage is queued and applied only after all splits are chosen, and no deaths are
            // checked here. This makes regular damage simultaneous for every pair.
            foreach ((CreatureInstance target, int amount, CreatureInstance source) in dealtToCreatures)
            {
                GameOps.AddDamageWithoutDeathCheck(state, target, amount, source.CardId, source.InstanceId);
            }

            // All player damage is logged and taken as one life loss, not one loss per attacker.
            if (playerDirect > 0)
            {
                state.Emit(GameEventKind.CombatDamageDealt, defenderPlayer.Index,
                    amount: playerDirect);
                GameOps.LoseLife(state, defenderPlayer, playerDirect);
            }

            // Deaths are checked once, after all damage and the life loss. A creature killed in
            // this step still dealt its damage.
            GameOps.CheckDeaths(state);
            return hitPlayer;
        }

        private static void ResolveAfterCombat(
            GameState state,
            PlayerState attackerPlayer,
            HashSet<int> hitPlayer)
        {
            // Second Wind untaps are evaluated after damage resolution (an attacker that died
            // is no longer in play by then)
            foreach (CreatureInstance attacker in new List<CreatureInstance>(attackerPlayer.CreatureRow))
            {
                if (attacker.SecondWindSelected && attacker.AttackedThisTurn && attacker.IsTapped)
                {
                    attacker.IsTapped = false;
                    state.Emit(GameEventKind.CreatureUntapped, attackerPlayer.Index, attacker.InstanceId,
                        cardId: "zweiter-atem");
                }
            }

            // Splitter of the Spirit: the attacking player draws a card when the attached
            // Creature damaged the defending player this combat; once per turn
            foreach (ShardInstance shard in new List<ShardInstance>(attackerPlayer.ShardRow))
            {
                if (shard.CardId != "splitter-des-geistes" || shard.IsSilenced || shard.UsedThisTurn)
                {
                    continue;
                }

                if (shard.AttachedToCreatureId is { } attachedId
                    && hitPlayer.Contains(attachedId))
                {
                    shard.UsedThisTurn = true;
                    GameOps.Draw(state, attackerPlayer, 1, shard.CardId);
                }
            }
        }

        /// <summary>
        /// A reference check on the owner's row. A creature that died or left play returns false
        /// even while a pair still holds it.
        /// </summary>
        private static bool IsInPlay(GameState state, CreatureInstance creature)
        {
            return state.Player(creature.OwnerIndex).CreatureRow.Contains(creature);
        }
    }
}
