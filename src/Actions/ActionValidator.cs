/*
 * Checks, without changing any state, whether a GameAction legally answers the open
 * PendingDecision. Validate dispatches on the decision's runtime type and passes the action to a
 * check for that decision. Each check first tests the action's type, then that the named card,
 * rune or creature is the player's own, and finally whether the player can pay, through
 * GameOps.CanPay. The result is null when the action is legal, otherwise an error key string. The
 * first failing test wins, so the order of the tests decides which key a caller sees.
 */
using System.Collections.Generic;
using System.Linq;
using Averrunes.Cards;
using Averrunes.Engine.Effects;
using Averrunes.Engine.Rules;
using Averrunes.Engine.State;

namespace Averrunes.Engine.Actions;

// ActionValidator entscheidet ohne Zustandsaenderung, ob eine Antwort auf die aktuelle Entscheidung
// zulaessig ist.

public static partial class ActionValidator
{
    // Validate liefert null bei Zulaessigkeit, sonst den Fehler-Schluessel.
    public static string? Validate(GameState state, ICardEffects effects, PendingDecision pending, GameAction action)
    {
        // Arms are matched top to bottom on the decision's runtime type, and any subtype not
        // listed falls to the discard arm, error.unknownDecision. A mulligan decision accepts
        // every MulliganAction, whether or not it takes the mulligan.
        return pending switch
        {
            MulliganDecision => action is MulliganAction ? null : "error.expectedMulligan",
            NourishDecision nourish => ValidateNourish(state, nourish, action),
            MainPhaseDecision => ValidateMainPhase(state, effects, action),
            DeclareAttackersDecision attackers => ValidateAttackers(attackers, action),
            DeclareBlockersDecision blockers => ValidateBlockers(state, blockers, action),
            ChooseDecision choose => ValidateChoose(choose, action),
            OrderCardsDecision order => ValidateOrder(order, action),
            _ => "error.unknownDecision",
        };
    }

    private static string? ValidateNourish(GameState state, NourishDecision decision, GameAction action)
    {
        if (action is not NourishAction nourish)
        {
            return "error.expectedNourish";
        }

        // Only runes listed as undecided can be answered. An answer that declines, with Pay false,
        // is legal once this test passes.
        if (!decision.UndecidedRunes.Contains(nourish.Rune))
        {
            return "error.nourish.runeNotActive";
        }

        if (nourish.Pay)
        {
            PlayerState player = state.Player(decision.PlayerIndex);
            // Being listed is not enough when paying: the player must also hold the rune, and a
            // miss reuses the runeNotActive key.
            HighRuneInstance? rune = player.FindRune(nourish.Rune);
            if (rune == null)
            {
                return "error.nourish.runeNotActive";
            }

            // Whether the rune can be paid for is decided wholly by NourishRules.CanAfford.
            if (!NourishRules.CanAfford(player, rune))
            {
                return "error.notEnoughMana";
            }
        }

        return null;
    }

    private static string? ValidateBlockers(GameState state, DeclareBlockersDecision decision, GameAction action)
    {
        if (action is not DeclareBlockersAction declare)
        {
            return "error.expectedBlockers";
        }

        PlayerState player = state.Player(decision.PlayerIndex);
        // Ids that no longer resolve to a creature are dropped without an error, so blocks are
        // judged only against attackers still found. The Select with ! only narrows the type after
        // the null filter.
        List<CreatureInstance> attackers = decision.AttackerIds
            .Select(id => state.FindCreature(id))
            .Where(c => c != null)
            .Select(c => c!)
            .ToList();
        // Block legality for this player's creatures and assignments is decided entirely by
        // CombatRules.ValidateBlocks.
        return CombatRules.ValidateBlocks(state, player, attackers, declare.Assignments);
    }

