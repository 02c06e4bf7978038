// Runtime helpers an effect coroutine uses to read the game and request decisions — so card effects
// stay declarative ("draw 2", "choose a target") and the engine owns how they're asked for and
// applied. Card text lives in data; the prose lives in i18n.
using System.Collections.Generic;
using System.Linq;
using Averrunes.Engine.Actions;
using Averrunes.Engine.Rules;
using Averrunes.Engine.State;

namespace Averrunes.Engine.Effects;

/// <summary>The context an effect coroutine runs in — the game, a shuffler, and who controls the effect.</summary>
public sealed class EffectContext
{
    /// <summary>Creates a context for an effect resolving in <paramref name="state"/>.</summary>
    public EffectContext(GameState state, IShuffler shuffler, int controllerIndex, string sourceCardId)
    {
        State = state;
        Shuffler = shuffler;
        ControllerIndex = controllerIndex;
        SourceCardId = sourceCardId;
    }

    /// <summary>The live game state.</summary>
    public GameState State { get; }
    /// <summary>The shuffler for any randomly-ordered verb.</summary>
    public IShuffler Shuffler { get; }
    /// <summary>The 0-based seat that controls this effect.</summary>
    public int ControllerIndex { get; }
    /// <summary>The definition id of the card whose trigger or spell is resolving.</summary>
    public string SourceCardId { get; }

    /// <summary>The controlling player's state.</summary>
    public PlayerState Controller => State.Player(ControllerIndex);
    /// <summary>The opponent's state.</summary>
    public PlayerState Enemy => State.Opponent(ControllerIndex);

    // ---- candidate sets for target selection ---------------------------------------------------

    /// <summary>Instance ids of the controller's current creatures.</summary>
    public IReadOnlyList<int> OwnCreatures() =>
        Controller.CreatureRow.Select(c => c.InstanceId).ToList();

    /// <summary>Instance ids of the opponent's creatures a reach-out verb may currently touch
    /// — aegis-protected creatures are resistant to the spells of their
    /// controller's opponent, and so offer no target at all.</summary>
    public IReadOnlyList<int> TargetableEnemyCreatures() =>
        Enemy.CreatureRow.Where(c => !StatsCalculator.IsProtectedFromOpponentSpells(State, c))
            .Select(c => c.InstanceId).ToList();

    /// <summary>Instance ids of every creature a verb may touch — own creatures and the reachable
    /// enemy ones.</summary>
    public IReadOnlyList<int> AnyTargetableCreature() =>
        OwnCreatures().Concat(TargetableEnemyCreatures()).ToList();

    // ---- decision requests ---------------------------------------------------------------------

    /// <summary>Asks a controller to pick from <paramref name="options"/>, or returns <c>null</c>
    /// when there are too few options to ask at all (the effect then fizzles/skips).</summary>
    public ChooseDecision? Choose(string promptKey, ChoiceScope scope,
                                  IReadOnlyList<int> options, int minimum, int maximum,
                                  int? deciderIndex = null)
    {
        // Returns null when there are too few options to satisfy the minimum. Callers treat that
        // as a fizzle instead of prompting.
        if (options.Count < minimum) return null;
        // Caps the maximum at the number of options. For example, maximum 3 with 2 options gives
        // 2.
        var max = maximum < options.Count ? maximum : options.Count;
        // The decider defaults to the controller. Passing an index lets the opponent decide
        // instead.
        return new ChooseDecision(deciderIndex ?? ControllerIndex, promptKey, SourceCardId,
                                  scope, options, minimum, max);
    }

    /// <summary>Resolves a creature instance id to its runtime copy, or null.</summary>
    public CreatureInstance? Creature(int instanceId) => State.FindCreature(instanceId);

    /// <summary>Resolves a collection of ids to creatures, skipping any that no longer exist.</summary>
    public IEnumerable<CreatureInstance> Creatures(IEnumerable<int> instanceIds)
    {
        // Evaluated lazily, so each id is looked up in the state as it is when enumerated.
        foreach (var id in instanceIds)
        {
            var c = State.FindCreature(id);
            // Ids whose creature has left play are skipped, not returned as null.
            if (c != null) yield return c;
        }
    }

    // ---- lifetimes -----------------------------------------------------------------------------

    /// <summary>Id-only lifetime: ends at the start of the next round ("...for the round").</summary>
    public Lifetime UntilEndOfRound => Lifetime.EndOfRound;
    /// <summary>Id-only lifetime: wears off at the start of the controller's next turn ("until your
    /// next turn"). See <see cref="Lifetime"/>'s <c>StartOfNextTurnOf</c> caveat.</summary>
    public Lifetime UntilMyNextTurn => Lifetime.StartOfNextTurnOf(ControllerIndex);

    /// <summary>Records a card-effect event for the log / public-view filter.</summary>
    public void Emit(GameEventKind kind, int playerIndex = -1, int instanceId = 0, int amount = 0) =>
        State.Emit(kind, playerIndex, instanceId, amount, SourceCardId);

    /// <summary>Records that a trigger fizzled (no valid target) — a card-level event.</summary>
    public void Fizzle() =>
        State.Emit(GameEventKind.TriggerFizzled, ControllerIndex, 0, 0, SourceCardId);
}
