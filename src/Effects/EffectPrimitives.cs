using System.Collections.Generic;
using System.Linq;
using Averrunes.Cards;
using Averrunes.Engine.Actions;
using Averrunes.Engine.Rules;
using Averrunes.Engine.State;

namespace Averrunes.Engine.Effects;

/// <summary>Reusable building blocks the card effects are composed from: keyword/stat grants, <em>Bereit</em>, <em>Getappt</em>,
/// ziehen, abwerfen, zurueck auf die Hand, aus dem Friedhof holen, anschauen. The coroutines yield their decisions
/// so a human can answer them.</summary>
public static class EffectPrimitives
{
    // ----------------------------------------------------------------
    // Modifiers
    // ----------------------------------------------------------------

    /// <summary>Adds an attack/health modifier to a creature ("+1/+1").</summary>
    public static void Buff(EffectContext ctx, CreatureInstance creature, int attack, int health, Lifetime lifetime)
        => GameOps.AddModifier(ctx.State, creature, CreatureModifier.Stats(ctx.SourceCardId, attack, health, lifetime));

    /// <summary>Adds an attack modifier only; health stays unchanged.</summary>
    public static void Buff(EffectContext ctx, CreatureInstance creature, int attack, Lifetime lifetime)
        => Buff(ctx, creature, attack, 0, lifetime);

    /// <summary>Grants keyword abilities to a creature.</summary>
    public static void GrantKeyword(EffectContext ctx, CreatureInstance creature, Keywords keywords, Lifetime lifetime)
        => GameOps.AddModifier(ctx.State, creature, CreatureModifier.Keyword(ctx.SourceCardId, keywords, lifetime));

    /// <summary>Grants attack, health and keyword abilities at once.</summary>
    public static void BuffAndGrant(EffectContext ctx, CreatureInstance creature, int attack, int health, Keywords keywords, Lifetime lifetime)
        => GameOps.AddModifier(ctx.State, creature, CreatureModifier.StatsAndKeyword(ctx.SourceCardId, attack, health, keywords, lifetime));

    /// <summary>Prevents all damage to a creature this round (Naturgewalt-style "unkillable").</summary>
    public static void PreventAllDamage(EffectContext ctx, CreatureInstance creature)
        => GameOps.AddModifier(ctx.State, creature, CreatureModifier.DamageShield(ctx.SourceCardId, ctx.UntilEndOfRound));

    /// <summary>Bereit: the creature may attack this turn even if it came in this turn or was tapped by coming in.</summary>
    public static void MakeReady(EffectContext ctx, CreatureInstance creature)
    {
        // Readying always lifts summoning sickness, whether or not the creature is tapped.
        creature.HasSummoningSickness = false;
        // Only a tap caused by coming into play is undone; a creature tapped by an effect or by
        // attacking stays tapped.
        if (creature.IsTapped && creature.TappedBySummoning)
        {
            creature.IsTapped = false;
            creature.TappedBySummoning = false;
        }

        ctx.State.Emit(GameEventKind.CreatureReadied, creature.OwnerIndex, creature.InstanceId, 0, ctx.SourceCardId);
    }

    /// <summary>Getappt: the creature cannot attack or block.</summary>
    public static void Tap(EffectContext ctx, CreatureInstance creature)
    {
        // A tap by an effect replaces a summoning tap, so a later MakeReady will not untap this
        // creature.
        creature.TappedBySummoning = false;
        // Tapping twice is a no-op, so no second CreatureTapped event is emitted.
        if (creature.IsTapped)
        {
            return;
        }

        creature.IsTapped = true;
        ctx.State.Emit(GameEventKind.CreatureTapped, creature.OwnerIndex, creature.InstanceId, 0, ctx.SourceCardId);
    }

    // ----------------------------------------------------------------
    // Cards in hand and graveyard
    // ----------------------------------------------------------------

    /// <summary>The controller draws cards.</summary>
    public static void Draw(EffectContext ctx, PlayerState player, int count = 1) => GameOps.Draw(ctx.State, player, count, ctx.SourceCardId);

    /// <summary>The owner gains Leben, verstaerkbar; with <paramref name="allowOverheal"/> above the usual limit of 20.</summary>
    public static void Heal(EffectContext ctx, PlayerState player, int amount, bool verstaerkbar = true, bool allowOverheal = false)
        => GameOps.Heal(ctx.State, player, amount, ctx.SourceCardId, verstaerkbar, allowOverheal);

