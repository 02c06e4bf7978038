/*
 * Covers the start of a game and the Submit gate. Start deals the opening hands and handles
 * mulligans and shuffling, and it refuses an invalid deck. Submit and ActionValidator reject
 * answers that do not fit the open decision. Most tests call GameEngine.Start directly so they can
 * inspect the state before the mulligan answers that Spiel.Begin gives. A private ICardEffects
 * that throws in its main-phase hook shows the engine ending up with no open decision after an
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Averrunes.Cards;
using Averrunes.Engine;
using Averrunes.Engine.Actions;
using Averrunes.Engine.Decks;
using Averrunes.Engine.Effects;
using Averrunes.Engine.Rules;
using Averrunes.Engine.State;
using Xunit;

namespace Averrunes.Tests;

public class StartAndSubmitTests
{
    [Fact]
    public void StartDealsFiveAndSixAndAsksTheStarterFirst()
    {
        var deck0 = Spiel.Deck(CardIds.MasterDruid);
        var deck1 = Spiel.Deck(CardIds.MasterRascal);
        // Player 1 starts, receives 5 cards and is asked first; player 0 receives 6.
        var engine = GameEngine.Start(Spiel.Cards, deck0, deck1, CardEffects.Instance, new NoShuffler(), startingPlayerIndex: 1);

        Assert.Equal(6, engine.State.Player(0).Hand.Count);
        Assert.Equal(5, engine.State.Player(1).Hand.Count);
        // NoShuffler deals the deck list's first five cards in order, leaving 25 of 30.
        Assert.Equal(deck1.CardIds.Take(5), engine.State.Player(1).Hand.Select(c => c.CardId));
        Assert.Equal(25, engine.State.Player(1).Deck.Count);
        Assert.IsType<MulliganDecision>(engine.Pending);
        Assert.Equal(1, engine.Pending!.PlayerIndex);

        Spiel.Ok(engine, new MulliganAction(1, false));
        Assert.Equal(0, engine.Pending!.PlayerIndex);
        // Player 0 keeps 6 cards after the mulligan, and the deck drops from 30 to 24.
        Spiel.Ok(engine, new MulliganAction(0, true));

        // The mulligan shuffles the hand back and draws as many cards again.
        Assert.True(engine.State.Player(0).HasTakenMulligan);
        Assert.Equal(6, engine.State.Player(0).Hand.Count);
        Assert.Equal(24, engine.State.Player(0).Deck.Count);
        Assert.Equal(6, Spiel.Events(engine, GameEventKind.MulliganTaken).Single().Amount);
        // After both mulligans the starter is active and asked for the main phase.
        Assert.Equal(1, engine.State.ActivePlayerIndex);
        Assert.IsType<MainPhaseDecision>(engine.Pending);
    }

    [Fact]
    public void StartShufflesWithTheShufflerAndRefusesAnInvalidDeck()
    {
        var deck = Spiel.Deck(CardIds.MasterDruid);
        // Starts a new game with a seeded shuffler and returns player 0's opening hand.
        string[] Hand(int seed) => GameEngine.Start(Spiel.Cards, deck, deck, CardEffects.Instance, new SeededShuffler(seed))
            .State.Player(0).Hand.Select(c => c.CardId).ToArray();

        // The same seed gives the same hand, the hand differs from the unshuffled order, and
        // another seed gives another hand.
        Assert.Equal(Hand(7), Hand(7));
        Assert.NotEqual(deck.CardIds.Take(5), Hand(7));
        Assert.NotEqual(Hand(7), Hand(8));

        // 29 cards is one short of the required deck size.
        var invalid = new DeckList("kurz", CardIds.MasterDruid, deck.CardIds.Take(29));
        var error = Assert.Throws<CardDatabaseException>(() =>
            GameEngine.Start(Spiel.Cards, deck, invalid, CardEffects.Instance, new NoShuffler()));
        // The message names the second player, index 1, whose deck is invalid.
        Assert.Contains("Spieler 1", error.Message);
    }

    [Fact]
    public void SubmitTakesOnlyTheOpenQuestionsAnswerFromThePlayerAsked()
    {
        var engine = GameEngine.Start(Spiel.Cards, Spiel.Deck(CardIds.MasterDruid), Spiel.Deck(CardIds.MasterDruid), CardEffects.Instance, new NoShuffler());

        // Before the mulligans only a mulligan answer fits, and the first question goes to player
        // 0.
        Spiel.Refused(engine, new EndMainPhaseAction(0), "error.expectedMulligan");
        Spiel.Refused(engine, new MulliganAction(1, false), "error.notYourDecision");

        // Either player may concede at any time, also while the other is asked.
        Spiel.Ok(engine, new ConcedeAction(1));
        Assert.True(engine.IsOver);
        Assert.Null(engine.Pending);
        Assert.Equal(0, engine.State.WinnerIndex);
        Assert.Equal(EndReason.Concede, engine.State.EndReason);
        Assert.Equal("error.gameOver", engine.Submit(new MulliganAction(0, false)).ErrorKey);
        // After the end even a concession is refused.
        Assert.Equal("error.gameOver", engine.Submit(new ConcedeAction(0)).ErrorKey);
    }

    [Fact]
    public void AnEffectThatFailsLeavesNoQuestionOpen()
    {
        // The throwing effects are used from the start, so the first main phase will call the
        // failing hook.
        var engine = GameEngine.Start(Spiel.Cards, Spiel.Deck(CardIds.MasterDruid), Spiel.Deck(CardIds.MasterDruid), new WirftEffekte(), new NoShuffler());
        Spiel.Ok(engine, new MulliganAction(0, false));

        // Player 1's mulligan finishes the start, and entering the main phase runs the failing
        // hook, whose exception comes out of Submit.
        Assert.Throws<InvalidOperationException>(() => engine.Submit(new MulliganAction(1, false)));
        // After the exception no decision is open, so any further answer gets noPendingDecision.
        Assert.Equal("error.noPendingDecision", engine.Submit(new EndMainPhaseAction(0)).ErrorKey);
    }

    [Fact]
    public void AttackAnswersNameEligibleCreaturesOnce()
    {
        var engine = Spiel.Begin(Spiel.Deck(CardIds.MasterDruid, CardIds.ForestFox), Spiel.Deck(CardIds.MasterDruid));
        var fox = Spiel.Play(engine, CardIds.ForestFox);
        Spiel.Ok(engine, new EndMainPhaseAction(0));
        var decision = Assert.IsType<DeclareAttackersDecision>(engine.Pending);
        // The ready fox is the only eligible attacker.
        Assert.Equal(new[] { fox.InstanceId }, decision.EligibleCreatureIds);

        Spiel.Refused(engine, new EndMainPhaseAction(0), "error.expectedAttackers");
        // Adding 100 makes an id that is not among the eligible ones.
        Spiel.Refused(engine, new DeclareAttackersAction(0, new[] { fox.InstanceId + 100 }), "error.attack.notEligible");
        Spiel.Refused(engine, new DeclareAttackersAction(0, new[] { fox.InstanceId, fox.InstanceId }), "error.attack.duplicateAttacker");
        Spiel.Ok(engine, new DeclareAttackersAction(0, new[] { fox.InstanceId }));
        // The unblocked fox takes player 1 from 20 to 19.
        Assert.Equal(19, engine.State.Player(1).Life);
    }

    [Fact]
    public void ChooseAnswersStayWithinBoundsAndOptions()
    {
        var state = Spiel.Begin(Spiel.Deck(CardIds.MasterDruid), Spiel.Deck(CardIds.MasterDruid)).State;
        // Options 1 to 3 with a minimum of 1 and a maximum of 2, as the tooFew and tooMany cases
        // below show.
        var decision = new ChooseDecision(0, "prompt.test", null, ChoiceScope.Creatures, new[] { 1, 2, 3 }, 1, 2);
        // Calls the validator directly against this hand-made decision, without putting it in the
        // engine.
        string? Check(GameAction action) => ActionValidator.Validate(state, CardEffects.Instance, decision, action);

        Assert.Equal("error.expectedChoose", Check(new EndMainPhaseAction(0)));
        Assert.Equal("error.choose.tooFew", Check(new ChooseAction(0, Array.Empty<int>())));
        Assert.Equal("error.choose.tooMany", Check(new ChooseAction(0, new[] { 1, 2, 3 })));
        Assert.Equal("error.choose.notAnOption", Check(new ChooseAction(0, new[] { 4 })));
        Assert.Equal("error.choose.duplicate", Check(new ChooseAction(0, new[] { 2, 2 })));
        // A valid pick may list the options in any order.
        Assert.Null(Check(new ChooseAction(0, new[] { 3, 1 })));
    }

    [Fact]
    public void OrderAnswersHoldEveryShownCardOnce()
    {
        var state = Spiel.Begin(Spiel.Deck(CardIds.MasterDruid), Spiel.Deck(CardIds.MasterDruid)).State;
        // The same three shown cards, once with the under-deck row forbidden and once allowed.
        var topOnly = new OrderCardsDecision(0, "prompt.test", null, new[] { 1, 2, 3 }, mayPutUnderDeck: false);
        var mayUnder = new OrderCardsDecision(0, "prompt.test", null, new[] { 1, 2, 3 }, mayPutUnderDeck: true);
        string? Check(PendingDecision decision, int[] top, int[] under) =>
            ActionValidator.Validate(state, CardEffects.Instance, decision, new OrderCardsAction(0, top, under));

        Assert.Equal("error.expectedOrder", ActionValidator.Validate(state, CardEffects.Instance, topOnly, new ChooseAction(0, new[] { 1 })));
        Assert.Equal("error.order.underDeckNotAllowed", Check(topOnly, new[] { 1, 2 }, new[] { 3 }));
        Assert.Equal("error.order.notShown", Check(topOnly, new[] { 1, 2, 4 }, Array.Empty<int>()));
        Assert.Equal("error.order.duplicateCard", Check(mayUnder, new[] { 1, 2 }, new[] { 2 }));
        // Card 2 is in neither list, so the answer is incomplete.
        Assert.Equal("error.order.missingCard", Check(mayUnder, new[] { 1 }, new[] { 3 }));
        Assert.Null(Check(topOnly, new[] { 3, 1, 2 }, Array.Empty<int>()));
        // The shown cards may be split between top and under in any order.
        Assert.Null(Check(mayUnder, new[] { 2 }, new[] { 3, 1 }));
    }

    /// <summary>Card effects whose main phase hook fails, so the engine is left without a question.</summary>
    private sealed class WirftEffekte : ICardEffects
    {
        /// <summary>
        /// Every hook except OnMainPhaseBegin passes through to NoCardEffects.
        /// </summary>
        private static readonly ICardEffects None = NoCardEffects.Instance;

        public IEnumerator<object> OnCreatureEntered(EffectContext context, CreatureInstance creature) => None.OnCreatureEntered(context, creature);
        public IEnumerator<object> OnShardPlaced(EffectContext context, ShardInstance shard) => None.OnShardPlaced(context, shard);
        public IEnumerator<object> CastSpell(EffectContext context, CardInstance card, SpellDefinition spell, InvocationForm form) => None.CastSpell(context, card, spell, form);
        public int MinimumSpellCost(GameState state, PlayerState caster, SpellDefinition spell, InvocationForm form) => None.MinimumSpellCost(state, caster, spell, form);
        /// <summary>
        /// The one failing hook: any start of a main phase throws.
        /// </summary>
        public IEnumerator<object> OnMainPhaseBegin(EffectContext context, PlayerState player) => throw new InvalidOperationException("kaputt");
        public IEnumerator<object> OnEndPhaseBegin(EffectContext context, PlayerState player) => None.OnEndPhaseBegin(context, player);
        public IEnumerator<object> AfterNourish(EffectContext context, PlayerState player) => None.AfterNourish(context, player);
        public IEnumerator<object> AfterSpellResolved(EffectContext context, PlayerState caster, SpellDefinition spell, InvocationForm form) => None.AfterSpellResolved(context, caster, spell, form);
    }
}
