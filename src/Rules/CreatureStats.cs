/*
 * Immutable snapshot of one Creature's computed attack, health, keyword flags and
 * damage-prevention status, which the combat rules read to decide Trample splits and First Strike
 * steps.
 */
using Averrunes.Engine.State;
using Averrunes.Cards;

namespace Averrunes.Engine.Rules
{
    /// <summary>Computed stats of one Creature.</summary>
    public readonly struct CreatureStats
    {
        public CreatureStats(int attack, int health, Keywords keywords, bool damagePrevented)
        {
            Attack = attack;
            Health = health;
            Keywords = keywords;
            DamagePrevented = damagePrevented;
        }

        public int Attack { get; }

        public int Health { get; }

        public Keywords Keywords { get; }

        /// <summary>
        /// True while a damage prevention is in effect.
        /// </summary>
        public bool DamagePrevented { get; }

        /// <summary>
        /// Bit test: a combined flag value counts only when every one of its bits is present, so
        /// FirstStrike|Trample needs both.
        /// </summary>
        public bool Has(Keywords keyword) => (Keywords & keyword) == keyword;

        public override string ToString() => $"{Attack}/{Health} {Keywords}";
    }
}
