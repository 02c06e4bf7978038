/*
 * Resolves cast spells as step-by-step scripts. Resolve takes the card out of its controller's
 * hand, lets Dispatch pick a per-spell iterator by the spell's Id, yields that iterator as one
 * nested item and sends the card to the graveyard afterwards. Each script yields ChooseDecision
 * objects for its consumer to fill in, plus the value of cast.Pay(), then applies its effect
 * through EffectPrimitives and GameOps, scaled by the InvocationForm. Targeted scripts share one
 * order: build the choice, and if it is null pay and fizzle; otherwise yield it, pay, look the
 * targets up again and act only on those found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Averrunes.Engine.Actions;
using Averrunes.Engine.Rules;
using Averrunes.Engine.State;
using Averrunes.Cards;

namespace Averrunes.Engine.Effects
{
    public static class SpellScripts
    {
        /// <summary>
        /// Detail string on the TriggerFizzled event that PayOnly emits, which separates a fizzle
        /// caused by an id with no script from a fizzle inside a script.
        /// </summary>
        internal const string MissingScriptMarker = "missingScript";

        /// <summary>
        /// Entry point for a spell's resolution. The SpellCast built here is the single state
        /// object handed to whichever script runs, and the steps happen in order: remove from hand,
        /// run the script, move to graveyard.
        /// </summary>
        public static IEnumerator<object> Resolve(EffectContext context, CardInstance card, SpellDefinition spell, InvocationForm form)
        {
            var cast = new SpellCast(context, card, spell, form);
            // Removing the card before dispatch means scripts that read the caster's hand, such as
            // Reordering, never offer the spell card itself as a choice.
            context.Controller.Hand.Remove(card);
            // The chosen script is yielded as one object rather than iterated here, so the
            // consumer of Resolve receives it as a nested IEnumerator and decides how its own
            // yields are handled.
            yield return Dispatch(cast);
            // Runs only when the consumer resumes Resolve after the nested script, so the card
            // reaches the graveyard after the spell's effects have been applied.
            cast.ToGraveyard();
        }

        /// <summary>
        /// Dispatch is not an iterator itself, so the switch runs at once when it is called. The
        /// returned script's body runs only when that script is enumerated. Matching is an exact,
        /// case-sensitive string comparison on the spell Id.
        /// </summary>
        private static IEnumerator<object> Dispatch(SpellCast cast)
        {
            switch (cast.Spell.Id)
            {
                case "kriegsruf": return WarCry(cast);
                case "klingensturm": return BladeStorm(cast);
                case "zorn-der-recken": return WrathOfHeroes(cast);
                case "sturmangriff": return Charge(cast);
                case "heldenmut": return Heroism(cast);
                case "nebelschleier": return MistVeil(cast);
                case "fallstrick": return Snare(cast);
                case "klingenfinte": return BladeFeint(cast);
                case "zweiter-atem": return SecondWind(cast);
                case "ausweichrolle": return DodgeRoll(cast);
                case "segen-der-quelle": return BlessingOfTheSpring(cast);
                case "rindenhaut": return Barkskin(cast);
                case "kreis-des-lebens": return CircleOfLife(cast);
                case "erneuerung": return Renewal(cast);
                case "naturgewalt": return ForceOfNature(cast);
                case "gedankenblitz": return MindFlash(cast);
                case "ruckruf": return Recall(cast);
                case "vorausschau": return Foresight(cast);
                case "studien-der-meister": return StudiesOfTheMasters(cast);
                case "neuordnung": return Reordering(cast);
                case "siegel-der-stille": return SealOfSilence(cast);
                case "zwang": return Compulsion(cast);
                case "lahmender-eid": return ParalysingOath(cast);
                case "machtwort": return WordOfPower(cast);
                case "standhaftigkeit": return Steadfastness(cast);
                // Any Id not listed here still resolves: it pays and reports the missing script
                // instead of throwing.
                default: return PayOnly(cast);
            }
        }

        /// <summary>
        /// Pays the full cost first and then emits TriggerFizzled for the caster with the spell Id,
        /// so an unscripted spell costs the same as a scripted one but does nothing.
        /// </summary>
        private static IEnumerator<object> PayOnly(SpellCast cast)
        {
            yield return cast.Pay();
            cast.State.Emit(GameEventKind.TriggerFizzled, cast.Caster.Index, cardId: cast.Spell.Id, detail: MissingScriptMarker);
        }

        /// <summary>
        /// Absolute gives every own creature +1 attack until end of round. The other forms choose
        /// own creatures and give each +2 attack. Celestial requires exactly one target; the
        /// remaining forms allow zero to three.
        /// </summary>
        private static IEnumerator<object> WarCry(SpellCast cast)
        {
            EffectContext ctx = cast.Context;
            if (cast.Form == InvocationForm.Absolute)
            {
                yield return cast.Pay();
                // The row is copied with ToList before the loop, so effects that change the row
                // during the loop cannot invalidate the enumeration.
                foreach (CreatureInstance c in cast.Caster.CreatureRow.ToList())
                {
                    EffectPrimitives.Buff(ctx, c, 1, 0, ctx.UntilEndOfRound);
                }
                yield break;
            }
            int maxTargets = cast.Form == InvocationForm.Celestial ? 1 : 3;
            // A minimum of zero lets the non-Celestial forms be cast with no creature chosen; the
            // spell is still paid and simply buffs nothing.
            ChooseDecision targets = cast.ChooseOwn(cast.Form == InvocationForm.Celestial ? 1 : 0, maxTargets, "prompt.chooseOwnCreature");
            // When the chooser returns null, the cost is still paid before the spell fizzles, so a
            // cast that cannot take its choice is not free. Every targeted script repeats this
            // branch.
            if (targets == null)
            {
                yield return cast.Pay();
                ctx.Fizzle();
                yield break;
            }
            yield return targets;
            // Payment is yielded only after the decision has been yielded and filled in, so the
            // targets are fixed before the cost is taken.
            yield return cast.Pay();
            foreach (CreatureInstance c in cast.Creatures(targets).ToList())
            {
                EffectPrimitives.Buff(ctx, c, 2, 0, ctx.UntilEndOfRound);
            }
        }

        /// <summary>
        /// Deals damage to one creature on either side, picked by form: Celestial 1, Absolute 3,
        /// any other form 5.
        /// </summary>
        private static IEnumerator<object> BladeStorm(SpellCast cast)
        {
            int damage = cast.Form == InvocationForm.Celestial ? 1 : cast.Form == InvocationForm.Absolute ? 3 : 5;
            ChooseDecision target = cast.ChooseAny(1, 1, "prompt.chooseCreature");
            if (target == null)
            {
                yield return cast.Pay();
                cast.Context.Fizzle();
                yield break;
            }
            yield return target;
            // Called between the choice and the payment, so whatever it records about enemy
            // targets is already in place when Pay runs. WordOfPower sets AffectsOpponent at the
            // same point for the same purpose.
            cast.NoteIfEnemyTargets(target.Chosen);
            yield return cast.Pay();
            // The chosen id is resolved again here. If no creature comes back, the cost has
            // already been paid and no damage is dealt.
            CreatureInstance creature = cast.Creature(target);
            if (creature != null)
            {
                GameOps.DealDamageToCreature(cast.State, creature, damage, cast.Spell.Id);
            }
        }

        /// <summary>
        /// Grants Trample until end of round to one own creature with a form-dependent buff:
        /// Celestial +0/+0 (keyword only), Absolute +2/+2, any other form +4/+0.
        /// </summary>
        private static IEnumerator<object> WrathOfHeroes(SpellCast cast)
        {
            EffectContext ctx = cast.Context;
            (int attack, int health) = cast.Form == InvocationForm.Celestial ? (0, 0)
                : cast.Form == InvocationForm.Absolute ? (2, 2) : (4, 0);
            ChooseDecision target = cast.ChooseOwn(1, 1, "prompt.chooseOwnCreature");
            if (target == null)
            {
                yield return cast.Pay();
                ctx.Fizzle();
                yield break;
            }
            yield return target;
            yield return cast.Pay();
            CreatureInstance creature = cast.Creature(target);
            if (creature != null)
            {
                EffectPrimitives.BuffAndGrant(ctx, creature, attack, health, Keywords.Trample, ctx.UntilEndOfRound);
            }
        }

        /// <summary>
        /// Sovereign readies every own creature without a choice. The other forms ready one chosen
        /// own creature, and Absolute also gives it +2 attack until end of round.
        /// </summary>
        private static IEnumerator<object> Charge(SpellCast cast)
        {
            EffectContext ctx = cast.Context;
            if (cast.Form == InvocationForm.Sovereign)
            {
                yield return cast.Pay();
                foreach (CreatureInstance c in cast.Caster.CreatureRow.ToList())
                {
                    EffectPrimitives.MakeReady(ctx, c);
                }
                yield break;
            }
            ChooseDecision target = cast.ChooseOwn(1, 1, "prompt.chooseOwnCreature");
            if (target == null)
            {
                yield return cast.Pay();
                ctx.Fizzle();
                yield break;
            }
            yield return target;
            yield return cast.Pay();
            CreatureInstance creature = cast.Creature(target);
            if (creature == null)
            {
                yield break;
            }
            EffectPrimitives.MakeReady(ctx, creature);
            if (cast.Form == InvocationForm.Absolute)
            {
                EffectPrimitives.Buff(ctx, creature, 2, 0, ctx.UntilEndOfRound);
            }
        }

        /// <summary>
        /// One own creature gets an equal attack and health buff until end of round: +1/+1 for
        /// Celestial, +3/+3 for Absolute, +5/+5 otherwise.
        /// </summary>
        private static IEnumerator<object> Heroism(SpellCast cast)
        {
            EffectContext ctx = cast.Context;
            int amount = cast.Form == InvocationForm.Celestial ? 1 : cast.Form == InvocationForm.Absolute ? 3 : 5;
            ChooseDecision target = cast.ChooseOwn(1, 1, "prompt.chooseOwnCreature");
            if (target == null)
            {
                yield return cast.Pay();
                ctx.Fizzle();
                yield break;
            }
            yield return target;
            yield return cast.Pay();
            CreatureInstance creature = cast.Creature(target);
            if (creature != null)
            {
                EffectPrimitives.Buff(ctx, creature, amount, amount, ctx.UntilEndOfRound);
            }
        }

        /// <summary>
        /// Absolute makes every own creature Unblockable until end of round. Celestial grants
        /// Unblockable to exactly one creature with no attack bonus. Other forms pick zero to three
        /// creatures and give each +1 attack and Unblockable.
        /// </summary>
        private static IEnumerator<object> MistVeil(SpellCast cast)
        {
            EffectContext ctx = cast.Context;
            if (cast.Form == InvocationForm.Absolute)
            {
                yield return cast.Pay();
                foreach (CreatureInstance c in cast.Caster.CreatureRow.ToList())
                {
                    EffectPrimitives.GrantKeyword(ctx, c, Keywords.Unblockable, ctx.UntilEndOfRound);
                }
                yield break;
            }
            bool isGu = cast.Form == InvocationForm.Celestial;
            ChooseDecision targets = cast.ChooseOwn(isGu ? 1 : 0, isGu ? 1 : 3, "prompt.chooseOwnCreature");
            if (targets == null)
            {
                yield return cast.Pay();
                ctx.Fizzle();
                yield break;
            }
            yield return targets;
            yield return cast.Pay();
            foreach (CreatureInstance c in cast.Creatures(targets).ToList())
            {
                int attack = isGu ? 0 : 1;
                EffectPrimitives.BuffAndGrant(ctx, c, attack, 0, Keywords.Unblockable, ctx.UntilEndOfRound);
            }
        }

        /// <summary>
        /// Taps enemy creatures: exactly two for Sovereign, exactly one otherwise. Every form
        /// except Celestial also sets SkipsNextUntap on each target.
        /// </summary>
        private static IEnumerator<object> Snare(SpellCast cast)
        {
            EffectContext ctx = cast.Context;
            int count = cast.Form == InvocationForm.Sovereign ? 2 : 1;
            ChooseDecision targets = cast.ChooseEnemy(count, count, "prompt.chooseEnemyCreature");
            if (targets == null)
            {
                yield return cast.Pay();
                ctx.Fizzle();
                yield break;
            }
            yield return targets;
            yield return cast.Pay();
            foreach (CreatureInstance c in cast.Creatures(targets).ToList())
            {
                EffectPrimitives.Tap(ctx, c);
                if (cast.Form != InvocationForm.Celestial)
                {
                    c.SkipsNextUntap = true;
                }
            }
        }

        /// <summary>
        /// Grants FirstStrike until end of round to one own creature: Celestial +0/+0, Absolute
        /// +1/+1, any other form +2/+0.
        /// </summary>
        private static IEnumerator<object> BladeFeint(SpellCast cast)
        {
            EffectContext ctx = cast.Context;
            (int attack, int health) = cast.Form == InvocationForm.Celestial ? (0, 0)
                : cast.Form == InvocationForm.Absolute ? (1, 1) : (2, 0);
            ChooseDecision target = cast.ChooseOwn(1, 1, "prompt.chooseOwnCreature");
            if (target == null)
            {
                yield return cast.Pay();
                ctx.Fizzle();
                yield break;
            }
            yield return target;
            yield return cast.Pay();
            CreatureInstance creature = cast.Creature(target);
            if (creature != null)
            {
                EffectPrimitives.BuffAndGrant(ctx, creature, attack, health, Keywords.FirstStrike, ctx.UntilEndOfRound);
            }
        }

        /// <summary>
        /// Sets SecondWindSelected on own creatures. Sovereign marks the whole row. Celestial marks
        /// exactly one, and other forms mark zero to two. The flag is only set here; acting on it
        /// happens outside this script.
        /// </summary>
        private static IEnumerator<object> SecondWind(SpellCast cast)
        {
            if (cast.Form == InvocationForm.Sovereign)
            {
                yield return cast.Pay();
                // Iterated directly rather than copied, since the loop only sets a flag and does
                // not change the row.
                foreach (CreatureInstance c in cast.Caster.CreatureRow)
                {
                    c.SecondWindSelected = true;
                }
                yield break;
            }
            int maxTargets = cast.Form == InvocationForm.Celestial ? 1 : 2;
            ChooseDecision targets = cast.ChooseOwn(cast.Form == InvocationForm.Celestial ? 1 : 0, maxTargets, "prompt.chooseOwnCreature");
            if (targets == null)
            {
                yield return cast.Pay();
                cast.Context.Fizzle();
                yield break;
            }
            yield return targets;
            yield return cast.Pay();
            foreach (CreatureInstance c in cast.Creatures(targets).ToList())
            {
                c.SecondWindSelected = true;
            }
        }

        /// <summary>
        /// One own creature, with the effect chosen by form. Celestial gives +0/+2 until end of
        /// round. Absolute gives +2/+2 and readies the creature. Any other form prevents all damage
        /// to it instead of buffing.
        /// </summary>
        private static IEnumerator<object> DodgeRoll(SpellCast cast)
        {
            EffectContext ctx = cast.Context;
            ChooseDecision target = cast.ChooseOwn(1, 1, "prompt.chooseOwnCreature");
            if (target == null)
            {
                yield return cast.Pay();
                ctx.Fizzle();
                yield break;
            }
            yield return target;
            yield return cast.Pay();
            CreatureInstance creature = cast.Creature(target);
            if (creature == null)
            {
                yield break;
            }
            if (cast.Form == InvocationForm.Celestial)
            {
                EffectPrimitives.Buff(ctx, creature, 0, 2, ctx.UntilEndOfRound);
            }
            else if (cast.Form == InvocationForm.Absolute)
            {
                EffectPrimitives.Buff(ctx, creature, 2, 2, ctx.UntilEndOfRound);
                EffectPrimitives.MakeReady(ctx, creature);
            }
            else
            {
                EffectPrimitives.PreventAllDamage(ctx, creature);
            }
        }

        /// <summary>
        /// No target: heals the caster by 3, 6 or 8 (Celestial, Absolute, other), with
        /// allowOverheal set so the amount is not capped by the caster's usual limit.
        /// </summary>
        private static IEnumerator<object> BlessingOfTheSpring(SpellCast cast)
        {
            int amount = cast.Form == InvocationForm.Celestial ? 3 : cast.Form == InvocationForm.Absolute ? 6 : 8;
            yield return cast.Pay();
            EffectPrimitives.Heal(cast.Context, cast.Caster, amount, allowOverheal: true);
        }

        /// <summary>
        /// Health-only buff lasting until the caster's next turn rather than end of round. Absolute
        /// gives every own creature +0/+2; the other forms give one creature +0/+2 for Celestial,
        /// or +0/+5.
        /// </summary>
        private static IEnumerator<object> Barkskin(SpellCast cast)
        {
            EffectContext ctx = cast.Context;
            if (cast.Form == InvocationForm.Absolute)
            {
                yield return cast.Pay();
                foreach (CreatureInstance c in cast.Caster.CreatureRow.ToList())
                {
                    EffectPrimitives.Buff(ctx, c, 0, 2, ctx.UntilMyNextTurn);
                }
                yield break;
            }
            int health = cast.Form == InvocationForm.Celestial ? 2 : 5;
            ChooseDecision target = cast.ChooseOwn(1, 1, "prompt.chooseOwnCreature");
            if (target == null)
            {
                yield return cast.Pay();
                ctx.Fizzle();
                yield break;
            }
            yield return target;
            yield return cast.Pay();
            CreatureInstance creature = cast.Creature(target);
            if (creature != null)
            {
                EffectPrimitives.Buff(ctx, creature, 0, health, ctx.UntilMyNextTurn);
            }
        }

        /// <summary>
        /// Pays before choosing, since the choice happens inside ReturnFromGraveyard. Celestial
        /// returns exactly one creature card of mana cost 2 or less. Absolute returns exactly one
        /// creature of any cost, and other forms return exactly two. Minimum and maximum are the
        /// same count.
        /// </summary>
        private static IEnumerator<object> CircleOfLife(SpellCast cast)
        {
            yield return cast.Pay();
            (Func<DeckCardDefinition, bool> filter, int count) = cast.Form == InvocationForm.Celestial
                ? (new Func<DeckCardDefinition, bool>(c => c is CreatureDefinition creature && creature.ManaCost <= 2), 1)
                : cast.Form == InvocationForm.Absolute
                    ? (new Func<DeckCardDefinition, bool>(c => c is CreatureDefinition), 1)
                    : (new Func<DeckCardDefinition, bool>(c => c is CreatureDefinition), 2);
            yield return EffectPrimitives.ReturnFromGraveyard(cast.Context, filter, count, count, "prompt.returnCreatureFromGraveyard");
        }

        /// <summary>
        /// Returns shard cards from the graveyard. Celestial requires exactly one, Absolute allows
        /// zero to two, and other forms allow zero to three.
        /// </summary>
        private static IEnumerator<object> Renewal(SpellCast cast)
        {
            yield return cast.Pay();
            (int minimum, int maximum) = cast.Form == InvocationForm.Celestial ? (1, 1)
                : cast.Form == InvocationForm.Absolute ? (0, 2) : (0, 3);
            yield return EffectPrimitives.ReturnFromGraveyard(cast.Context, c => c.Kind == CardKind.Shard, minimum, maximum, "prompt.returnShardFromGraveyard");
        }

        /// <summary>
        /// Buffs one own creature +2/+2, +3/+3 or +4/+4 until end of round. Only Sovereign also
        /// prevents all damage to it; Sovereign falls under the final branch of the amount, so it
        /// gets +4/+4.
        /// </summary>
        private static IEnumerator<object> ForceOfNature(SpellCast cast)
        {
            EffectContext ctx = cast.Context;
            int amount = cast.Form == InvocationForm.Celestial ? 2 : cast.Form == InvocationForm.Absolute ? 3 : 4;
            ChooseDecision target = cast.ChooseOwn(1, 1, "prompt.chooseOwnCreature");
            if (target == null)
            {
                yield return cast.Pay();
                ctx.Fizzle();
                yield break;
            }
            yield return target;
            yield return cast.Pay();
            CreatureInstance creature = cast.Creature(target);
            if (creature == null)
            {
                yield break;
            }
            EffectPrimitives.Buff(ctx, creature, amount, amount, ctx.UntilEndOfRound);
            if (cast.Form == InvocationForm.Sovereign)
            {
                EffectPrimitives.PreventAllDamage(ctx, creature);
            }
        }

        /// <summary>
        /// Pays, then the caster draws 1, 2 or 3 cards (Celestial, Absolute, other).
        /// </summary>
        private static IEnumerator<object> MindFlash(SpellCast cast)
        {
            int count = cast.Form == InvocationForm.Celestial ? 1 : cast.Form == InvocationForm.Absolute ? 2 : 3;
            yield return cast.Pay();
            EffectPrimitives.Draw(cast.Context, cast.Caster, count);
        }

        /// <summary>
        /// Returns creatures to their owner's hand: exactly two for Sovereign, exactly one
        /// otherwise. This script builds its choice through ctx.Choose with an explicit pool
        /// instead of ChooseOwn or ChooseAny.
        /// </summary>
        private static IEnumerator<object> Recall(SpellCast cast)
        {
            EffectContext ctx = cast.Context;
            int count = cast.Form == InvocationForm.Sovereign ? 2 : 1;
            // Celestial narrows the pool to creatures of mana cost 2 or less. For example, with
            // targetable creatures costing 1, 2 and 4, only the first two are offered.
            IReadOnlyList<int> pool = cast.Form == InvocationForm.Celestial ? FilterByCost(cast, 2) : AllTargetable(cast);
            ChooseDecision decision = ctx.Choose("prompt.chooseCreature", ChoiceScope.Creatures, pool, count, count);
            if (decision == null)
            {
                yield return cast.Pay();
                ctx.Fizzle();
                yield break;
            }
            yield return decision;
            cast.NoteIfEnemyTargets(decision.Chosen);
            yield return cast.Pay();
            foreach (CreatureInstance creature in ctx.Creatures(decision.Chosen).ToList())
            {
                EffectPrimitives.ReturnToHand(ctx, creature);
            }
        }

        /// <summary>
        /// The pool depends on cost: if the caster can afford the spell when it affects the
        /// opponent, any targetable creature is offered; otherwise only the caster's own creatures
        /// are.
        /// </summary>
        private static IReadOnlyList<int> AllTargetable(SpellCast cast)
        {
            bool canAfford = SpellRules.CanAffordAgainstOpponent(cast.State, cast.Caster, cast.Card, cast.Spell, cast.Form);
            return canAfford ? cast.Context.AnyTargetableCreature() : cast.Context.OwnCreatures();
        }

        /// <summary>
        /// Filters the same affordability-dependent pool by each creature's definition mana cost,
        /// keeping those at or below maxCost and returning a new list.
        /// </summary>
        private static IReadOnlyList<int> FilterByCost(SpellCast cast, int maxCost)
        {
            return AllTargetable(cast).Where(id => cast.State.FindCreature(id).Definition.ManaCost <= maxCost).ToList();
        }

        /// <summary>
        /// Pays, then looks at the caster's deck by form: Celestial views and reorders the top two
        /// cards, Absolute looks at the top four and takes one, and any other form searches the
        /// deck for a shard.
        /// </summary>
        private static IEnumerator<object> Foresight(SpellCast cast)
        {
            yield return cast.Pay();
            switch (cast.Form)
            {
                case InvocationForm.Celestial:
                    yield return EffectPrimitives.LookAtTop(cast.Context, 2, false, "prompt.orderTopCards");
                    break;
                case InvocationForm.Absolute:
                    yield return EffectPrimitives.LookAtTopAndTakeOne(cast.Context, 4);
                    break;
                default:
                    yield return EffectPrimitives.SearchDeckForShard(cast.Context);
                    break;
            }
        }

        private static IEnumerator<object> StudiesOfTheMasters(SpellCast cast)
        {
            yield return cast.Pay();
            (int minimum, int maximum) = cast.Form == InvocationForm.Celestial ? (1, 1)
                : cast.Form == InvocationForm.Absolute ? (0, 2) : (0, 3);
            // Returns spell cards from the graveyard, leaving out cards with this spell's own Id
            // so it cannot recover copies of itself. Counts: exactly one for Celestial, zero to
            // two for Absolute, zero to three otherwise.
            yield return EffectPrimitives.ReturnFromGraveyard(cast.Context, c => c.Kind == CardKind.Spell && c.Id != "studien-der-meister", minimum, maximum, "prompt.returnSpellFromGraveyard");
        }

        /// <summary>
        /// Pays, then trades cards in the caster's hand. Celestial discards one and draws one;
        /// Absolute and other forms follow their own rules below.
        /// </summary>
        private static IEnumerator<object> Reordering(SpellCast cast)
        {
            EffectContext ctx = cast.Context;
            yield return cast.Pay();
            switch (cast.Form)
            {
                case InvocationForm.Celestial:
                    yield return EffectPrimitives.Discard(ctx, cast.Caster, 1);
                    EffectPrimitives.Draw(ctx, cast.Caster, 1);
                    break;
                case InvocationForm.Absolute:
                {
                    // Choice ids are the instance ids of the cards now in hand, which no longer
                    // include the spell card.
                    List<int> hand = cast.Caster.Hand.Select(c => c.InstanceId).ToList();
                    // Caps the discard at two or the hand size. For example, a one-card hand
                    // allows zero or one discard, and an empty hand skips the choice and just
                    // draws one.
                    int maxDiscard = hand.Count < 2 ? hand.Count : 2;
                    int discarded = 0;
                    if (maxDiscard > 0)
                    {
                        ChooseDecision decision = ctx.Choose("prompt.discard", ChoiceScope.HandCards, hand, 0, maxDiscard);
                        yield return decision;
                        // Only cards still found in hand are discarded and counted, so drawing
                        // matches the cards actually discarded.
                        foreach (int cardId in decision.Chosen.ToList())
                        {
                            CardInstance discardCard = cast.Caster.FindHandCard(cardId);
                            if (discardCard != null)
                            {
                                GameOps.Discard(cast.State, cast.Caster, discardCard, cast.Spell.Id);
                                discarded++;
                            }
                        }
                    }
                    // Draws one more than was discarded. For example, discarding two draws three,
                    // and discarding none draws one.
                    EffectPrimitives.Draw(ctx, cast.Caster, discarded + 1);
                    break;
                }
                default:
                {
                    // The whole hand is discarded and exactly that many cards are drawn back; an
                    // empty hand draws nothing.
                    int discarded = EffectPrimitives.DiscardWholeHand(ctx, cast.Caster);
                    EffectPrimitives.Draw(ctx, cast.Caster, discarded);
                    break;
                }
            }
        }

        /// <summary>
        /// Sovereign targets an enemy high rune and raises its ExtraNourishCost by 2. The other
        /// forms target an enemy shard: Celestial silences it until the caster's next turn, and any
        /// other form returns it to its controller's hand.
        /// </summary>
        private static IEnumerator<object> SealOfSilence(SpellCast cast)
        {
            EffectContext ctx = cast.Context;
            if (cast.Form == InvocationForm.Sovereign)
            {
                // Runes are offered by their enum value cast to int, not by instance id, and the
                // chosen value is cast back to Rune to find the instance.
                var runeIds = ctx.Enemy.RuneArea.Select(r => (int)r.Rune).ToList();
                ChooseDecision runeChoice = ctx.Choose("prompt.chooseEnemyHighRune", ChoiceScope.HighRunes, runeIds, 1, 1);
                if (runeChoice == null)
                {
                    yield return cast.Pay();
                    ctx.Fizzle();
                    yield break;
                }
                yield return runeChoice;
                yield return cast.Pay();
                HighRuneInstance rune = ctx.Enemy.FindRune((Rune)runeChoice.Single);
                if (rune != null)
                {
                    rune.ExtraNourishCost += 2;
                    // Reuses the ShardSilenced event for the rune, with the rune's definition Id
                    // as the detail.
                    ctx.State.Emit(GameEventKind.ShardSilenced, ctx.Enemy.Index, cardId: cast.Spell.Id, detail: rune.Definition.Id);
                }
                yield break;
            }
            var shardIds = ctx.Enemy.ShardRow.Select(s => s.InstanceId).ToList();
            ChooseDecision choice = ctx.Choose("prompt.chooseEnemyShard", ChoiceScope.Shards, shardIds, 1, 1);
            if (choice == null)
            {
                yield return cast.Pay();
                ctx.Fizzle();
                yield break;
            }
            yield return choice;
            yield return cast.Pay();
            ShardInstance target = ctx.State.FindShard(choice.Single);
            if (target == null)
            {
                yield break;
            }
            if (cast.Form == InvocationForm.Celestial)
            {
                target.SilencedUntil = ctx.UntilMyNextTurn;
                ctx.State.Emit(GameEventKind.ShardSilenced, target.ControllerIndex, instanceId: target.InstanceId, cardId: cast.Spell.Id);
                // The death check runs right after silencing, so any deaths that follow from the
                // changed shard are handled within this resolution.
                GameOps.CheckDeaths(ctx.State);
            }
            else
            {
                GameOps.ShardToHand(ctx.State, target, cast.Spell.Id);
            }
        }

        /// <summary>
        /// Pays first, even when the enemy hand is empty; in that case the spell fizzles and
        /// nothing is discarded. Otherwise the enemy discards one card for Celestial and two for
        /// other forms.
        /// </summary>
        private static IEnumerator<object> Compulsion(SpellCast cast)
        {
            int count = cast.Form == InvocationForm.Celestial ? 1 : 2;
            yield return cast.Pay();
            if (cast.Enemy.Hand.Count == 0)
            {
                cast.Context.Fizzle();
                yield break;
            }
            if (cast.Form == InvocationForm.Sovereign)
            {
                // Only Sovereign emits a DeckLookedAt event tagged as a hand reveal, with the
                // enemy's hand size as the amount.
                cast.State.Emit(GameEventKind.DeckLookedAt, cast.Enemy.Index, amount: cast.Enemy.Hand.Count, cardId: cast.Spell.Id, detail: "handRevealed");
            }
            yield return EffectPrimitives.Discard(cast.Context, cast.Enemy, count);
        }

        /// <summary>
        /// Enemy creatures are flagged so they cannot attack on their controller's next turn.
        /// Celestial requires exactly one; Absolute allows zero to two and other forms zero to
        /// three. Targets are noted before paying.
        /// </summary>
        private static IEnumerator<object> ParalysingOath(SpellCast cast)
        {
            int maxTargets = cast.Form == InvocationForm.Celestial ? 1 : cast.Form == InvocationForm.Absolute ? 2 : 3;
            int minTargets = cast.Form == InvocationForm.Celestial ? 1 : 0;
            ChooseDecision targets = cast.ChooseEnemy(minTargets, maxTargets, "prompt.chooseEnemyCreature");
            if (targets == null)
            {
                yield return cast.Pay();
                cast.Context.Fizzle();
                yield break;
            }
            yield return targets;
            cast.NoteIfEnemyTargets(targets.Chosen);
            yield return cast.Pay();
            foreach (CreatureInstance creature in cast.Creatures(targets).ToList())
            {
                creature.CannotAttackNextControllerTurn = true;
            }
        }

        private static IEnumerator<object> WordOfPower(SpellCast cast)
        {
            EffectContext ctx = cast.Context;
            if (cast.Form == InvocationForm.Sovereign)
            {
                // Without Mana for the surcharge, no enemy is affected and the plain price is paid.
                var enemies = SpellRules.CanAffordAgainstOpponent(cast.State, cast.Caster, cast.Card, cast.Spell, cast.Form)
                    ? ctx.Enemy.CreatureRow.ToList()
                    : new List<CreatureInstance>();
                // AffectsOpponent is set only when at least one enemy will be hit, and before Pay,
                // so an empty enemy row pays the plain price.
                if (enemies.Count > 0)
                {
                    cast.AffectsOpponent = true;
                }
                yield return cast.Pay();
                foreach (CreatureInstance c in enemies)
                {
                    EffectPrimitives.Buff(ctx, c, -1, 0, ctx.UntilMyNextTurn);
                }
                yield break;
            }
            // The single-target forms lower one enemy creature's attack until the caster's next
            // turn: -2 for Celestial, -4 for the others.
            int penalty = cast.Form == InvocationForm.Celestial ? -2 : -4;
            ChooseDecision target = cast.ChooseEnemy(1, 1, "prompt.chooseEnemyCreature");
            if (target == null)
            {
                yield return cast.Pay();
                ctx.Fizzle();
                yield break;
            }
            yield return target;
            yield return cast.Pay();
            CreatureInstance creature = cast.Creature(target);
            if (creature != null)
            {
                EffectPrimitives.Buff(ctx, creature, penalty, 0, ctx.UntilMyNextTurn);
            }
        }

        /// <summary>
        /// Health buff until end of round. Absolute gives every own creature +0/+2. For one chosen
        /// own creature, Celestial gives +0/+2 and any other form +1/+3.
        /// </summary>
        private static IEnumerator<object> Steadfastness(SpellCast cast)
        {
            EffectContext ctx = cast.Context;
            if (cast.Form == InvocationForm.Absolute)
            {
                yield return cast.Pay();
                foreach (CreatureInstance c in cast.Caster.CreatureRow.ToList())
                {
                    EffectPrimitives.Buff(ctx, c, 0, 2, ctx.UntilEndOfRound);
                }
                yield break;
            }
            (int attack, int health) = cast.Form == InvocationForm.Celestial ? (0, 2) : (1, 3);
            ChooseDecision target = cast.ChooseOwn(1, 1, "prompt.chooseOwnCreature");
            if (target == null)
            {
                yield return cast.Pay();
                ctx.Fizzle();
                yield break;
            }
            yield return target;
            yield return cast.Pay();
            CreatureInstance creature = cast.Creature(target);
            if (creature != null)
            {
                EffectPrimitives.Buff(ctx, creature, attack, health, ctx.UntilEndOfRound);
            }
        }
    }
}