    /// <summary>The owner discards <paramref name="count"/> cards of their own choosing (fewer, if they have fewer).</summary>
    public static IEnumerator<object> Discard(EffectContext ctx, PlayerState player, int count)
    {
        // A non-positive count or an empty hand asks nothing, so no decision with zero choices is
        // ever yielded.
        if (count <= 0 || player.Hand.Count == 0)
        {
            yield break;
        }

        // The demand is capped at the hand size; asking 3 from a 2-card hand makes the player
        // discard exactly 2.
        var amount = count < player.Hand.Count ? count : player.Hand.Count;
        var decision = new ChooseDecision(player.Index, "prompt.discard", ctx.SourceCardId, ChoiceScope.HandCards, player.Hand.Select(c => c.InstanceId).ToList(), amount, amount);
        yield return decision;
        // The selection is copied because each discard changes the hand, and ids no longer in hand
        // are skipped.
        foreach (var cardId in decision.Chosen.ToList())
        {
            var card = player.FindHandCard(cardId);
            if (card is not null)
            {
                GameOps.Discard(ctx.State, player, card, ctx.SourceCardId);
            }
        }
    }

    /// <summary>Discards the whole hand and returns how many cards that were.</summary>
    public static int DiscardWholeHand(EffectContext ctx, PlayerState player)
    {
        // The count is taken before discarding, since the hand shrinks as the loop runs.
        var count = player.Hand.Count;
        // A copy is iterated because GameOps.Discard removes cards from the hand being walked.
        foreach (var card in player.Hand.ToList())
        {
            GameOps.Discard(ctx.State, player, card, ctx.SourceCardId);
        }

        return count;
    }

    /// <summary>Puts a creature back into its owner's hand.</summary>
    public static void ReturnToHand(EffectContext ctx, CreatureInstance creature)
        => GameOps.ReturnToHand(ctx.State, creature, ctx.SourceCardId);

    /// <summary>Takes up to <paramref name="maximum"/> cards matching the filter out of the <b>own</b> graveyard back into the hand.</summary>
    public static IEnumerator<object> ReturnFromGraveyard(EffectContext ctx, System.Func<DeckCardDefinition, bool> filter, int minimum, int maximum, string promptKey)
    {
        var player = ctx.Controller;
        var matching = player.Graveyard.Where(c => filter(c.Definition)).Select(c => c.InstanceId).ToList();
        // Too few matching cards to meet the minimum makes the whole effect fizzle instead of
        // asking.
        if (matching.Count < minimum)
        {
            ctx.Fizzle();
            yield break;
        }

        // With minimum 0 and nothing matching, the effect ends quietly without fizzling.
        if (matching.Count == 0)
        {
            yield break;
        }

        // The upper bound is capped at the matches found; the minimum is not capped and already
        // fits because of the fizzle check.
        var amount = maximum < matching.Count ? maximum : matching.Count;
        var decision = new ChooseDecision(player.Index, promptKey, ctx.SourceCardId, ChoiceScope.GraveyardCards, matching, minimum, amount);
        yield return decision;
        foreach (var cardId in decision.Chosen.ToList())
        {
            var card = player.Graveyard.FirstOrDefault(c => c.InstanceId == cardId);
            if (card is not null)
            {
                // Cards move straight from graveyard to hand here, emitting CardReturnedToHand,
                // rather than through GameOps.
                player.Graveyard.Remove(card);
                player.Hand.Add(card);
                ctx.State.Emit(GameEventKind.CardReturnedToHand, player.Index, card.InstanceId, 0, card.CardId, ctx.SourceCardId);
            }
        }
    }

    // ----------------------------------------------------------------
    // The deck: look at, take, order, put back, search
    // ----------------------------------------------------------------

    /// <summary>Look at the top <paramref name="count"/> cards of the owner's deck and order them, optionally putting some under the deck.</summary>
    public static IEnumerator<object> LookAtTop(EffectContext ctx, int count, bool mayPutUnderDeck, string promptKey)
    {
        var player = ctx.Controller;
        // The look is capped at the deck size, so looking at 3 with 2 cards left shows 2, and an
        // empty deck yields nothing.
        var amount = count < player.Deck.Count ? count : player.Deck.Count;
        if (amount == 0)
        {
            yield break;
        }

        // Take copies the top cards, so the deck is unchanged until the answer comes back.
        var shown = player.Deck.Take(amount).ToList();
        ctx.State.Emit(GameEventKind.DeckLookedAt, player.Index, 0, amount, ctx.SourceCardId);
        var decision = new OrderCardsDecision(player.Index, promptKey, ctx.SourceCardId, shown.Select(c => c.InstanceId).ToList(), mayPutUnderDeck);
        yield return decision;

        var order = decision.Order;
        // All shown cards are removed first, so each is reinserted exactly once, either on top or
        // underneath.
        foreach (var card in shown)
        {
            player.Deck.Remove(card);
        }

        var top = order.TopOrder.Select(id => shown.First(c => c.InstanceId == id)).ToList();
        // Inserting at index 0 from the last to the first keeps TopOrder[0] as the new top card.
        for (var i = top.Count - 1; i >= 0; i--)
        {
            player.Deck.Insert(0, top[i]);
        }

        // Cards sent under the deck are appended in the order chosen, so the first one ends up
        // above the later ones.
        foreach (var id in order.UnderDeck)
        {
            player.Deck.Add(shown.First(c => c.InstanceId == id));
        }

        if (order.UnderDeck.Count > 0)
        {
            // The under-deck move reuses the CardPutOnTopOfDeck event, told apart by the
            // "unterDeck" tag and a count in place of a card id.
            ctx.State.Emit(GameEventKind.CardPutOnTopOfDeck, player.Index, 0, order.UnderDeck.Count, ctx.SourceCardId, "unterDeck");
        }
    }

