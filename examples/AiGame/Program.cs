// Two EinfacheKi play one whole game from the shipped cards. The first argument is the seed that
// shuffles the decks (default 1); every event of the game is printed, then the result.
using System;
using Averrunes.Cards;
using Averrunes.Engine;
using Averrunes.Engine.Ai;
using Averrunes.Engine.Decks;
using Averrunes.Engine.Effects;
using Averrunes.Engine.Rules;

var seed = args.Length > 0 ? int.Parse(args[0]) : 1;
// Throws CardDatabaseException if the embedded card data is missing or holds a card of an unknown
// kind.
var cards = CardDatabase.LoadShipped();

// A deck list is a name, a rune master id and exactly 30 card ids; a repeated id is a second copy
// of that card.
var waldUndQuelle = new DeckList("Wald und Quelle", CardIds.MasterDruid, new[]
{
    CardIds.ForestFox, CardIds.ForestFox, CardIds.ElvenRanger, CardIds.ElvenRanger,
    CardIds.NoviceOfGruental, CardIds.NoviceOfGruental, CardIds.VillageHealer, CardIds.VillageHealer,
    CardIds.PackMother, CardIds.PackMother, CardIds.BladeDancer, CardIds.BladeDancer,
    CardIds.StormFalconOfLindau, CardIds.StormFalconOfLindau, CardIds.AncientGroveGuardian, CardIds.QueenElara,
    CardIds.HappyPiglet, CardIds.HappyPiglet, CardIds.BattleGoose, CardIds.BattleGoose,
    CardIds.ShardOfTheSpring, CardIds.ShardOfTheSpring, CardIds.ShardOfLife, CardIds.ShardOfLife,
    CardIds.ShardOfWind, CardIds.ShardOfWind,
    CardIds.SpellBlessingOfTheSpring, CardIds.SpellBarkskin, CardIds.SpellMistVeil, CardIds.SpellForceOfNature,
});

var hammerUndEid = new DeckList("Hammer und Eid", CardIds.MasterDwarvenSmith, new[]
{
    CardIds.YoungWarBoar, CardIds.YoungWarBoar, CardIds.WarDrummer, CardIds.WarDrummer,
    CardIds.BorderlandCaptain, CardIds.BorderlandCaptain, CardIds.BannerCaptain, CardIds.BannerCaptain,
    CardIds.KeeperOfTheOath, CardIds.KeeperOfTheOath, CardIds.MindBreaker, CardIds.MindBreaker,
    CardIds.OldCaveBear, CardIds.KingLeoric, CardIds.BanMistress,
    CardIds.PluckedChicken, CardIds.PluckedChicken, CardIds.RunawayGoat, CardIds.RunawayGoat,
    CardIds.ShardOfStrength, CardIds.ShardOfStrength, CardIds.ShardOfTheWarrior, CardIds.ShardOfTheWarrior,
    CardIds.ShardOfWill, CardIds.ShardOfWill, CardIds.ShardOfTheOath,
    CardIds.SpellWarCry, CardIds.SpellBladeStorm, CardIds.SpellHeroism, CardIds.SpellWordOfPower,
});

// Both decks, the effect table and the shuffler are fixed here; nothing later changes which cards
// are in play.
var engine = GameEngine.Start(cards, waldUndQuelle, hammerUndEid, CardEffects.Instance, new SeededShuffler(seed));
// One EinfacheKi answers for both sides: each call gets the full state and the pending decision,
// so it needs no memory of whose turn it is.
var ki = new EinfacheKi();
// The loop has no answer limit, so it ends only when the engine reports the game over; the "!"
// below relies on a decision being pending whenever the game is not over.
while (!engine.IsOver)
{
    var result = engine.Submit(ki.Entscheide(engine.State, CardEffects.Instance, engine.Pending!));
    // A refused answer aborts with exit code 1 instead of retrying, because the same state would
    // produce the same answer again.
    if (!result.Accepted)
    {
        Console.Error.WriteLine($"Antwort abgewiesen: {result.ErrorKey} ({engine.State})");
        return 1;
    }
}

// The log is printed only after the game ends, so a refused answer leaves nothing on standard
// output.
foreach (var gameEvent in engine.State.Events)
{
    Console.WriteLine(gameEvent);
}

// The state's ToString gives the result line, of the form "Partie beendet — Sieger Spieler 1
// (Concede)".
Console.WriteLine(engine.State);
return 0;
