namespace Averrunes.Engine.State
{
    /// <summary>
    /// Feste Regelkonstanten.
    /// </summary>
    public static class GameConstants
    {
        /// <summary>Starting life for both players.</summary>
        public const int StartingLife = 20;

        /// <summary>Hard cap on life.</summary>
        public const int MaxLife = 20;

        /// <summary>Starting base mana maximum.</summary>
        public const int StartingBaseMana = 0;

        /// <summary>Cap on the base mana maximum.</summary>
        public const int MaxBaseMana = 10;

        /// <summary>Maximum number of mana stones in play per player.</summary>
        public const int MaxManaStones = 3;

        /// <summary>Hard cap on total mana maximum (10 + 3).</summary>
        public const int MaxTotalMana = 13;

        /// <summary>Cards drawn by the first player of the game.</summary>
        public const int StartingHandFirstPlayer = 5;

        /// <summary>Cards drawn by the second player of the game.</summary>
        public const int StartingHandSecondPlayer = 6;

        /// <summary>Maximum hand size kept at end of the turn.</summary>
        public const int HandLimit = 7;

        /// <summary>Mana Shards needed to Forge a Creature Fragment.</summary>
        public const int ShardsPerForge = 3;

        /// <summary>Mana cost of Forging a Creature Fragment.</summary>
        public const int ForgeManaCost = 2;

        /// <summary>Mana surcharge for Borrowing a Shard.</summary>
        public const int BorrowSurcharge = 1;

        /// <summary>Life healed when a Rune of Vitality High Rune is triggered.</summary>
        public const int VitalityRuneHeal = 1;

        /// <summary>Mana per Rune to Nourish a High Rune.</summary>
        public const int NourishCostPerRune = 1;

        /// <summary>Rune count at/above which the Rune of the Sixth Sign Lore of Madness triggers.</summary>
        public const int SixthSignRuneCount = 3;

        /// <summary>Self-damage of the Rune of the Sixth Sign: activeRuneCount × (activeRuneCount − 1).</summary>
        public static int MadnessDamage(int activeRuneCount) =>
            activeRuneCount > 1 ? activeRuneCount * (activeRuneCount - 1) : 0;
    }
}
