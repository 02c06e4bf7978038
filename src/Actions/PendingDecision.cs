/*
 * Models the questions the engine puts to a player while play waits. Each decision subtype carries
 * the player index, a prompt key, an optional source card id and the data needed to answer, such
 * as eligible ids, option lists with bounds, or revealed card ids. Once answered, the matching
 * GameAction is stored in Answer, and the typed accessors on each subtype cast it back to their
 * action type for the code that resumes.
 */
using System.Collections.Generic;
using Averrunes.Cards;

namespace Averrunes.Engine.Actions;

// PendingDecision ist die Grenze zwischen Kern und UI-Schicht. Der Kern stellt sie, die
// Effekte suspendieren an ihr.

public enum ChoiceScope
{
    /// <summary>
    /// This names the kind of object that the ids in ChooseDecision.Options refer to.
    /// </summary>
    Creatures,
    HandCards,
    GraveyardCards,
    Shards,
    HighRunes,
    // Karten, die ein Effekt aufgedeckt hat.
    RevealedDeckCards,
}

public abstract class PendingDecision
{
    protected PendingDecision(int playerIndex, string promptKey, string? sourceCardId)
    {
        this.PlayerIndex = playerIndex;
        this.PromptKey = promptKey;
        this.SourceCardId = sourceCardId;
    }

    /// <summary>
    /// Answer is null until an answer is stored; the internal setter lets only this assembly store
    /// one.
    /// </summary>
    public GameAction? Answer { get; internal set; }

    public int PlayerIndex { get; }

    public string PromptKey { get; }

    public string? SourceCardId { get; }
}

public sealed class MulliganDecision : PendingDecision
{
    public MulliganDecision(int playerIndex)
        : base(playerIndex, "prompt.mulligan", null)
    {
    }

    /// <summary>
    /// Reading this before an answer is stored throws, because the null Answer is dereferenced; an
    /// answer of another action type throws on the cast.
    /// </summary>
    public bool TakeMulligan => ((MulliganAction)this.Answer!).TakeMulligan;
}

public sealed class NourishDecision : PendingDecision
{
    public NourishDecision(int playerIndex, IReadOnlyList<Rune> undecidedRunes, int availableMana)
        : base(playerIndex, "prompt.nourish", null)
    {
        this.UndecidedRunes = undecidedRunes;
        this.AvailableMana = availableMana;
    }

    public IReadOnlyList<Rune> UndecidedRunes { get; }

    public int AvailableMana { get; }

    /// <summary>
    /// Unlike the accessors that use !, this returns null while unanswered, but the cast still
    /// throws if the answer is not a NourishAction.
    /// </summary>
    public NourishAction? Choice => (NourishAction?)this.Answer;
}

public sealed class MainPhaseDecision : PendingDecision
{
    public MainPhaseDecision(int playerIndex)
        : base(playerIndex, "prompt.mainPhase", null)
    {
    }

    /// <summary>
    /// The raw answer is returned because a main-phase answer can be any of several action types.
    /// </summary>
    public GameAction? Chosen => this.Answer;
}

public sealed class DeclareAttackersDecision : PendingDecision
{
    public DeclareAttackersDecision(int playerIndex, IReadOnlyList<int> eligibleCreatureIds)
        : base(playerIndex, "prompt.declareAttackers", null)
    {
        this.EligibleCreatureIds = eligibleCreatureIds;
    }

    public IReadOnlyList<int> EligibleCreatureIds { get; }

    /// <summary>
    /// Like TakeMulligan, this needs a DeclareAttackersAction answer before it is read.
    /// </summary>
    public IReadOnlyList<int> Attackers => ((DeclareAttackersAction)this.Answer!).AttackerIds;
}

public sealed class DeclareBlockersDecision : PendingDecision
{
    public DeclareBlockersDecision(
        int playerIndex,
        IReadOnlyList<int> attackerIds,
        IReadOnlyList<int> blockableAttackerIds,
        IReadOnlyList<int> eligibleBlockerIds)
        : base(playerIndex, "prompt.declareBlockers", null)
    {
        // AttackerIds is the list that ActionValidator resolves to creatures before calling
        // CombatRules.ValidateBlocks.
        this.AttackerIds = attackerIds;
        // Nur diese Angreifer darf der Verteidiger blocken.
        this.BlockableAttackerIds = blockableAttackerIds;
        this.EligibleBlockerIds = eligibleBlockerIds;
    }

    public IReadOnlyList<int> AttackerIds { get; }

    public IReadOnlyList<int> BlockableAttackerIds { get; }

    public IReadOnlyList<int> EligibleBlockerIds { get; }

    public IReadOnlyList<BlockAssignment> Blocks => ((DeclareBlockersAction)this.Answer!).Assignments;
}

public sealed class ChooseDecision : PendingDecision
{
    public ChooseDecision(
        int playerIndex,
        string promptKey,
        string? sourceCardId,
        ChoiceScope scope,
        IReadOnlyList<int> options,
        int minimum,
        int maximum)
        : base(playerIndex, promptKey, sourceCardId)
    {
        this.Scope = scope;
        this.Options = options;
        // These bound how many ids an answer may pick, and are stored as given.
        this.Minimum = minimum;
        this.Maximum = maximum;
    }

    public ChoiceScope Scope { get; }

    public IReadOnlyList<int> Options { get; }

    public int Minimum { get; }

    public int Maximum { get; }

    public IReadOnlyList<int> Chosen => ((ChooseAction)this.Answer!).ChosenIds;

    /// <summary>
    /// ChoseAnything and Single both read Chosen, so both need a ChooseAction answer. Single takes
    /// the first id and fails on an empty choice, so test ChoseAnything first when Minimum is 0.
    /// </summary>
    public bool ChoseAnything => this.Chosen.Count > 0;

    public int Single => this.Chosen[0];
}

// OrderCardsDecision loest die Wahl zum Ordnen und Unterbringen aufgedeckter Karten aus.
public sealed class OrderCardsDecision : PendingDecision
{
    public OrderCardsDecision(
        int playerIndex,
        string promptKey,
        string? sourceCardId,
        IReadOnlyList<int> cardIds,
        bool mayPutUnderDeck)
        : base(playerIndex, promptKey, sourceCardId)
    {
        this.CardIds = cardIds;
        this.MayPutUnderDeck = mayPutUnderDeck;
    }

    public IReadOnlyList<int> CardIds { get; }

    public bool MayPutUnderDeck { get; }

    /// <summary>
    /// This returns null while unanswered, like NourishDecision.Choice.
    /// </summary>
    public OrderCardsAction? Order => (OrderCardsAction?)this.Answer;
}
