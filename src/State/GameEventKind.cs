/*
 * Names each kind of event the game state can report, with one member per observable change,
 * covering mana, life, cards, decks, creatures, modifiers, shards, runes, spells, combat and the
 * end of the game.
 */
using Averrunes.Cards;

namespace Averrunes.Engine.State;

public enum GameEventKind
{
    /// <summary>
    /// Members take implicit values counting from 0 in declaration order, so inserting a member
    /// shifts the number of every later one.
    /// </summary>
    GameStarted,
    MulliganTaken,
    TurnStarted,
    PhaseEntered,
    ManaRefilled,
    ManaSpent,
    ManaStonePlaced,
    LifeGained,
    LifeLost,
    CardDrawn,
    CardDiscarded,
    CardBorrowed,
    CardReturned,
    CardReturnedToHand,
    CardPutOnTopOfDeck,
    DeckLookedAt,
    DeckSearched,
    DeckShuffled,
    CreatureEntered,
    CreatureDamaged,
    CreatureDied,
    CreatureTapped,
    CreatureUntapped,
    CreatureReadied,
    ModifierApplied,
    ModifierExpired,
    ShardPlaced,
    ShardAttached,
    ShardStolen,
    ShardSilenced,
    ShardToGraveyard,
    RuneForged,
    RuneNourished,
    RuneFaded,
    MadnessInflicted,
    SpellCast,
    TriggerFizzled,
    AttackersDeclared,
    BlockersDeclared,
    CombatDamageDealt,
    HandLimitDiscard,
    GameEnded,
}
