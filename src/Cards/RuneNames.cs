using System.Collections.Generic;

namespace Averrunes.Cards;

public static class RuneNames
{
    /// <summary>The five runes that have a high rune, in enum order; Neutral is not among them.</summary>
    public static IReadOnlyList<Rune> All { get; } =
        new[] { Rune.Kaelen, Rune.Vitality, Rune.Eile, Rune.Vier, Rune.Hexerin };

    /// <summary>The German name of a rune, as the deck messages show it.</summary>
    public static string ToGerman(Rune rune) => rune switch
    {
        Rune.Kaelen => "Stärke",
        Rune.Vitality => "Lebenskraft",
        Rune.Eile => "Geschicklichkeit",
        Rune.Vier => "Wissen",
        Rune.Hexerin => "Willen",
        _ => "Neutral",
    };
}
