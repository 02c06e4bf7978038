/*
 * Maps card ids to built-in creature traits through three fixed tables: keywords, entering play
 * ready, and never attacking. Ids missing from a table get Keywords.None or false.
 */
using System.Collections.Generic;
using Averrunes.Engine.State;

namespace Averrunes.Engine.Rules;

public static class IntrinsicAbilities
{
    /// <summary>
    /// Each listed card has one keyword here; StatsCalculator adds more from modifiers and shards.
    /// </summary>
    private static readonly Dictionary<string, Keywords> KeywordTable = new()
    {
        ["klingentanzerin"] = Keywords.FirstStrike,
        ["alter-hohlenbar"] = Keywords.Trample,
        ["zwergen-kriegskoloss"] = Keywords.Trample,
        ["schattenpirscher"] = Keywords.Unblockable,
        ["kampfgans"] = Keywords.FirstStrike,
        ["gerupftes-huhn"] = Keywords.Unblockable,
    };

    private static readonly HashSet<string> EntersReadyTable = new()
    {
        "waldfuchs",
        "elben-waldlaufer",
        "sturmfalke-von-lindau",
        "elben-botengangerin",
        "panischer-hahn",
    };

    private static readonly HashSet<string> NeverAttacksTable = new()
    {
        "sturkoepfiges-schaf",
    };

    public static bool NeverAttacks(string cardId) => NeverAttacksTable.Contains(cardId);

    /// <summary>
    /// These internal properties expose the tables themselves as read-only views.
    /// </summary>
    internal static IReadOnlyCollection<string> AllNeverAttacks => NeverAttacksTable;

    public static Keywords KeywordsOf(string cardId) => KeywordTable.TryGetValue(cardId, out Keywords keywords) ? keywords : Keywords.None;

    public static bool EntersReady(string cardId) => EntersReadyTable.Contains(cardId);

    internal static IReadOnlyDictionary<string, Keywords> AllKeywords => KeywordTable;
    internal static IReadOnlyCollection<string> AllEntersReady => EntersReadyTable;
}
