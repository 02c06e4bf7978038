using System.Collections.Generic;
using Averrunes.Cards;
using Averrunes.Engine.State;

namespace Averrunes.Engine.Effects;

// ICardEffects abstrahiert die Effektschicht. Der Kern ruft Effekte, kennt sie aber nicht.
// Effekte sind IEnumerator<object>, die Entscheidungen an die Spielschleife uebergeben.

/// <summary>Hooks into the engine's phase loops.</summary>
/// <remarks>
/// Every hook yields objects to the game loop, which suspends at each yielded decision and
/// resumes once it is answered.
/// </remarks>
public interface ICardEffects
{
    /// <summary>", wenn diese Kreatur ins Spiel kommt".</summary>
    IEnumerator<object> OnCreatureEntered(EffectContext context, CreatureInstance creature);

    /// <summary>", wenn dieses Arkanum ins Spiel kommt".</summary>
    IEnumerator<object> OnShardPlaced(EffectContext context, ShardInstance shard);

    /// <summary>Resolves a spell in the chosen Bannform.</summary>
    IEnumerator<object> CastSpell(EffectContext context, CardInstance card, SpellDefinition spell, InvocationForm form);

    /// <summary>The least Mana a Bannform could cost this caster right now, so an unplayable Bannform can be greyed out.</summary>
    // Untergrenze des Zauberpreises, die der Aktionsvalidierer vor dem Wirken prueft.
    int MinimumSpellCost(GameState state, PlayerState caster, SpellDefinition spell, InvocationForm form);

    /// <summary>At the start of the player's main phase.</summary>
    IEnumerator<object> OnMainPhaseBegin(EffectContext context, PlayerState player);

    /// <summary>At the start of the player's end phase.</summary>
    IEnumerator<object> OnEndPhaseBegin(EffectContext context, PlayerState player);

    /// <summary>After the player's Nahrung was received.</summary>
    // AfterNourish laeuft, nachdem der Spieler seine Runen genaehrt hat.
    IEnumerator<object> AfterNourish(EffectContext context, PlayerState player);

    /// <summary>After a spell's price was paid and it resolved.</summary>
    // AfterSpellResolved folgt auf jeden aufgeloesten Zauber.
    IEnumerator<object> AfterSpellResolved(EffectContext context, PlayerState caster, SpellDefinition spell, InvocationForm form);
}

/// <summary>The default: nothing has an effect. Implement <see cref="ICardEffects"/> to give cards their text.</summary>
public sealed class NoCardEffects : ICardEffects
{
    /// <summary>
    /// This is a stateless shared instance; there is no need to create more.
    /// </summary>
    public static readonly NoCardEffects Instance = new();

    public IEnumerator<object> OnCreatureEntered(EffectContext context, CreatureInstance creature) { yield break; }

    public IEnumerator<object> OnShardPlaced(EffectContext context, ShardInstance shard) { yield break; }

    public IEnumerator<object> CastSpell(EffectContext context, CardInstance card, SpellDefinition spell, InvocationForm form) { yield break; }

    /// <summary>
    /// With no effects, the least cost is simply the form's printed Mana, with no surcharge.
    /// </summary>
    public int MinimumSpellCost(GameState state, PlayerState caster, SpellDefinition spell, InvocationForm form) => spell[form].ManaCost;

    public IEnumerator<object> OnMainPhaseBegin(EffectContext context, PlayerState player) { yield break; }

    public IEnumerator<object> OnEndPhaseBegin(EffectContext context, PlayerState player) { yield break; }

    public IEnumerator<object> AfterNourish(EffectContext context, PlayerState player) { yield break; }

    public IEnumerator<object> AfterSpellResolved(EffectContext context, PlayerState caster, SpellDefinition spell, InvocationForm form) { yield break; }
}
