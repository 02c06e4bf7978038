using System.Collections.Generic;
using Averrunes.Cards;
using Averrunes.Engine.Actions;
using Averrunes.Engine.Rules;
using Averrunes.Engine.State;

namespace Averrunes.Engine.Effects;

/// <summary>A Bannform being cast: the effect context, the card, the spell + Bannform, its price and the target choices.</summary>
public sealed class SpellCast
{
    /// <summary>
    /// This guard makes Pay run only once, even if a spell's effect calls it more than once.
    /// </summary>
    private bool _paid;

    public SpellCast(EffectContext context, CardInstance card, SpellDefinition spell, InvocationForm form)
    {
        Context = context;
        Card = card;
        Spell = spell;
        Form = form;
    }

    public EffectContext Context { get; }

    public CardInstance Card { get; }

    public SpellDefinition Spell { get; }

    public InvocationForm Form { get; }

    public GameState State => Context.State;

    public PlayerState Caster => Context.Controller;

    public PlayerState Enemy => Context.Enemy;

    /// <summary>Whether the cast affects an opponent - then the opponent surcharge is paid.</summary>
    public bool AffectsOpponent { get; set; }

    /// <summary>Pays the spell's price once: the Mana price with the opponent surcharge and the borrow surcharge, then the
    /// form's discard and Leben.</summary>
    public IEnumerator<object> Pay()
    {
        // Later calls return at once, so Mana, discard and life are never charged twice.
        if (_paid)
        {
            yield break;
        }

        // The flag is set before the first yield, so a call made while a discard is pending also
        // sees the cast as paid.
        _paid = true;
        var mana = Spell[Form].ManaCost;
        // AffectsOpponent must be settled before Pay for the surcharge to apply; choosing a target
        // afterwards adds nothing.
        if (AffectsOpponent || SpellRules.IsAlwaysAgainstOpponent(Spell.Id, Form))
        {
            mana += SpellRules.WillSurcharge(State, Caster);
        }

        // The borrow surcharge is charged on every cast, whether or not it targets an opponent.
        mana += MainPhaseRules.BorrowSurcharge(Caster, Card);
        GameOps.Pay(State, Caster, mana, Spell.Id);

        var price = SpellRules.PriceOf(Spell.Id, Form);
        if (price.Discard > 0)
        {
            // The nested discard coroutine is yielded so its decision reaches the caster before
            // any life is lost.
            yield return EffectPrimitives.Discard(Context, Caster, price.Discard);
        }

        if (price.LifeLoss > 0)
        {
            GameOps.LoseLife(State, Caster, price.LifeLoss, Spell.Id);
        }
    }

    /// <summary>Puts the card into the caster's Friedhof.</summary>
    public void ToGraveyard() => Caster.Graveyard.Add(Card);

    /// <summary>Your own creature to target.</summary>
    public ChooseDecision ChooseOwn(int minimum, int maximum, string promptKey = "prompt.chooseOwnCreature")
        => Context.Choose(promptKey, ChoiceScope.Creatures, Context.OwnCreatures(), minimum, maximum);

    /// <summary>An opponent creature to target - only if the caster can afford the opponent surcharge. A required target marks
    /// the cast as affecting the opponent.</summary>
    public ChooseDecision? ChooseEnemy(int minimum, int maximum, string promptKey = "prompt.chooseEnemyCreature")
    {
        if (!SpellRules.CanAffordAgainstOpponent(State, Caster, Card, Spell, Form))
        {
            return null;
        }

        var decision = Context.Choose(promptKey, ChoiceScope.Creatures, Context.TargetableEnemyCreatures(), minimum, maximum);
        // A target that may be skipped does not mark the cast, since the opponent may end up
        // unaffected; use NoteIfEnemyTargets after the choice.
        if (decision is not null && minimum > 0)
        {
            AffectsOpponent = true;
        }

        return decision;
    }

    /// <summary>Your own or an opponent creature to target - one question; opponent creatures only if the surcharge is affordable.</summary>
    public ChooseDecision ChooseAny(int minimum, int maximum, string promptKey = "prompt.chooseCreature")
    {
        // Without Mana for the surcharge, only the caster's own creatures are offered.
        var candidates = SpellRules.CanAffordAgainstOpponent(State, Caster, Card, Spell, Form)
            ? Context.AnyTargetableCreature()
            : Context.OwnCreatures();
        return Context.Choose(promptKey, ChoiceScope.Creatures, candidates, minimum, maximum);
    }

    /// <summary>Marks the cast as affecting the opponent if any of the creatures is an opponent's.</summary>
    public void NoteIfEnemyTargets(IEnumerable<int> creatureIds)
    {
        foreach (var id in creatureIds)
        {
            var creature = State.FindCreature(id);
            // One opponent creature is enough to mark the cast; creatures that no longer exist are
            // ignored.
            if (creature is not null && creature.OwnerIndex != Caster.Index)
            {
                AffectsOpponent = true;
                return;
            }
        }
    }

    /// <summary>The still-existing creatures out of a decision's selection.</summary>
    public IEnumerable<CreatureInstance> Creatures(ChooseDecision decision) => Context.Creatures(decision.Chosen);

    /// <summary>The chosen creature, if anything was chosen and it still exists.</summary>
    public CreatureInstance? Creature(ChooseDecision decision) => decision.ChoseAnything ? State.FindCreature(decision.Single) : null;
}
