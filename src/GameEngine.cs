/*
 * Runs a two-player card game as a stack of nested iterator routines. Each routine yields either a
 * nested routine, which Advance pushes and runs first, or a PendingDecision, where Advance stops
 * and leaves the whole stack suspended. Start validates and builds the state, pushes RunGame and
 * advances to the first question. Submit checks an answer against the open decision and the rules,
 * stores it on that decision object and resumes the suspended routine, which reads the answer from
 * the same object. A turn runs Ready, Nourish, optional Draw, Main, Combat and End, calling
 * card-effect hooks at fixed points. Conceding discards the running stack, and a GameOverException
 * raised inside any routine clears the stack.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Averrunes.Cards;
using Averrunes.Engine.Actions;
using Averrunes.Engine.Decks;
using Averrunes.Engine.Effects;
using Averrunes.Engine.Rules;
using Averrunes.Engine.State;

namespace Averrunes.Engine
{
    /// <summary>
    /// Die Spielmaschine. Sie führt das Spiel als verschachtelte Coroutinen aus und reicht
    /// jede Entscheidung, die sie nicht selbst treffen kann, als <see cref="PendingDecision"/> nach außen.
    /// Sie nimmt <see cref="GameAction"/>s entgegen und antwortet mit neuen Fragen oder mit dem Spielende.
    /// </summary>
    public sealed class GameEngine
    {
        private readonly ICardEffects _effects;
        private readonly IShuffler _shuffler;
        private readonly int _startingPlayerIndex;
        /// <summary>
        /// Suspended routines, innermost on top. When the top routine finishes it is popped, and
        /// its parent resumes right after the yield that produced it. Example: RunGame → RunTurn →
        /// PhaseMain waiting on a MainPhaseDecision leaves three iterators on the stack.
        /// </summary>
        private readonly Stack<IEnumerator<object>> _stack = new Stack<IEnumerator<object>>();

        private GameEngine(GameState state, ICardEffects effects, IShuffler shuffler, int startingPlayerIndex)
        {
            State = state;
            _effects = effects;
            _shuffler = shuffler;
            _startingPlayerIndex = startingPlayerIndex;
        }

        public GameState State { get; }

        /// <summary>Die offene Frage. <c>NULL</c>, solange das Spiel rechnet oder endet.</summary>
        public PendingDecision? Pending { get; private set; }

        public bool IsOver => State.IsOver;

        /// <summary>
        /// Ein Spiel beginnen. Die Engine prüft die Decks, mischt, zieht die Starthände und spielt
        /// so lange, bis sie eine Entscheidung braucht.
        /// </summary>
        public static GameEngine Start(
            CardDatabase cards,
            DeckList firstPlayerDeck,
            DeckList secondPlayerDeck,
            ICardEffects effects,
            IShuffler shuffler,
            int startingPlayerIndex = 0)
        {
            // Both decks are validated inside BuildState before the engine exists, so an invalid
            // deck throws and no engine is returned.
            var engine = new GameEngine(BuildState(cards, firstPlayerDeck, secondPlayerDeck), effects, shuffler, startingPlayerIndex);
            engine._stack.Push(engine.RunGame());
            // Normally this runs until the starting player's mulligan question, because Setup
            // yields that decision before any turn begins.
            engine.Advance();
            return engine;
        }

        private static GameState BuildState(CardDatabase cards, DeckList firstDeck, DeckList secondDeck)
        {
            // Checks both decks before building any state. The error names player 0 or 1 and joins
            // all validator errors with " | ".
            foreach (var (deck, index) in new[] { (firstDeck, 0), (secondDeck, 1) })
            {
                var result = DeckValidator.Validate(deck, cards);
                if (!result.IsValid)
                    throw new CardDatabaseException($"Deck von Spieler {index} ist ungültig: {string.Join(" | ", result.Errors)}");
            }

            // Player indices are fixed by deck order (first deck is 0, second is 1), independent
            // of who starts.
            var players = new[]
            {
                new PlayerState(0, cards.Get<RuneMasterDefinition>(firstDeck.RuneMasterId)),
                new PlayerState(1, cards.Get<RuneMasterDefinition>(secondDeck.RuneMasterId)),
            };
            var state = new GameState(cards, players[0], players[1]);

            FillDeck(state, players[0], firstDeck);
            FillDeck(state, players[1], secondDeck);

            return state;
        }

        private static void FillDeck(GameState state, PlayerState player, DeckList deck)
        {
            foreach (var cardId in deck.CardIds)
            {
                // Every deck entry gets a fresh instance id owned by this player. Player 0's cards
                // are numbered first, and the deck stays in list order until Setup shuffles it.
                var definition = (DeckCardDefinition)state.Cards.Get(cardId);
                player.Deck.Add(new CardInstance(state.NextInstanceId(), player.Index, definition));
            }
        }

        // ------------------------------------------------------------------
        // Die Schnittstelle nach außen.
        // ------------------------------------------------------------------

        /// <summary>
        /// Eine Antwort einspeisen. Die Engine prüft sie gegen die offene Frage UND gegen den Regelstand;
        /// alles, was nicht passt, wird abgewiesen und die Frage bleibt stehen.
        /// </summary>
        public SubmitResult Submit(GameAction action)
        {
            // Once the game is over every action is rejected, including a concession.
            if (IsOver)
                return SubmitResult.Rejected("error.gameOver");

            // A concession needs no open question and skips the turn-order and rule checks, so it
            // is handled before the pending checks.
            if (action is ConcedeAction concede)
            {
                RunToCompletion(Concede(concede.PlayerIndex));
                return SubmitResult.Ok;
            }

            // Checks run in a fixed order: an open question exists, it belongs to this player,
            // then ActionValidator. On any rejection Pending and the stack are left untouched, so
            // the same question stays open.
            var pending = Pending;
            if (pending == null)
                return SubmitResult.Rejected("error.noPendingDecision");

            if (action.PlayerIndex != pending.PlayerIndex)
                return SubmitResult.Rejected("error.notYourDecision");

            var whyNot = ActionValidator.Validate(State, _effects, pending, action);
            if (whyNot != null)
                return SubmitResult.Rejected(whyNot);

            // The answer goes onto the decision object that the suspended routine still holds.
            // Pending is cleared before Advance so that a new question yielded during the run
            // replaces it.
            pending.Answer = action;
            Pending = null;
            Advance();
            return SubmitResult.Ok;
        }

        private IEnumerator<object> Concede(int playerIndex)
        {
            // Player 0 conceding makes player 1 the winner, and vice versa.
            GameOps.EndGame(State, 1 - playerIndex, EndReason.Concede);
            yield break;
        }

        // ------------------------------------------------------------------
        // Der Motor: running der Coroutinen.
        // ------------------------------------------------------------------

        /// <summary>
        /// Läuft, bis eine Coroutine eine <see cref="PendingDecision"/> liefert oder der
        /// <see cref="_stack"/> leer ist.
        /// </summary>
        private void Advance()
        {
            try
            {
                // The loop ends in one of three ways: a decision is yielded (return), the stack
                // empties, or a GameOverException unwinds it.
                while (_stack.Count > 0)
                {
                    var top = _stack.Peek();
                    // MoveNext resumes the top routine right after its last yield, so after Submit
                    // the routine continues with the stored answer.
                    if (!top.MoveNext())
                    {
                        _stack.Pop();
                        continue;
                    }

                    // Yielded values of any other type are ignored and the same routine is resumed
                    // on the next pass.
                    switch (top.Current)
                    {
                        case PendingDecision decision:
                            Pending = decision;
                            return;
                        // The nested routine is run before its parent continues. The parent's next
                        // MoveNext happens only after the nested one is popped.
                        case IEnumerator<object> nested:
                            _stack.Push(nested);
                            break;
                    }
                }
            }
            catch (GameOverException)
            {
                // Every suspended routine is dropped, so nothing can resume after the game has
                // ended.
                _stack.Clear();
            }

            // Reached only when no decision was yielded, so no question is open after the stack
            // empties or the game ends.
            Pending = null;
        }

        /// <summary>Verwirft den laufenden Ablauf und führt stattdessen die übergebene Routine aus.</summary>
        private void RunToCompletion(IEnumerator<object> routine)
        {
            // The running turn, including any open decision, is abandoned before the replacement
            // routine runs.
            _stack.Clear();
            _stack.Push(routine);
            Advance();
        }

        /// <summary>
        /// Phase hooks pass ids such as "phase.nourish" as the source where card actions pass a
        /// card id.
        /// </summary>
        private EffectContext Context(int controllerIndex, string sourceCardId)
            => new EffectContext(State, _shuffler, controllerIndex, sourceCardId);

        // ------------------------------------------------------------------
        // Das Spiel.
        // ------------------------------------------------------------------

        private IEnumerator<object> RunGame()
        {
            // The endless loop means RunGame never finishes by itself. Play stops only when a
            // GameOverException clears the stack or RunToCompletion replaces it.
            yield return Setup();
            while (true)
                yield return RunTurn();
        }

        private IEnumerator<object> Setup()
        {
            // Both decks are shuffled here, after FillDeck built them in list order.
            foreach (var player in State.Players)
                _shuffler.Shuffle(player.Deck);

            State.ActivePlayerIndex = _startingPlayerIndex;
            State.Emit(GameEventKind.GameStarted, _startingPlayerIndex);

            var active = State.Player(_startingPlayerIndex);
            var other = State.Opponent(_startingPlayerIndex);

            // The starting player and the other player draw different opening hand sizes, taken
            // from GameConstants.
            GameOps.Draw(State, active, GameConstants.StartingHandFirstPlayer);
            GameOps.Draw(State, other, GameConstants.StartingHandSecondPlayer);

            // The starting player decides first. Each player is asked exactly once, so at most one
            // mulligan per player is possible.
            foreach (var player in new[] { active, other })
            {
                var decision = new MulliganDecision(player.Index);
                yield return decision;

                if (!decision.TakeMulligan)
                    continue;

                // The hand size is captured before the hand is emptied, so the redraw matches it:
                // a five-card hand is shuffled back and five new cards are drawn.
                var hand = player.Hand.Count;
                player.Deck.AddRange(player.Hand);
                player.Hand.Clear();
                _shuffler.Shuffle(player.Deck);
                player.HasTakenMulligan = true;

                State.Emit(GameEventKind.MulliganTaken, player.Index, amount: hand);
                GameOps.Draw(State, player, hand);
            }
        }

        private IEnumerator<object> RunTurn()
        {
            // The active player is read once, so the whole turn belongs to this player even though
            // ActivePlayerIndex switches at the end.
            var player = State.Active;
            player.TurnsTaken++;
            // Incremented on every turn of either player, not once per pair of turns.
            State.RoundCounter++;
            State.Emit(GameEventKind.TurnStarted, player.Index, amount: player.TurnsTaken);

            yield return PhaseReady();
            yield return PhaseNourish();
            // Only the starting player's very first turn has no draw phase; TurnsTaken is counted
            // per player, so the other player draws on its first turn.
            if (player.TurnsTaken > 1 || player.Index != _startingPlayerIndex)
                yield return PhaseDraw();
            yield return PhaseMain();
            yield return PhaseCombat();
            yield return PhaseEnd();

            // Switches 0↔1 only after the End phase completes, so the next RunTurn pushed by
            // RunGame starts for the other player.
            State.ActivePlayerIndex = 1 - State.ActivePlayerIndex;
        }

        /// <summary>
        /// Modifikatoren bis zum nächsten Zug enden, Kreaturen richten sich auf und die Zugmarker
        /// des aktiven Spielers werden zurückgesetzt.
        /// </summary>
        private IEnumerator<object> PhaseReady()
        {
            State.Phase = Phase.Ready;
            State.Emit(GameEventKind.PhaseEntered, State.ActivePlayerIndex, detail: "Ready");

            var player = State.Active;

            // Only modifiers that last until the start of this player's next turn expire here.
            // Other players' and other lifetimes stay.
            GameOps.ExpireModifiers(State, lifetime =>
                lifetime.Kind == LifetimeKind.UntilStartOfNextTurnOf && lifetime.PlayerIndex == player.Index);

            foreach (var creature in player.CreatureRow)
            {
                // The skip flag is consumed, so the creature stays tapped for exactly one extra
                // Ready phase.
                if (creature.SkipsNextUntap)
                {
                    creature.SkipsNextUntap = false;
                    continue;
                }

                if (creature.IsTapped)
                {
                    creature.IsTapped = false;
                    State.Emit(GameEventKind.CreatureUntapped, player.Index, creature.InstanceId);
                }
            }

            // Summoning sickness is cleared for every creature in the row, including those that
            // just skipped their untap.
            foreach (var creature in player.CreatureRow)
                creature.HasSummoningSickness = false;

            // Per-turn markers are reset here so they limit each player once per own turn.
            player.ManaStoneLaidThisTurn = false;
            player.HasCastGuFormThisTurn = false;

            yield break;
        }

        /// <summary>
        /// Das Manamaximum steigt, das Mana füllt sich auf, der Wahnsinn wird fällig, und jede Hochrune
        /// wird genährt oder verblasst.
        /// </summary>
        private IEnumerator<object> PhaseNourish()
        {
            State.Phase = Phase.Nourish;
            State.Emit(GameEventKind.PhaseEntered, State.ActivePlayerIndex, detail: "Nourish");

            var player = State.Active;

            // Grows by one per own turn up to MaxBaseMana. After that the cap is only refilled,
            // not raised.
            if (player.BaseManaMax < GameConstants.MaxBaseMana)
                player.BaseManaMax++;

            GameOps.RefillMana(State, player);

            foreach (var rune in player.RuneArea)
                rune.NourishedThisPhase = false;

            // Madness is inflicted after the mana refill and before any rune is nourished. Nothing
            // is emitted when it is zero.
            var madness = NourishRules.MadnessFor(player);
            if (madness > 0)
            {
                State.Emit(GameEventKind.MadnessInflicted, player.Index, amount: madness);
                GameOps.LoseLife(State, player, madness);
            }

            // Asks about one rune at a time until no unnourished rune is left. Each answer must
            // therefore either mark the rune nourished or, through FadeRune, take it out of the
            // area. The available mana is re-read for every question, so earlier payments lower
            // it.
            while (true)
            {
                var nourishable = player.RuneArea.Where(r => !r.NourishedThisPhase).Select(r => r.Rune).ToList();
                if (nourishable.Count == 0)
                    break;

                var decision = new NourishDecision(player.Index, nourishable, player.AvailableMana);
                yield return decision;

                // The chosen rune is looked up from the answer. The decision offered only runes
                // not yet nourished in this phase.
                var choice = decision.Choice;
                var rune = player.FindRune(choice.Rune);

                if (choice.Pay)
                {
                    GameOps.Pay(State, player, NourishRules.NourishCost(rune));
                    // Paying clears any extra nourish cost, so the next Nourish phase starts from
                    // the base cost again.
                    rune.ExtraNourishCost = 0;
                    rune.NourishedThisPhase = true;
                    State.Emit(GameEventKind.RuneNourished, player.Index, cardId: rune.Definition.Id);
                }
                else
                {
                    GameOps.FadeRune(State, player, rune);
                }
            }

            // Checked after all runes were nourished or faded, so a rune that faded this phase no
            // longer counts for the active player's win.
            if (NourishRules.HasSixthSign(player))
                GameOps.EndGame(State, player.Index, EndReason.SixthSign);

            // The card-effect hook runs last and may yield its own decisions.
            yield return _effects.AfterNourish(Context(player.Index, "phase.nourish"), player);
        }

        private IEnumerator<object> PhaseDraw()
        {
            State.Phase = Phase.Draw;
            State.Emit(GameEventKind.PhaseEntered, State.ActivePlayerIndex, detail: "Draw");

            var player = State.Active;
            // One card, plus one while the Vier rune is active: two cards with it, one without.
            var amount = 1 + (player.HasActiveRune(Rune.Vier) ? 1 : 0);
            GameOps.Draw(State, player, amount);
            yield break;
        }

        private IEnumerator<object> PhaseMain()
        {
            State.Phase = Phase.Main;
            State.Emit(GameEventKind.PhaseEntered, State.ActivePlayerIndex, detail: "Main");

            // The main-phase hook runs before the first free action is offered.
            yield return _effects.OnMainPhaseBegin(Context(State.ActivePlayerIndex, "phase.main"), State.Active);

            while (true)
            {
                var decision = new MainPhaseDecision(State.ActivePlayerIndex);
                yield return decision;

                // Only an explicit end action leaves the loop. Every other answer is executed and
                // the same kind of question is asked again.
                if (decision.Chosen is EndMainPhaseAction)
                    yield break;

                // Executed as a nested routine, so effects it triggers can ask their own questions
                // before the next main-phase decision.
                yield return ExecuteMainAction(decision.Chosen);
            }
        }

        private IEnumerator<object> ExecuteMainAction(GameAction action)
        {
            var player = State.Active;

            // Mana stones and forging finish at once without questions. Creatures, spells and
            // shards return routines because their effect hooks may ask for decisions.
            switch (action)
            {
                case PlayCreatureAction play:
                    yield return PlayCreature(player, play.HandCardInstanceId);
                    break;

                case CastSpellAction cast:
                    yield return CastSpell(player, cast.HandCardInstanceId, cast.Form);
                    break;

                case PlaceShardAction shard:
                    yield return PlaceShard(player, shard.HandCardInstanceId, shard.AttachToCreatureId);
                    break;

                case LayManaStoneAction lay:
                    LayManaStone(player, lay.HandCardInstanceId);
                    break;

                case ForgeAction forge:
                    Forge(player, forge.Rune, forge.ShardInstanceIds);
                    break;
            }
        }

        private IEnumerator<object> PlayCreature(PlayerState player, int handCardId)
        {
            var card = player.FindHandCard(handCardId);
            var definition = (CreatureDefinition)card.Definition;

            // The cost is the printed mana cost plus any surcharge for a borrowed card, paid
            // before the card leaves the hand.
            GameOps.Pay(State, player, definition.ManaCost + MainPhaseRules.BorrowSurcharge(player, card), definition.Id);

            // The id also leaves the borrowed set, so the end-phase return no longer treats this
            // card as borrowed.
            player.Hand.Remove(card);
            player.BorrowedCardIds.Remove(card.InstanceId);

            // A borrowed card becomes the card of the player who plays it, so every rule finds the
            // creature in its owner's row.
            var creature = new CreatureInstance(card.OwnerIndex == player.Index ? card : new CardInstance(card.InstanceId, player.Index, card.Definition), definition);

            // A creature that does not enter ready comes in tapped, marked as tapped by summoning,
            // and with summoning sickness. All three flags follow the same rule result.
            var entersReady = MainPhaseRules.EntersReady(player, definition);
            creature.IsTapped = !entersReady;
            creature.TappedBySummoning = !entersReady;
            creature.HasSummoningSickness = !entersReady;

            player.CreatureRow.Add(creature);
            State.Emit(GameEventKind.CreatureEntered, player.Index, creature.InstanceId, cardId: definition.Id);

            // Deaths are checked before the entry hook, so the hook sees the board after any
            // creature removed by the new arrival's entry.
            GameOps.CheckDeaths(State);

            yield return _effects.OnCreatureEntered(Context(player.Index, definition.Id), creature);
        }

        private IEnumerator<object> CastSpell(PlayerState player, int handCardId, InvocationForm form)
        {
            var card = player.FindHandCard(handCardId);
            var spell = (SpellDefinition)card.Definition;

            // Die Kosten zahlt der Karteneffekt selbst.
            State.Emit(GameEventKind.SpellCast, player.Index, card.InstanceId, cardId: spell.Id, detail: form.ToString());

            yield return _effects.CastSpell(Context(player.Index, spell.Id), card, spell, form);

            // Gezaubert ist nicht geliehen.
            player.BorrowedCardIds.Remove(card.InstanceId);
            // Runs after the borrowed mark is cleared, so the follow-up hook already sees the card
            // as no longer borrowed.
            yield return _effects.AfterSpellResolved(Context(player.Index, spell.Id), player, spell, form);
        }

        private IEnumerator<object> PlaceShard(PlayerState player, int handCardId, int? attachToCreatureId)
        {
            var card = player.FindHandCard(handCardId);
            var shard = (ShardDefinition)card.Definition;

            // Placement cost comes from the rules for this player and shard, plus the borrow
            // surcharge if the card is borrowed.
            GameOps.Pay(State, player, MainPhaseRules.ShardPlacementCost(player, shard) + MainPhaseRules.BorrowSurcharge(player, card), shard.Id);

            player.Hand.Remove(card);
            player.BorrowedCardIds.Remove(card.InstanceId);

            var instance = new ShardInstance(card, shard, player.Index);
            player.ShardRow.Add(instance);
            State.Emit(GameEventKind.ShardPlaced, player.Index, instance.InstanceId, cardId: shard.Id);

            // Attaching is optional. The target is looked up only in the placing player's own
            // creature row, and the link is stored on both the shard and the creature.
            if (attachToCreatureId.HasValue)
            {
                var creature = player.FindCreature(attachToCreatureId.Value);
                instance.AttachedToCreatureId = creature.InstanceId;
                creature.AttachedShardIds.Add(instance.InstanceId);
                State.Emit(GameEventKind.ShardAttached, player.Index, instance.InstanceId, cardId: shard.Id);
                GameOps.CheckDeaths(State);
            }

            yield return _effects.OnShardPlaced(Context(player.Index, shard.Id), instance);
        }

        private void LayManaStone(PlayerState player, int handCardId)
        {
            var card = player.FindHandCard(handCardId);

            // Eine geliehene Karte kostet beim Legen einen Aufschlag.
            var surcharge = MainPhaseRules.BorrowSurcharge(player, card);
            // An own card costs nothing to lay. A borrowed one pays only the surcharge.
            if (surcharge > 0)
                GameOps.Pay(State, player, surcharge, card.CardId);

            // Laying a card as a mana stone ends its borrowed status, so it is not returned at the
            // end of the turn.
            player.BorrowedCardIds.Remove(card.InstanceId);

            player.Hand.Remove(card);
            player.ManaStones.Add(card);
            player.ManaStoneLaidThisTurn = true;

            State.Emit(GameEventKind.ManaStonePlaced, player.Index, amount: player.ManaStoneCount);
        }

        private void Forge(PlayerState player, Rune rune, IReadOnlyList<int> shardIds)
        {
            // The forge cost is paid before any shard is moved to the graveyard.
            GameOps.Pay(State, player, MainPhaseRules.ForgeCost(player, rune));

            // Die Splitter wandern auf den Friedhof, dann kommt die Hochrune ins Spiel.
            foreach (var id in shardIds.ToList())
            {
                // Each shard is looked up in the player's own shard row before it goes to the
                // graveyard.
                var shard = player.FindShard(id);
                GameOps.ShardToGraveyard(State, shard, "forge");
            }

            // The high rune is created from the card database's definition for the chosen rune and
            // starts in the rune area.
            var highRune = new HighRuneInstance(State.Cards.HighRuneOf(rune));
            player.RuneArea.Add(highRune);
            State.Emit(GameEventKind.RuneForged, player.Index, cardId: highRune.Definition.Id);

            GameOps.CheckDeaths(State);
        }

        private IEnumerator<object> PhaseCombat()
        {
            State.Phase = Phase.Combat;
            State.Emit(GameEventKind.PhaseEntered, State.ActivePlayerIndex, detail: "Combat");

            var attackerPlayer = State.Active;
            var defenderPlayer = State.Inactive;

            // Without eligible attackers the phase ends without a question and without any attack
            // or block events.
            var eligible = CombatRules.EligibleAttackers(State, attackerPlayer);
            if (eligible.Count == 0)
                yield break;

            var attackDecision = new DeclareAttackersDecision(attackerPlayer.Index, eligible.Select(c => c.InstanceId).ToList());
            yield return attackDecision;

            // An empty selection ends combat before any creature is tapped.
            var attackers = attackDecision.Attackers.Select(id => attackerPlayer.FindCreature(id)).ToList();
            if (attackers.Count == 0)
                yield break;

            // Attacking taps the creature and clears the summoning-tap mark. AttackedThisTurn
            // stays set until Cleanup.
            foreach (var attacker in attackers)
            {
                attacker.IsTapped = true;
                attacker.TappedBySummoning = false;
                attacker.IsAttacking = true;
                attacker.AttackedThisTurn = true;
            }
            State.Emit(GameEventKind.AttackersDeclared, attackerPlayer.Index, amount: attackers.Count);

            // Blockers can only be assigned to attackers in the blockable list. The full attacker
            // list is still passed to the defender for display.
            var blockable = attackers.Where(a => CombatRules.CanBeBlocked(State, a)).Select(a => a.InstanceId).ToList();
            var untappedBlockers = CombatRules.EligibleBlockers(State, defenderPlayer).Select(c => c.InstanceId).ToList();

            List<CombatPair> pairs = new List<CombatPair>();

            // When both lists are empty, "noUntapped" wins. When a block decision is asked, the
            // detail stays null even if no block is chosen.
            var skipped = untappedBlockers.Count == 0 ? "noUntapped" : blockable.Count == 0 ? "unblockable" : null;

            // The defender is only asked when at least one attacker can be blocked and at least
            // one blocker is available.
            if (blockable.Count > 0 && untappedBlockers.Count > 0)
            {
                var blockDecision = new DeclareBlockersDecision(
                    defenderPlayer.Index,
                    attackers.Select(a => a.InstanceId).ToList(),
                    blockable,
                    untappedBlockers);
                yield return blockDecision;

                // Each block pairs a declared attacker, matched by id, with a creature from the
                // defender's own row.
                pairs = blockDecision.Blocks
                    .Select(b => new CombatPair(attackers.First(a => a.InstanceId == b.AttackerId), defenderPlayer.FindCreature(b.BlockerId)))
                    .ToList();
            }

            // Emitted in every combat that got past the attack declaration, with zero pairs when
            // blocking was skipped.
            State.Emit(GameEventKind.BlockersDeclared, defenderPlayer.Index, amount: pairs.Count, detail: skipped);

            CombatResolver.Resolve(State, attackerPlayer, defenderPlayer, attackers, pairs);

            // Attacking ends for every declared attacker after resolution. Tapped state and
            // AttackedThisTurn are left as they are.
            foreach (var creature in attackers)
                creature.IsAttacking = false;
        }

        private IEnumerator<object> PhaseEnd()
        {
            State.Phase = Phase.End;
            State.Emit(GameEventKind.PhaseEntered, State.ActivePlayerIndex, detail: "End");

            var player = State.Active;

            // The end-phase hook runs before borrowed cards are returned, so it still sees them in
            // hand or graveyard.
            yield return _effects.OnEndPhaseBegin(Context(player.Index, "phase.end"), player);

            // Borrowed cards leave the hand before the hand limit is checked, so they never count
            // toward the discard.
            GibGeliehenesZurueck(player);

            if (player.Hand.Count > GameConstants.HandLimit)
            {
                // Exactly the excess must be chosen, since minimum and maximum are equal. A hand
                // two cards over the limit forces two discards.
                var excess = player.Hand.Count - GameConstants.HandLimit;
                var decision = new ChooseDecision(
                    player.Index,
                    "prompt.handLimitDiscard",
                    null,
                    ChoiceScope.HandCards,
                    player.Hand.Select(c => c.InstanceId).ToList(),
                    excess,
                    excess);
                yield return decision;

                foreach (var id in decision.Chosen.ToList())
                {
                    var card = player.FindHandCard(id);
                    GameOps.Discard(State, player, card, "handLimit");
                }

                State.Emit(GameEventKind.HandLimitDiscard, player.Index, amount: excess);
            }

            // Cleanup runs at the end of every turn, so end-of-round effects expire after each
            // player's turn.
            Cleanup();
        }

        /// <summary>
        /// Geliehene Karten aus Hand und Friedhof gehen auf den Friedhof ihres Besitzers zurück;
        /// danach ist nichts mehr geliehen.
        /// </summary>
        private void GibGeliehenesZurueck(PlayerState player)
        {
            if (player.BorrowedCardIds.Count == 0)
                return;

            // Only hand and graveyard are searched. Cards that left the borrowed set when played
            // are not in the set anymore.
            foreach (var pile in new[] { player.Hand, player.Graveyard })
            {
                foreach (var card in pile.ToList())
                {
                    if (!player.BorrowedCardIds.Contains(card.InstanceId))
                        continue;

                    pile.Remove(card);
                    // The card goes to its owner's graveyard even if it already sat in the
                    // borrower's graveyard. The event is credited to the borrower.
                    State.Player(card.OwnerIndex).Graveyard.Add(card);
                    State.Emit(GameEventKind.CardReturned, player.Index, card.InstanceId, cardId: card.CardId);
                }
            }

            // The whole set is cleared, including ids whose cards were in neither pile.
            player.BorrowedCardIds.Clear();
        }

        private void Cleanup()
        {
            foreach (var creature in State.AllCreatures.ToList())
            {
                // Damage and per-turn combat flags reset for creatures on both sides, not only the
                // active player's.
                creature.Damage = 0;
                creature.AttackedThisTurn = false;
                creature.SecondWindSelected = false;
            }

            foreach (var shard in State.AllShards.ToList())
                shard.UsedThisTurn = false;

            // Runs at the end of every turn, so a round here is a single turn.
            GameOps.ExpireModifiers(State, lifetime => lifetime.Kind == LifetimeKind.UntilEndOfRound);

            // Only the active player's creatures lose the flag. A flag set now on an opposing
            // creature lasts through that player's next turn until their own End phase.
            foreach (var creature in State.Active.CreatureRow)
                creature.CannotAttackNextControllerTurn = false;
        }
    }
}
