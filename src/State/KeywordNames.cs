/*
 * Maps keyword flags to German display names and defines CreatureModifier, a stat and keyword
 * grant with a lifetime that can also act as an all-damage shield. The factory methods fill unused
 * fields with zero, Keywords.None or false, so each modifier carries only the effect its factory
 * names.
 */
namespace Averrunes.Engine.State
{
    /// <summary>German display names for the keyword tokens (<see cref="Keywords"/>).</summary>
    public static class KeywordNames
    {
        /// <summary>
        /// Only the three listed keywords get a German name; any other value falls back to the
        /// enum's own ToString text.
        /// </summary>
        public static string ToGerman(Keywords keyword) => keyword switch
        {
            Keywords.FirstStrike => "Erstschlag",
            Keywords.Trample => "Durchbruch",
            Keywords.Unblockable => "Kann nicht geblockt werden",
            _ => keyword.ToString(),
        };
    }

    /// <summary>
    /// A granted-stats entry on one Creature, valid for its <see cref="Lifetime"/>.
    /// <see cref="PreventsAllDamage"/> marks an all-damage shield.
    /// </summary>
    public sealed class CreatureModifier
    {
        public CreatureModifier(string sourceCardId, int attack, int health, Keywords keywords, bool preventsAllDamage, Lifetime lifetime)
        {
            SourceCardId = sourceCardId;
            Attack = attack;
            Health = health;
            Keywords = keywords;
            // Among the factories only DamageShield sets this to true, and its modifier carries no
            // stats or keywords.
            PreventsAllDamage = preventsAllDamage;
            Lifetime = lifetime;
        }

        public string SourceCardId { get; }

        public int Attack { get; }

        public int Health { get; }

        public Keywords Keywords { get; }

        /// <summary>True for an all-damage shield.</summary>
        public bool PreventsAllDamage { get; }

        public Lifetime Lifetime { get; }

        public static CreatureModifier Stats(string source, int attack, int health, Lifetime lifetime) =>
            new CreatureModifier(source, attack, health, Keywords.None, false, lifetime);

        public static CreatureModifier Keyword(string source, Keywords keywords, Lifetime lifetime) =>
            new CreatureModifier(source, 0, 0, keywords, false, lifetime);

        /// <summary>
        /// Puts a stat change and a keyword grant in one entry, so both share one source and one
        /// lifetime.
        /// </summary>
        public static CreatureModifier StatsAndKeyword(string source, int attack, int health, Keywords keywords, Lifetime lifetime) =>
            new CreatureModifier(source, attack, health, keywords, false, lifetime);

        /// <summary>All-damage shield.</summary>
        public static CreatureModifier DamageShield(string source, Lifetime lifetime) =>
            new CreatureModifier(source, 0, 0, Keywords.None, true, lifetime);
    }
}
