/*
 * Builds a case-sensitive lookup of card definitions, either from any sequence or from the JSON
 * array embedded in the assembly. LoadShipped reads each element's "kind" to pick the definition
 * subtype and the further fields to read, then hands the list to the constructor. The dictionary
 * is filled only in the constructor, so the set of cards is fixed afterwards. Get, Get<T> and
 * HighRuneOf throw CardDatabaseException when nothing fits, while TryGet reports the same miss as
 * false.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.Json;

namespace Averrunes.Cards;

/// <summary>All card definitions of a game, looked up by their slug.</summary>
public sealed class CardDatabase
{
    /// <summary>
    /// Ordinal comparison: ids match only character for character and case for case, so "Waldfuchs"
    /// would not find "waldfuchs".
    /// </summary>
    private readonly Dictionary<string, CardDefinition> _cards = new(StringComparer.Ordinal);

    public CardDatabase(IEnumerable<CardDefinition> cards)
    {
        foreach (var card in cards)
        {
            // Dictionary.Add throws ArgumentException on a duplicate id instead of overwriting, so
            // a repeated id aborts construction.
            _cards.Add(card.Id, card);
        }
    }

    /// <summary>Reads the card data shipped inside this library (Cards/cards.json).</summary>
    public static CardDatabase LoadShipped()
    {
        // The resource name must match the embedded file exactly; a null stream becomes a
        // CardDatabaseException rather than a NullReferenceException later.
        using var stream = typeof(CardDatabase).Assembly.GetManifestResourceStream("Averrunes.Cards.cards.json")
            ?? throw new CardDatabaseException("Die Kartendaten fehlen in der Bibliothek.");
        // The JsonDocument is disposed when the method returns, so the element helpers below are
        // only used inside the loop.
        using var json = JsonDocument.Parse(stream);
        var cards = new List<CardDefinition>();
        foreach (var card in json.RootElement.EnumerateArray())
        {
            // GetProperty throws KeyNotFoundException for a missing field, and GetString throws
            // for a non-string value; the "!" only silences the compiler for a JSON null.
            string Text(string name) => card.GetProperty(name).GetString()!;
            int Number(string name) => card.GetProperty(name).GetInt32();
            // Enum.Parse is case-sensitive here and throws ArgumentException for a name that is
            // not a member of Rune.
            Rune RuneOf(string name) => Enum.Parse<Rune>(Text(name));
            var (id, name) = (Text("id"), Text("name"));
            // The kind decides which fields are read: a Spell, for example, reads "gu", "ardai"
            // and "vae" into its three forms in that order. Token parses as a CardKind but has no
            // arm of its own, so it reaches the default arm and throws.
            cards.Add(Enum.Parse<CardKind>(Text("kind")) switch
            {
                CardKind.RuneMaster => new RuneMasterDefinition(id, name, RuneOf("firstRune"), RuneOf("secondRune")),
                CardKind.HighRune => new HighRuneDefinition(id, name, RuneOf("rune")),
                CardKind.Creature => new CreatureDefinition(id, name, RuneOf("rune"), Number("maxCopies"), Number("manaCost"),
                    Number("attack"), Number("health"), Enum.Parse<Race>(Text("race"))),
                CardKind.Shard => new ShardDefinition(id, name, RuneOf("rune"), Number("maxCopies"), Number("manaCost")),
                CardKind.Spell => new SpellDefinition(id, name, RuneOf("rune"), Number("maxCopies"),
                    new SpellFormDefinition(Number("gu")), new SpellFormDefinition(Number("ardai")), new SpellFormDefinition(Number("vae"))),
                var kind => throw new CardDatabaseException($"Karte '{id}' hat die unbekannte Art {kind}."),
            });
        }

        // Duplicate ids in the JSON surface here, as the constructor's ArgumentException.
        return new CardDatabase(cards);
    }

    public CardDefinition Get(string id) =>
        TryGet(id, out var card) ? card : throw new CardDatabaseException($"Unbekannte Karte '{id}'.");

    /// <summary>
    /// The "as" cast makes a card of another subtype fail like an unknown one, e.g.
    /// Get&lt;SpellDefinition&gt; on a creature. An abstract T such as DeckCardDefinition accepts
    /// any of its subtypes.
    /// </summary>
    public T Get<T>(string id) where T : CardDefinition =>
        Get(id) as T ?? throw new CardDatabaseException($"'{id}' ist keine {typeof(T).Name}.");

    /// <summary>Finds no card for a null id, so a deck holding one reports it as an unknown card.</summary>
    public bool TryGet(string? id, [MaybeNullWhen(false)] out CardDefinition card)
    {
        // Set first because the && below skips TryGetValue for a null id, and the out parameter
        // must still be assigned.
        card = null;
        return id is not null && _cards.TryGetValue(id, out card);
    }

    /// <summary>
    /// Scans every card on each call. Neutral has no high rune, so it always ends in the exception.
    /// </summary>
    public HighRuneDefinition HighRuneOf(Rune rune) =>
        _cards.Values.OfType<HighRuneDefinition>().FirstOrDefault(h => h.Rune == rune)
        ?? throw new CardDatabaseException($"Keine hohe Rune für {rune}.");
}

/// <summary>An unknown card, a card of the wrong type, or an invalid deck.</summary>
public sealed class CardDatabaseException : Exception
{
    public CardDatabaseException(string message)
        : base(message)
    {
    }
}