    /// <summary>Look at the top <paramref name="count"/> cards of the owner's deck, he takes one of them to his hand, the rest
    /// stay on top of the deck <b>in any order he chooses</b>.</summary>
    public static IEnumerator<object> LookAtTopAndTakeOne(EffectContext ctx, int count)
    {
        var player = ctx.Controller;
        var amount = count < player.Deck.Count ? count : player.Deck.Count;
        if (amount == 0)
        {
            yield break;
        }

        var shown = player.Deck.Take(amount).ToList();
        ctx.State.Emit(GameEventKind.DeckLookedAt, player.Index, 0, amount, ctx.SourceCardId);
        var pick = new ChooseDecision(player.Index, "prompt.takeOneFromTop", ctx.SourceCardId, ChoiceScope.RevealedDeckCards, shown.Select(c => c.InstanceId).ToList(), 1, 1);
        yield return pick;
        // Exactly one card must be picked (minimum and maximum are 1), so Single is expected to be
        // among the shown cards.
        var taken = shown.First(c => c.InstanceId == pick.Single);
        player.Deck.Remove(taken);
        player.Hand.Add(taken);
        shown.Remove(taken);
        // Taking the card is reported as CardDrawn, even though it is not a normal draw from the
        // top.
        ctx.State.Emit(GameEventKind.CardDrawn, player.Index, taken.InstanceId, 0, taken.CardId, ctx.SourceCardId);
        // If only one card was shown, there is nothing left to order.
        if (shown.Count == 0)
        {
            yield break;
        }

        // Putting cards under the deck is not allowed here; every remaining card goes back on top.
        var order = new OrderCardsDecision(player.Index, "prompt.orderTopCards", ctx.SourceCardId, shown.Select(c => c.InstanceId).ToList(), mayPutUnderDeck: false);
        yield return order;
        foreach (var card in shown)
        {
            player.Deck.Remove(card);
        }

        // The same reinsertion as in LookAtTop keeps TopOrder[0] on top.
        var top = order.Order.TopOrder.Select(id => shown.First(c => c.InstanceId == id)).ToList();
        for (var i = top.Count - 1; i >= 0; i--)
        {
            player.Deck.Insert(0, top[i]);
        }
    }

    /// <summary>Searches the owner's deck for a Splitter (Arkanum), puts it into the hand, then shuffles.</summary>
    public static IEnumerator<object> SearchDeckForShard(EffectContext ctx)
    {
        var player = ctx.Controller;
        var shards = player.Deck.Where(c => c.Definition.Kind == CardKind.Shard).ToList();
        // With no shard in the deck, nothing is asked, but the deck is still shuffled.
        if (shards.Count > 0)
        {
            // A minimum of 0 lets the player decline even when a shard is there.
            var decision = new ChooseDecision(player.Index, "prompt.searchShard", ctx.SourceCardId, ChoiceScope.RevealedDeckCards, shards.Select(c => c.InstanceId).ToList(), 0, 1);
            yield return decision;
            if (decision.ChoseAnything)
            {
                var shard = shards.First(c => c.InstanceId == decision.Single);
                player.Deck.Remove(shard);
                player.Hand.Add(shard);
                ctx.State.Emit(GameEventKind.DeckSearched, player.Index, shard.InstanceId, 0, shard.CardId, ctx.SourceCardId);
            }
        }

        // The deck is shuffled after every search, whether or not a shard was taken.
        ctx.Shuffler.Shuffle(player.Deck);
        ctx.State.Emit(GameEventKind.DeckShuffled, player.Index, 0, 0, ctx.SourceCardId);
    }

    /// <summary>The opponent puts a card from their hand on top of their deck.</summary>
    public static IEnumerator<object> OpponentPutsHandCardOnTopOfDeck(EffectContext ctx)
    {
        var enemy = ctx.Enemy;
        if (enemy.Hand.Count == 0)
        {
            // An opponent with an empty hand makes the effect fizzle rather than resolve with no
            // effect.
            ctx.Fizzle();
            yield break;
        }

        var decision = new ChooseDecision(enemy.Index, "prompt.putOnTopOfDeck", ctx.SourceCardId, ChoiceScope.HandCards, enemy.Hand.Select(c => c.InstanceId).ToList(), 1, 1);
        yield return decision;
        var card = enemy.FindHandCard(decision.Single);
        if (card is null)
        {
            yield break;
        }

        enemy.Hand.Remove(card);
        // Index 0 is the top of the deck, the same convention the look-at-top steps use.
        enemy.Deck.Insert(0, card);
        ctx.State.Emit(GameEventKind.CardPutOnTopOfDeck, enemy.Index, card.InstanceId, 0, ctx.SourceCardId);
    }
}