    private static string? ValidateMainPhase(GameState state, ICardEffects effects, GameAction action)
    {
        // Every main-phase test reads the active player's hand, mana and creatures; the action's
        // own PlayerIndex is not consulted here.
        PlayerState player = state.Active;
        switch (action)
        {
            // Ending the main phase needs no further test.
            case EndMainPhaseAction:
                return null;
            case PlayCreatureAction play:
            {
                CardInstance? card = player.FindHandCard(play.HandCardInstanceId);
                if (card == null)
                {
                    return "error.cardNotInHand";
                }

                if (card.Definition is not CreatureDefinition creature)
                {
                    return "error.notACreature";
                }

                // The total is the printed cost plus any borrow surcharge; for example, a creature
                // costing 3 with a surcharge of 1 needs CanPay for 4.
                int cost = creature.ManaCost + MainPhaseRules.BorrowSurcharge(player, card);
                if (!GameOps.CanPay(player, cost))
                {
                    return "error.notEnoughMana";
                }

                return null;
            }
            case CastSpellAction cast:
            {
                CardInstance? card = player.FindHandCard(cast.HandCardInstanceId);
                if (card == null)
                {
                    return "error.cardNotInHand";
                }

                if (card.Definition is not SpellDefinition spell)
                {
                    return "error.notASpell";
                }

                // A spell is priced at the minimum cost that the effects layer reports for the
                // chosen invocation form, plus the surcharge. The test therefore passes when that
                // cheapest cost for the form is affordable.
                int cost = effects.MinimumSpellCost(state, player, spell, cast.Form)
                    + MainPhaseRules.BorrowSurcharge(player, card);
                if (!GameOps.CanPay(player, cost))
                {
                    return "error.notEnoughMana";
                }

                return null;
            }
            case PlaceShardAction place:
            {
                CardInstance? card = player.FindHandCard(place.HandCardInstanceId);
                if (card == null)
                {
                    return "error.cardNotInHand";
                }

                if (card.Definition is not ShardDefinition shard)
                {
                    return "error.notAShard";
                }

                // Cost is tested before any attach target, so an unaffordable shard reports
                // notEnoughMana even when its target is also bad.
                int cost = MainPhaseRules.ShardPlacementCost(player, shard)
                    + MainPhaseRules.BorrowSurcharge(player, card);
                if (!GameOps.CanPay(player, cost))
                {
                    return "error.notEnoughMana";
                }

                if (place.AttachToCreatureId != null)
                {
                    // When the target is null, both attach tests are skipped and the shard is
                    // placed without being attached.
                    if (!ShardRules.IsAttachable(shard.Id))
                    {
                        return "error.shard.notAttachable";
                    }

                    // The target is looked up only among this player's own creatures, so an
                    // opponent's creature id fails with attachTargetNotYours.
                    if (player.FindCreature(place.AttachToCreatureId.Value) == null)
                    {
                        return "error.shard.attachTargetNotYours";
                    }
                }

                return null;
            }
            case LayManaStoneAction stone:
            {
                CardInstance? card = player.FindHandCard(stone.HandCardInstanceId);
                if (card == null)
                {
                    return "error.cardNotInHand";
                }

                // Jeder Splitter kann als Manastein gelegt werden.
                if (card.Definition is not ShardDefinition)
                {
                    return "error.manaStone.notAShard";
                }

                // The once-per-turn flag is tested before the stone limit, so a player who is at
                // the limit and has already laid a stone this turn sees alreadyLaidThisTurn.
                if (player.ManaStoneLaidThisTurn)
                {
                    return "error.manaStone.alreadyLaidThisTurn";
                }

                // Because the test is >=, a count already equal to MaxManaStones refuses one more
                // stone.
                if (player.ManaStoneCount >= GameConstants.MaxManaStones)
                {
                    return "error.manaStone.limitReached";
                }

                // Ein Manastein kostet nichts Extra, ein geborgter Splitter aber seine Miete.
                int stoneCost = MainPhaseRules.BorrowSurcharge(player, card);
                if (!GameOps.CanPay(player, stoneCost))
                {
                    return "error.notEnoughMana";
                }

                return null;
            }
            case ForgeAction forge:
                // Forging is judged wholly by MainPhaseRules.ValidateForge, from the chosen rune
                // and shard instance ids.
                return MainPhaseRules.ValidateForge(player, forge.Rune, forge.ShardInstanceIds);
            default:
                // Any other action type, such as a combat declaration or a ChooseAction, is
                // refused during the main phase.
                return "error.notAMainPhaseAction";
        }
    }
}
