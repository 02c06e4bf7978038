// CardEffects — the single implementation of the Rules Module: casting a spell and resolving card
// triggers. Modeled as coroutines: the engine drives them and feeds back decisions.
using System.Collections.Generic;
using Averrunes.Cards;
using Averrunes.Engine.Actions;
using Averrunes.Engine.Rules;
using Averrunes.Engine.State;

namespace Averrunes.Engine.Effects;

/// <summary>The engine's single <see cref="ICardEffects"/>; a singleton because it holds no state.</summary>
public sealed class CardEffects : ICardEffects
{
    /// <summary>The shared instance wired into the engine.</summary>
    public static readonly CardEffects Instance = new();

    /// <summary>
    /// Delegates straight to the spell scripts; this class adds no state or checks of its own.
    /// </summary>
    public IEnumerator<object> CastSpell(EffectContext context, CardInstance card,
                                         SpellDefinition spell, InvocationForm form) =>
        SpellScripts.Resolve(context, card, spell, form);

    public int MinimumSpellCost(GameState state, PlayerState caster,
                                SpellDefinition spell, InvocationForm form) =>
        SpellRules.MinimumCost(state, caster, spell, form);

    /// <summary>
    /// Runs as a coroutine. Each yielded decision pauses the trigger until the engine feeds back
    /// the answer. Card ids with no case yield nothing and have no effect.
    /// </summary>
    public IEnumerator<object> OnCreatureEntered(EffectContext ctx, CreatureInstance creature)
    {
        switch (creature.CardId)
        {
            // "When this entity enters the game: Regain X Health."
            case "novizin-von-gruntal": EffectPrimitives.Heal(ctx, ctx.Controller, 1); break;
            case "dorfheilerin":        EffectPrimitives.Heal(ctx, ctx.Controller, 2); break;
            case "rudelmutter":         EffectPrimitives.Heal(ctx, ctx.Controller, 3); break;

            // "…Regain A Health and draw a card."
            case "konigin-elara":
                EffectPrimitives.Heal(ctx, ctx.Controller, 3);
                EffectPrimitives.Draw(ctx, ctx.Controller);
                break;

            // "Upon entering the game: Regain 5 health and your opponent also regains 5 health."
            case "theron-der-wahrer":
                EffectPrimitives.Heal(ctx, ctx.Controller, 5);
                EffectPrimitives.Heal(ctx, ctx.Enemy, 5);
                break;

            // "Upon entering the game, draw a card."
            case "elben-seherin":
            case "elben-gelehrte":
            case "gelehrter-von-valandor":
                EffectPrimitives.Draw(ctx, ctx.Controller);
                break;
            case "meister-der-schriften":
                EffectPrimitives.Draw(ctx, ctx.Controller, 2);
                break;

            // "When played, look at the top card of your deck. Put it back in any order."
            case "feldschreiber":
                // The yielded value goes to the engine to drive before this trigger finishes.
                yield return EffectPrimitives.LookAtTop(ctx, 1, false, "prompt.lookAtTop");
                break;

            // "When played: Look at the top 2 cards of your deck. Put them back in any order."
            case "fahrender-handler":
                yield return EffectPrimitives.LookAtTop(ctx, 2, false, "prompt.orderTopCards");
                break;

            // "When played: Look at the top 3 cards of your deck. Put them back in any order."
            case "alwin-der-schreiber":
                yield return EffectPrimitives.LookAtTop(ctx, 3, false, "prompt.orderTopCards");
                break;

            // "When played: Your opponent puts a random card from their hand on the top of their deck."
            case "anfuhrer-der-habichte":
                yield return EffectPrimitives.OpponentPutsHandCardOnTopOfDeck(ctx);
                break;

            // "When played: Forces your opponent to discard a random card."
            case "gedankenbrecher":
                yield return EffectPrimitives.Discard(ctx, ctx.Enemy, 1);
                break;
            // "When played: Force your opponent to discard 2 random cards from their hand."
            case "stimme-des-rates":
                yield return EffectPrimitives.Discard(ctx, ctx.Enemy, 2);
                break;

            // "When played, your other Creatures gain +1 Attack for the round."
            case "kriegstrommler":
                // Iterates a snapshot so the loop survives any change to the row while buffing.
                // The entering creature is excluded by instance id, not card id, so a second copy
                // of the same card is still buffed.
                foreach (var ally in new List<CreatureInstance>(ctx.Controller.CreatureRow))
                    if (ally.InstanceId != creature.InstanceId)
                        EffectPrimitives.Buff(ctx, ally, attack: 1, lifetime: ctx.UntilEndOfRound);
                break;

            // "When this creature enters the game: Remove all ongoing runes of 1 target opposing creature."
            case "bannmeisterin":
                yield return DebuffOneEnemyCreature(ctx, -2);
                break;
            // "When this entity enters the game: Put 1 enemy creature with mana cost less than 2 to its owners hand."
            case "wahrturm-magistra":
                yield return BounceEnemyCreature(ctx, 1);
                break;
            // "When this entity enters the game: Put 1 enemy creature to its owners hand and draw a card."
            case "erzgelehrte-des-rates":
                // The nested choice runs first. The draw below still follows when it fizzles,
                // because that only ends the inner coroutine.
                yield return BounceEnemyCreature(ctx, null);
                EffectPrimitives.Draw(ctx, ctx.Controller);
                break;
            // "When played: Steal 1 placed runic shard from the opposing player."
            case "die-stille-hand":
                yield return StealEnemyShard(ctx);
                break;
            // "When played: Put all placed runic shards of all players into the graveyard without effect."
            case "der-aschgraue":
                // Needs no choice, so nothing is yielded.
                SweepAllPlacedShards(ctx);
                break;

            // "Upon entering: Regain 2 health."
            case "glueckliches-schweinchen": EffectPrimitives.Heal(ctx, ctx.Controller, 2); break;

            // "When played: Choose an entity in the middle. Destroy the entity without effect."
            case "entlaufene-ziege":
                yield return GoatEatsAShard(ctx);
                break;
        }
    }

