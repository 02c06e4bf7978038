/*
 * Computes madness damage, per-rune nourish cost, affordability and the sixth-sign condition for a
 * player's high runes.
 */
using System.Linq;
using Averrunes.Cards;
using Averrunes.Engine.State;

namespace Averrunes.Engine.Rules;

public static class NourishRules
{
    /// <summary>
    /// Controlling kaelen-der-bestandige cancels madness. Otherwise die-wahrerin takes 2 less,
    /// floored at 0, so a base of 1 becomes 0.
    /// </summary>
    public static int MadnessFor(PlayerState player)
    {
        if (player.ControlsCreature("kaelen-der-bestandige"))
        {
            return 0;
        }

        int damage = GameConstants.MadnessDamage(player.ActiveRuneCount);
        if (player.RuneMaster.Id == "die-wahrerin")
        {
            damage -= 2;
        }

        return damage < 0 ? 0 : damage;
    }

    public static int NourishCost(HighRuneInstance rune) => GameConstants.NourishCostPerRune + rune.ExtraNourishCost;

    public static bool CanAfford(PlayerState player, HighRuneInstance rune) => player.AvailableMana >= NourishCost(rune);

    /// <summary>
    /// Requires a non-empty rune area with at least SixthSignRuneCount distinct runes, every one of
    /// them nourished this phase.
    /// </summary>
    public static bool HasSixthSign(PlayerState player)
    {
        if (player.RuneArea.Count == 0) return false;
        if (player.RuneArea.Select(r => r.Rune).Distinct().Count() < GameConstants.SixthSignRuneCount) return false;
        return player.RuneArea.All(r => r.NourishedThisPhase);
    }
}
