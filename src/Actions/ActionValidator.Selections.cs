using System.Collections.Generic;
using System.Linq;

namespace Averrunes.Engine.Actions;

// Die Antworten, die Ids aus einer angebotenen Menge waehlen: Angreifer, Auswahl und Reihenfolge.

public static partial class ActionValidator
{
    // Every attacker must be among the eligible creatures, none twice; an empty list declares no
    // attack.
    private static string? ValidateAttackers(DeclareAttackersDecision decision, GameAction action)
    {
        if (action is not DeclareAttackersAction declare)
        {
            return "error.expectedAttackers";
        }

        if (declare.AttackerIds.Any(id => !decision.EligibleCreatureIds.Contains(id)))
        {
            return "error.attack.notEligible";
        }

        if (declare.AttackerIds.Distinct().Count() != declare.AttackerIds.Count)
        {
            return "error.attack.duplicateAttacker";
        }

        return null;
    }

    // Between Minimum and Maximum ids, each one of the options, none twice.
    private static string? ValidateChoose(ChooseDecision decision, GameAction action)
    {
        if (action is not ChooseAction choose)
        {
            return "error.expectedChoose";
        }

        if (choose.ChosenIds.Count < decision.Minimum)
        {
            return "error.choose.tooFew";
        }

        if (choose.ChosenIds.Count > decision.Maximum)
        {
            return "error.choose.tooMany";
        }

        if (choose.ChosenIds.Any(id => !decision.Options.Contains(id)))
        {
            return "error.choose.notAnOption";
        }

        if (choose.ChosenIds.Distinct().Count() != choose.ChosenIds.Count)
        {
            return "error.choose.duplicate";
        }

        return null;
    }

    // TopOrder and UnderDeck together hold every shown card exactly once, because the effect puts
    // back only what these lists name; UnderDeck stays empty unless the decision allows it.
    private static string? ValidateOrder(OrderCardsDecision decision, GameAction action)
    {
        if (action is not OrderCardsAction order)
        {
            return "error.expectedOrder";
        }

        if (order.UnderDeck.Count > 0 && !decision.MayPutUnderDeck)
        {
            return "error.order.underDeckNotAllowed";
        }

        List<int> named = order.TopOrder.Concat(order.UnderDeck).ToList();
        if (named.Any(id => !decision.CardIds.Contains(id)))
        {
            return "error.order.notShown";
        }

        if (named.Distinct().Count() != named.Count)
        {
            return "error.order.duplicateCard";
        }

        if (named.Count != decision.CardIds.Count)
        {
            return "error.order.missingCard";
        }

        return null;
    }
}