    // "Choose an entity in the middle. Destroy the entity without effect."
    private static IEnumerator<object> GoatEatsAShard(EffectContext ctx)
    {
        var options = new List<int>();
        foreach (var s in ctx.State.AllShards) options.Add(s.InstanceId);
        // Fizzles before asking, since there is nothing to choose.
        if (options.Count == 0) { ctx.Fizzle(); yield break; }
        var decision = ctx.Choose("prompt.chooseShard", ChoiceScope.Shards, options, 1, 1);
        // Choose returns null only when options are fewer than the minimum.
        if (decision == null) { ctx.Fizzle(); yield break; }
        // Once resumed, decision.Single holds the picked instance id.
        yield return decision;
        var shard = ctx.State.FindShard(decision.Single);
        // The shard may have left play before the answer arrived; the effect then ends quietly
        // without fizzling.
        if (shard == null) yield break;

        GameOps.ShardToGraveyard(ctx.State, shard, "entlaufene-ziege");
        // Removing a shard can change creature stats, so deaths are checked right after.
        GameOps.CheckDeaths(ctx.State);
    }

    // Gives 1 chosen enemy creature an attack change until the controller's next turn.
    private static IEnumerator<object> DebuffOneEnemyCreature(EffectContext ctx, int attackPenalty)
    {
        var options = new List<int>();
        foreach (var c in ctx.Enemy.CreatureRow) options.Add(c.InstanceId);
        var decision = ctx.Choose("prompt.chooseEnemyCreature", ChoiceScope.Creatures, options, 1, 1);
        if (decision == null) { ctx.Fizzle(); yield break; }
        yield return decision;
        var target = ctx.Creature(decision.Single);
        if (target != null) EffectPrimitives.Buff(ctx, target, attack: attackPenalty, lifetime: ctx.UntilMyNextTurn);
    }
    private static IEnumerator<object> BounceEnemyCreature(EffectContext ctx, int? maxManaCost)
    {
        var options = new List<int>();
        foreach (var c in ctx.Enemy.CreatureRow)
            if (maxManaCost == null || c.Definition.ManaCost <= maxManaCost) options.Add(c.InstanceId);

        var decision = ctx.Choose("prompt.chooseEnemyCreature", ChoiceScope.Creatures, options, 1, 1);
        if (decision == null) { ctx.Fizzle(); yield break; }
        yield return decision;
        var target = ctx.Creature(decision.Single);
        if (target != null) EffectPrimitives.ReturnToHand(ctx, target);
    }
    private static IEnumerator<object> StealEnemyShard(EffectContext ctx)
    {
        var options = new List<int>();
        foreach (var s in ctx.Enemy.ShardRow) options.Add(s.InstanceId);
        var decision = ctx.Choose("prompt.chooseEnemyShard", ChoiceScope.Shards, options, 1, 1);
        if (decision == null) { ctx.Fizzle(); yield break; }
        yield return decision;
        var shard = ctx.State.FindShard(decision.Single);
        if (shard == null) yield break;

        // Detach happens before the shard changes rows and controller, so anything attached is
        // cleared under the old owner.
        GameOps.Detach(ctx.State, shard);
        ctx.Enemy.ShardRow.Remove(shard);
        // The controller index must match the row the shard now sits in.
        shard.ControllerIndex = ctx.ControllerIndex;
        ctx.Controller.ShardRow.Add(shard);
        // The event is attributed to the thief's seat.
        ctx.State.Emit(GameEventKind.ShardStolen, ctx.ControllerIndex, shard.InstanceId, 0, shard.CardId, detail: "die-stille-hand");
        // Losing or gaining a shard can change stats on both sides.
        GameOps.CheckDeaths(ctx.State);
    }

