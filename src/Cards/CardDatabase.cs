using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Averrunes.Cards;

/// <summary>All card definitions of a game, looked up by their slug.</summary>
public sealed class CardDatabase
{
    private readonly Dictionary<string, CardDefinition> _cards = new(StringComparer.Ordinal);

    public CardDatabase(IEnumerable<CardDefinition> cards)
    {
        foreach (var card in cards)
        {
            _cards.Add(card.Id, card);
        }
    }

    public CardDefinition Get(string id) =>
        TryGet(id, out var card) ? card : throw new CardDatabaseException($"Unbekannte Karte '{id}'.");

    public T Get<T>(string id) where T : CardDefinition =>
        Get(id) as T ?? throw new CardDatabaseException($"'{id}' ist keine {typeof(T).Name}.");

    public bool TryGet(string id, [MaybeNullWhen(false)] out CardDefinition card) => _cards.TryGetValue(id, out card);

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
