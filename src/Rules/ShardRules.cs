/*
 * Lists the shard card ids that can attach to a creature; any other id is not attachable, and the
 * internal property exposes the set read-only.
 */
using System.Collections.Generic;

namespace Averrunes.Engine.Rules;

public static class ShardRules
{
    private static readonly HashSet<string> Attachable = new()
    {
        "splitter-der-starke",
        "splitter-der-boe",
        "splitter-des-lebens",
        "splitter-des-geistes",
        "splitter-des-willens",
    };

    public static bool IsAttachable(string cardId) => Attachable.Contains(cardId);

    internal static IReadOnlyCollection<string> AllAttachable => Attachable;
}