    // "Put all placed runic shards of all players into the graveyard without effect." (Der Aschgraue)
    private static void SweepAllPlacedShards(EffectContext ctx)
    {
        // Iterates a snapshot because moving a shard to the graveyard changes the live shard list.
        foreach (var shard in new List<ShardInstance>(ctx.State.AllShards))
            GameOps.ShardToGraveyard(ctx.State, shard, "der-aschgraue");
    }

    public IEnumerator<object> OnShardPlaced(EffectContext ctx, ShardInstance shard)
    {
        switch (shard.CardId)
        {
            case "splitter-der-quelle":
                EffectPrimitives.Heal(ctx, ctx.Controller, 2);
                yield break;

            case "splitter-der-einsicht":
                yield return EffectPrimitives.LookAtTop(ctx, 1, true, "prompt.lookAtTop");
                yield break;

            case "splitter-des-kriegers":
            {
                var options = new List<int>();
                foreach (var c in ctx.State.AllCreatures) options.Add(c.InstanceId);
                var decision = ctx.Choose("prompt.chooseCreature", ChoiceScope.Creatures, options, 1, 1);
                if (decision == null) { ctx.Fizzle(); yield break; }
                yield return decision;
                var target = ctx.Creature(decision.Single);
                // Positional arguments, +1 and +1, lasting until end of round. Any creature on
                // either side may be chosen.
                if (target != null) EffectPrimitives.Buff(ctx, target, 1, 1, ctx.UntilEndOfRound);
                yield break;
            }

            case "splitter-des-windes":
            {
                // Only the controller's own creatures are offered. With none, the choice is null
                // and the trigger fizzles.
                var decision = ctx.Choose("prompt.chooseOwnCreature", ChoiceScope.Creatures, ctx.OwnCreatures(), 1, 1);
                if (decision == null) { ctx.Fizzle(); yield break; }
                yield return decision;
                var target = ctx.Creature(decision.Single);
                if (target != null) EffectPrimitives.MakeReady(ctx, target);
                yield break;
            }

            case "splitter-des-eids":
                yield return DebuffOneEnemyCreature(ctx, -1);
                yield break;
        }
    }

