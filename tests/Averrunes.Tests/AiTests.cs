/*
 * Plays one whole game per rune master, with a single EinfacheKi answering every decision for both
 * sides. Each game must finish with a winner within 5000 answers, and no answer may be refused.
 * Across all eleven games the test collects the runtime type of each pending decision and expects
 * exactly seven different types. Each deck holds only shards and spells of the master's two runes,
 * as chosen by the Deck helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Averrunes.Cards;
using Averrunes.Engine;
using Averrunes.Engine.Decks;
using Averrunes.Engine.Ai;
using Averrunes.Engine.Effects;
using Averrunes.Engine.Rules;
using Xunit;

namespace Averrunes.Tests;

public class AiTests
{
    [Fact]
    public void TwoKisPlayWholeGamesAnsweringEveryQuestion()
    {
        // Eleven masters; game i pairs master i with master (i + 4) mod 11, e.g. game 8 meets
        // master 1, so no master plays itself.
        var masters = new[]
        {
            CardIds.MasterDwarvenSmith, CardIds.MasterKnightOfValandor, CardIds.MasterCaptainOfTheBorderlands,
            CardIds.MasterRunebladeMaster, CardIds.MasterDruid, CardIds.MasterHealerOfGruental, CardIds.MasterKeeper,
            CardIds.MasterElvenPreserver, CardIds.MasterAgentOfTheSilentHand, CardIds.MasterScholarOfTheWatchtower, CardIds.MasterRascal,
        };
        // Shared across all games, so a decision type only needs to come up in one of them.
        var asked = new HashSet<Type>();
        var ki = new EinfacheKi();
        for (var game = 0; game < masters.Length; game++)
        {
            // The game index doubles as the shuffle seed, so each game gets a different seed.
            var engine = GameEngine.Start(Spiel.Cards, Deck(masters[game]), Deck(masters[(game + 4) % masters.Length]),
                CardEffects.Instance, new SeededShuffler(game));
            // A high rune from the start, so the KI is asked to nourish it as well.
            Spiel.AddRune(engine.State.Player(game % 2), RuneNames.All[game % RuneNames.All.Count]);
            for (var answers = 0; !engine.IsOver; answers++)
            {
                // Caps each game at 5000 answers so a game that never ends fails the test instead
                // of hanging it.
                Assert.True(answers < 5000, "Die Partie endet nicht.");
                asked.Add(engine.Pending!.GetType());
                var result = engine.Submit(ki.Entscheide(engine.State, CardEffects.Instance, engine.Pending));
                Assert.True(result.Accepted, $"{masters[game]}: {result.ErrorKey} bei {engine.State}");
            }

            Assert.NotNull(engine.State.WinnerIndex);
        }

        // Seven distinct decision types over all eleven games.
        Assert.Equal(7, asked.Count);
    }

    /// <summary>Two of each shard and one of each spell of the master's runes, then creatures.</summary>
    private static DeckList Deck(string master)
    {
        var runeMaster = Spiel.Cards.Get<RuneMasterDefinition>(master);
        // HasRune tests only the master's two runes, so Neutral cards are left out of these decks.
        var cards = Spiel.AllIds.Select(Spiel.Cards.Get).OfType<DeckCardDefinition>().Where(c => runeMaster.HasRune(c.Rune)).ToList();
        var shards = cards.OfType<ShardDefinition>().SelectMany(s => new[] { s.Id, s.Id });
        return Spiel.Deck(master, shards.Concat(cards.OfType<SpellDefinition>().Select(s => s.Id)).ToArray());
    }
}
