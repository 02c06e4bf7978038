namespace Averrunes.Cards;

/// <summary>
/// The runes of the cards. Neutral cards fit every deck; the other five each have a high rune.
/// </summary>
public enum Rune
{
    Neutral,
    Kaelen,
    Vitality,
    Eile,
    Vier,
    Hexerin,
}

/// <summary>The races of the creatures, which auras and rune masters ask for.</summary>
public enum Race
{
    Person,
    Tier,
    Elbe,
}

public enum CardKind
{
    RuneMaster,
    HighRune,
    Creature,
    Spell,
    Shard,
    /// <summary>Named by the deck rules; no card of the data has this kind.</summary>
    Token,
}

/// <summary>
/// The three forms of a spell, cheapest first. Each form is also known under two other names,
/// which are the same values.
/// </summary>
public enum InvocationForm
{
    Gu,
    Ardai,
    Vae,
    Celestial = Gu,
    Column = Gu,
    Absolute = Ardai,
    Icon = Ardai,
    Sovereign = Vae,
    Sign = Vae,
}
