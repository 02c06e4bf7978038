namespace Averrunes.Cards;

/// <summary>A card of the card data, identified by its slug.</summary>
public abstract class CardDefinition
{
    protected CardDefinition(string id, string name, CardKind kind)
    {
        Id = id;
        Name = name;
        Kind = kind;
    }

    public string Id { get; }

    public string Name { get; }

    public CardKind Kind { get; }
}

/// <summary>A card that may go into a deck: creatures, shards and spells.</summary>
public abstract class DeckCardDefinition : CardDefinition
{
    protected DeckCardDefinition(string id, string name, CardKind kind, Rune rune, int maxCopies)
        : base(id, name, kind)
    {
        Rune = rune;
        MaxCopies = maxCopies;
    }

    public Rune Rune { get; }

    /// <summary>How many copies of this card one deck may hold.</summary>
    public int MaxCopies { get; }
}

public sealed class CreatureDefinition : DeckCardDefinition
{
    public CreatureDefinition(string id, string name, Rune rune, int maxCopies, int manaCost, int attack, int health, Race race)
        : base(id, name, CardKind.Creature, rune, maxCopies)
    {
        ManaCost = manaCost;
        Attack = attack;
        Health = health;
        Race = race;
    }

    public int ManaCost { get; }

    public int Attack { get; }

    public int Health { get; }

    public Race Race { get; }
}

public sealed class ShardDefinition : DeckCardDefinition
{
    public ShardDefinition(string id, string name, Rune rune, int maxCopies, int manaCost)
        : base(id, name, CardKind.Shard, rune, maxCopies)
    {
        ManaCost = manaCost;
    }

    public int ManaCost { get; }
}

/// <summary>One form of a spell, with its own mana price.</summary>
public sealed class SpellFormDefinition
{
    public SpellFormDefinition(int manaCost)
    {
        ManaCost = manaCost;
    }

    public int ManaCost { get; }
}

public sealed class SpellDefinition : DeckCardDefinition
{
    public SpellDefinition(string id, string name, Rune rune, int maxCopies, SpellFormDefinition gu, SpellFormDefinition ardai, SpellFormDefinition vae)
        : base(id, name, CardKind.Spell, rune, maxCopies)
    {
        Gu = gu;
        Ardai = ardai;
        Vae = vae;
    }

    public SpellFormDefinition Gu { get; }

    public SpellFormDefinition Ardai { get; }

    public SpellFormDefinition Vae { get; }

    public SpellFormDefinition this[InvocationForm form] => form switch
    {
        InvocationForm.Gu => Gu,
        InvocationForm.Ardai => Ardai,
        _ => Vae,
    };
}

/// <summary>A rune master leads a deck and allows its two runes besides Neutral.</summary>
public sealed class RuneMasterDefinition : CardDefinition
{
    public RuneMasterDefinition(string id, string name, Rune firstRune, Rune secondRune)
        : base(id, name, CardKind.RuneMaster)
    {
        FirstRune = firstRune;
        SecondRune = secondRune;
    }

    public Rune FirstRune { get; }

    public Rune SecondRune { get; }

    public bool HasRune(Rune rune) => rune == FirstRune || rune == SecondRune;
}

/// <summary>The high rune that three shards of its rune forge.</summary>
public sealed class HighRuneDefinition : CardDefinition
{
    public HighRuneDefinition(string id, string name, Rune rune)
        : base(id, name, CardKind.HighRune)
    {
        Rune = rune;
    }

    public Rune Rune { get; }
}
