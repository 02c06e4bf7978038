using System.Collections.Generic;
using System.Linq;
using Averrunes.Cards;
using Averrunes.Engine;
using Averrunes.Engine.Actions;
using Averrunes.Engine.Ai;
using Averrunes.Engine.Decks;
using Averrunes.Engine.Effects;
using Averrunes.Engine.Rules;
using Averrunes.Engine.State;
using Xunit;

namespace Averrunes.Tests;

/// <summary>Test helper: the shipped cards, decks in a known order and a game driven through Submit.</summary>
internal static class Spiel
{
    public static readonly CardDatabase Cards = CardDatabase.LoadShipped();

    public static readonly IReadOnlyList<string> AllIds = typeof(CardIds).GetFields()
        .Select(f => (string)f.GetValue(null)!).ToList();

    /// <summary>A valid 30-card deck: the given cards in draw order, then the master's other cards.</summary>
    public static DeckList Deck(string master, params string[] top)
    {
        var runeMaster = Cards.Get<RuneMasterDefinition>(master);
        var ids = new List<string>(top);
        foreach (var id in AllIds)
        {
            while (ids.Count < DeckValidator.RequiredDeckSize && Cards.Get(id) is DeckCardDefinition card
                   && DeckValidator.IsRuneAllowed(card, runeMaster) && ids.Count(x => x == id) < card.MaxCopies)
            {
                ids.Add(id);
            }
        }

        return new DeckList(master, master, ids);
    }

    /// <summary>Starts with NoShuffler, keeps both hands and stops at player 0's first main phase.</summary>
    public static GameEngine Begin(DeckList first, DeckList second, ICardEffects? effects = null)
    {
        var engine = GameEngine.Start(Cards, first, second, effects ?? CardEffects.Instance, new NoShuffler());
        Ok(engine, new MulliganAction(0, false));
        Ok(engine, new MulliganAction(1, false));
        return engine;
    }

    public static void Ok(GameEngine engine, GameAction action)
    {
        var result = engine.Submit(action);
        Assert.True(result.Accepted, result.ErrorKey);
    }

    public static void Refused(GameEngine engine, GameAction action, string errorKey)
    {
        var pending = engine.Pending;
        Assert.Equal(errorKey, engine.Submit(action).ErrorKey);
        Assert.Same(pending, engine.Pending);
    }

    public static CardInstance InHand(GameEngine engine, int player, string cardId) =>
        engine.State.Player(player).Hand.First(c => c.CardId == cardId);

    /// <summary>The active player plays the creature from hand; its enter trigger may ask next.</summary>
    public static CreatureInstance Play(GameEngine engine, string cardId)
    {
        var player = engine.State.ActivePlayerIndex;
        var card = InHand(engine, player, cardId);
        Ok(engine, new PlayCreatureAction(player, card.InstanceId));
        return engine.State.AllCreatures.First(c => c.InstanceId == card.InstanceId);
    }

    public static void Cast(GameEngine engine, string cardId, InvocationForm form)
    {
        var player = engine.State.ActivePlayerIndex;
        Ok(engine, new CastSpellAction(player, InHand(engine, player, cardId).InstanceId, form));
    }

    public static void Choose(GameEngine engine, params int[] ids) =>
        Ok(engine, new ChooseAction(engine.Pending!.PlayerIndex, ids));

    /// <summary>Lets EinfacheKi answer until the next main phase question (or the game's end).</summary>
    public static void KiBisHauptphase(GameEngine engine)
    {
        while (engine.Pending is not null and not MainPhaseDecision)
        {
            Ok(engine, new EinfacheKi().Entscheide(engine.State, CardEffects.Instance, engine.Pending));
        }
    }

    /// <summary>Ends the main phase, attacks with none and runs to the other player's main phase.</summary>
    public static void NextMain(GameEngine engine)
    {
        var next = 1 - engine.State.ActivePlayerIndex;
        Ok(engine, new EndMainPhaseAction(engine.State.ActivePlayerIndex));
        while (engine.Pending is not MainPhaseDecision main || main.PlayerIndex != next)
        {
            Ok(engine, engine.Pending is DeclareAttackersDecision attack
                ? new DeclareAttackersAction(attack.PlayerIndex, new List<int>())
                : new EinfacheKi().Entscheide(engine.State, CardEffects.Instance, engine.Pending!));
        }
    }

    /// <summary>Ends the main phase and declares the attackers; blocks follow if the defender is asked.</summary>
    public static void Attack(GameEngine engine, params CreatureInstance[] attackers)
    {
        var player = engine.State.ActivePlayerIndex;
        Ok(engine, new EndMainPhaseAction(player));
        Ok(engine, new DeclareAttackersAction(player, attackers.Select(a => a.InstanceId).ToList()));
    }

    public static HighRuneInstance AddRune(PlayerState player, Rune rune)
    {
        var highRune = new HighRuneInstance(Cards.HighRuneOf(rune));
        player.RuneArea.Add(highRune);
        return highRune;
    }

    public static IEnumerable<GameEvent> Events(GameEngine engine, GameEventKind kind) =>
        engine.State.Events.Where(e => e.Kind == kind);
}
