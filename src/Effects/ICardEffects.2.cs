using System.Collections.Generic;
using Averrunes.Cards;
using Averrunes.Engine.State;

namespace Averrunes.Engine.Effects;

// ICardEffects abstrahiert die Effektschicht. Der Kern ruft Effekte, kennt sie aber nicht.
// Effekte sind IEnumerator<object>, die Entscheidungen an die Spielschleife uebergeben.

public interface ICardEffects
{
    /// <summary>
    /// Every hook yields objects to the game loop, which suspends at each yielded decision and
    /// resumes once it is answered.
    /// </summary>
    IEnumerator<object> OnCreatureEntered(EffectContext context, CreatureInstance creature);

    IEnumerator<object> OnShardPlaced(EffectContext context, ShardInstance shard);

    IEnumerator<object> CastSpell(EffectContext context, CardInstance card, SpellDefinition spell, InvocationForm form);

    // Untergrenze des Zauberpreises, die der Aktionsvalidierer vor dem Wirken prueft.
    int MinimumSpellCost(GameState state, PlayerState caster, SpellDefinition spell, InvocationForm form);

    IEnumerator<object> OnMainPhaseBegin(EffectContext context, PlayerState player);

    IEnumerator<object> OnEndPhaseBegin(EffectContext context, PlayerState player);

    // AfterNourish laeuft, nachdem der Spieler seine Runen genaehrt hat.
    IEnumerator<object> AfterNourish(EffectContext context, PlayerState player);

    // AfterSpellResolved folgt auf jeden aufgeloesten Zauber.
    IEnumerator<object> AfterSpellResolved(EffectContext context, PlayerState caster, SpellDefinition spell, InvocationForm form);
}