    public IEnumerator<object> OnMainPhaseBegin(EffectContext ctx, PlayerState player)
    {
        // Only this rune master has a main-phase trigger. Every other player returns at once.
        if (player.RuneMaster.Id != "der-lausbube") yield break;

        var opponent = ctx.State.Player(player.OpponentIndex);
        if (opponent.Graveyard.Count == 0) yield break;

        // The last element is the most recently added graveyard card. For example, with 4 cards it
        // takes index 3.
        var card = opponent.Graveyard[opponent.Graveyard.Count - 1];
        opponent.Graveyard.Remove(card);
        player.Hand.Add(card);
        // The instance id is recorded so the card stays identifiable as borrowed while it sits in
        // this hand.
        player.BorrowedCardIds.Add(card.InstanceId);
        ctx.State.Emit(GameEventKind.CardBorrowed, player.Index, card.InstanceId, 0, card.CardId);
    }

    public IEnumerator<object> OnEndPhaseBegin(EffectContext ctx, PlayerState player)
    {
        // Iterates a snapshot because returning a creature to hand removes it from the row
        // mid-loop.
        foreach (var creature in new List<CreatureInstance>(player.CreatureRow))
        {
            // Each creature gets its own context so events and fizzles name that creature as the
            // source.
            var creatureCtx = new EffectContext(ctx.State, ctx.Shuffler, player.Index, creature.CardId);
            switch (creature.CardId)
            {
                case "uralter-hainwachter":
                    EffectPrimitives.Heal(creatureCtx, player, 2);
                    break;
                case "panischer-hahn":
                    EffectPrimitives.ReturnToHand(creatureCtx, creature);
                    break;
            }
        }
        yield break;
    }

    public IEnumerator<object> AfterNourish(EffectContext ctx, PlayerState player)
    {
        // Heals only if the Vitality rune exists and was nourished during this phase.
        var rune = player.FindRune(Rune.Vitality);
        if (rune != null && rune.NourishedThisPhase)
            EffectPrimitives.Heal(new EffectContext(ctx.State, ctx.Shuffler, player.Index, "hohe-rune-der-lebenskraft"),
                                  player, GameConstants.VitalityRuneHeal, false);
        yield break;
    }

    public IEnumerator<object> AfterSpellResolved(EffectContext ctx, PlayerState caster,
                                                  SpellDefinition spell, InvocationForm form)
    {
        switch (caster.RuneMaster.Id)
        {
            case "der-runenklingen-meister":
            {
                var context = new EffectContext(ctx.State, ctx.Shuffler, caster.Index, "der-runenklingen-meister");
                var decision = context.Choose("prompt.chooseOwnCreature", ChoiceScope.Creatures, context.OwnCreatures(), 1, 1);
                // Breaking out of the switch still reaches the Gu-form flag update at the end.
                if (decision == null)
                {
                    context.Fizzle();
                    break;
                }
                yield return decision;
                var target = context.Creature(decision.Single);
                if (target != null) EffectPrimitives.Buff(context, target, attack: 1, lifetime: context.UntilEndOfRound);
                break;
            }

            case "die-gelehrte-des-wahrturms":
                // The look-at-top bonus fires at most once per turn, on the first Gu-form cast.
                // Any earlier Gu cast this turn has already set the flag.
                if (form == InvocationForm.Gu && !caster.HasCastGuFormThisTurn)
                {
                    // The flag is set before yielding, so the bonus cannot fire twice even if
                    // another Gu cast resolves first.
                    caster.HasCastGuFormThisTurn = true;
                    var context = new EffectContext(ctx.State, ctx.Shuffler, caster.Index, "die-gelehrte-des-wahrturms");
                    yield return EffectPrimitives.LookAtTop(context, 1, true, "prompt.lookAtTop");
                }
                break;
        }

        // Every Gu-form cast marks the turn, whatever the rune master, so later casts see it.
        if (form == InvocationForm.Gu) caster.HasCastGuFormThisTurn = true;
    }
}
