using System.Collections.Generic;
using Averrunes.Cards;
using Averrunes.Engine.Rules;
using Averrunes.Engine.State;

namespace Averrunes.Engine.Effects;

/// <summary>The price a Bannform asks on top of its Mana: Leben to lose and cards to discard.</summary>
public readonly struct VaePrice
{
    public VaePrice(int lifeLoss, int discard)
    {
        LifeLoss = lifeLoss;
        Discard = discard;
    }

    /// <summary>The Leben the caster loses.</summary>
    public int LifeLoss { get; }

    /// <summary>The cards the caster discards.</summary>
    public int Discard { get; }

    public bool IsFree => LifeLoss == 0 && Discard == 0;
}

/// <summary>The per-spell rules the card effects share: the extra prices of a Bannform and the forms that always count as
/// against an opponent.</summary>
public static class SpellRules
{
    /// <summary>What a Bannform costs in <b>Leben</b> and discards; only the Sign form of the listed spells has such a price.</summary>
    public static VaePrice PriceOf(string cardId, InvocationForm form)
    {
        // Only the Sign form of a listed spell has a price; every other form and any unlisted card
        // is free.
        if (form != InvocationForm.Sign || !VaePrices.TryGetValue(cardId, out var price))
        {
            return new VaePrice(0, 0);
        }

        return price;
    }

    /// <summary>Forms that always pay the opponent surcharge.</summary>
    public static bool IsAlwaysAgainstOpponent(string cardId, InvocationForm form)
        => AlwaysAgainstOpponent.Contains((cardId, form));

    /// <summary>The opponent surcharge: +1 Mana while the opponent holds an active Hexerin.</summary>
    public static int WillSurcharge(GameState state, PlayerState caster)
        => state.Opponent(caster.Index).HasActiveRune(Rune.Hexerin) ? 1 : 0;

    /// <summary>The least this Bannform could cost in <b>Mana</b>: the spell's Mana price, plus the opponent surcharge when the
    /// Bannform always affects an opponent.</summary>
    public static int MinimumCost(GameState state, PlayerState caster, SpellDefinition spell, InvocationForm form)
    {
        var cost = spell[form].ManaCost;
        if (IsAlwaysAgainstOpponent(spell.Id, form))
        {
            // The surcharge for an optional opponent target is left out, because such a form could
            // also be cast without it.
            cost += WillSurcharge(state, caster);
        }

        return cost;
    }

    /// <summary>Whether the caster has Mana for the Bannform plus the opponent surcharge and, for a borrowed card, the borrow
    /// surcharge.</summary>
    public static bool CanAffordAgainstOpponent(GameState state, PlayerState caster, CardInstance card, SpellDefinition spell, InvocationForm form)
        => caster.AvailableMana >= spell[form].ManaCost + WillSurcharge(state, caster) + MainPhaseRules.BorrowSurcharge(caster, card);

    /// <summary>
    /// Keys are card ids; each value is (life loss, discard).
    /// </summary>
    private static readonly Dictionary<string, VaePrice> VaePrices = new()
    {
        ["kriegsruf"] = new VaePrice(2, 0),
        ["klingensturm"] = new VaePrice(2, 0),
        ["zorn-der-recken"] = new VaePrice(3, 0),
        ["sturmangriff"] = new VaePrice(3, 0),
        ["heldenmut"] = new VaePrice(2, 0),
        ["nebelschleier"] = new VaePrice(3, 0),
        ["fallstrick"] = new VaePrice(0, 1),
        ["klingenfinte"] = new VaePrice(2, 0),
        ["zweiter-atem"] = new VaePrice(3, 0),
        ["ausweichrolle"] = new VaePrice(2, 0),
        ["segen-der-quelle"] = new VaePrice(0, 1),
        ["rindenhaut"] = new VaePrice(0, 1),
        ["kreis-des-lebens"] = new VaePrice(2, 0),
        ["erneuerung"] = new VaePrice(2, 0),
        ["naturgewalt"] = new VaePrice(3, 0),
        ["gedankenblitz"] = new VaePrice(2, 1),
        ["ruckruf"] = new VaePrice(0, 1),
        ["vorausschau"] = new VaePrice(2, 0),
        ["studien-der-meister"] = new VaePrice(0, 2),
        ["neuordnung"] = new VaePrice(2, 0),
        ["siegel-der-stille"] = new VaePrice(2, 0),
        ["zwang"] = new VaePrice(2, 0),
        ["lahmender-eid"] = new VaePrice(2, 0),
        ["machtwort"] = new VaePrice(2, 0),
        ["standhaftigkeit"] = new VaePrice(2, 0),
    };

    /// <summary>
    /// Each entry lists a spell and a form that always count as affecting the opponent, even with
    /// no opponent target chosen.
    /// </summary>
    private static readonly HashSet<(string, InvocationForm)> AlwaysAgainstOpponent = new()
    {
        ("fallstrick", InvocationForm.Column),
        ("fallstrick", InvocationForm.Icon),
        ("fallstrick", InvocationForm.Sign),
        ("zwang", InvocationForm.Column),
        ("zwang", InvocationForm.Icon),
        ("zwang", InvocationForm.Sign),
        ("lahmender-eid", InvocationForm.Column),
        ("machtwort", InvocationForm.Column),
        ("machtwort", InvocationForm.Icon),
        ("siegel-der-stille", InvocationForm.Column),
        ("siegel-der-stille", InvocationForm.Icon),
        ("siegel-der-stille", InvocationForm.Sign),
    };
}
