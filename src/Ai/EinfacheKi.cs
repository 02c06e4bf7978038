/*
 * Picks an action for every pending decision of a computer player, using only card costs, creature
 * stats and life totals. Entscheide routes each decision type to one private handler, and each
 * handler reads the game state, ranks its options by fixed scores and returns one action.
 * Main-phase moves are built as scored Zug candidates, filtered through ActionValidator, and the
 * highest score wins, with Reihung breaking ties. Combat handlers compare summed attack against
 * life and use health minus damage as a creature's remaining health. No state is kept between
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Averrunes.Cards;
using Averrunes.Engine.Actions;
using Averrunes.Engine.Effects;
using Averrunes.Engine.Rules;
using Averrunes.Engine.State;

namespace Averrunes.Engine.Ai;

/// <summary>
/// Einfacher kartenagnostischer Bot. In der Hauptphase spielt er den höchstbewerteten
/// gültigen Zug: Schmieden aus drei Splittern, dann Manastein, Splitter, Kreatur und
/// zuletzt Zauber (Ardai vor Vae vor Gu). Angegriffen wird mit allen, wenn das tödlich
/// ist; droht ein tödlicher Gegenschlag, bleiben die zähesten Kreaturen zum Blocken daheim.
/// Mulligan bei weniger als zwei günstigen Handkarten.
/// </summary>
public sealed class EinfacheKi : IKiSpieler
{
    /// <summary>
    /// A hand card counts as cheap when Kosten gives at most FrueheKosten; fewer than
    /// MulliganSchwelle cheap cards triggers a mulligan.
    /// </summary>
    private const int MulliganSchwelle = 2;
    private const int FrueheKosten = 3;

    /// <summary>
    /// Dispatches on the runtime type of the decision; any decision type without a handler raises
    /// KiKannNichtException instead of returning a default action.
    /// </summary>
    public GameAction Entscheide(GameState state, ICardEffects effects, PendingDecision entscheidung)
    {
        var ich = entscheidung.PlayerIndex;
        return entscheidung switch
        {
            MulliganDecision => Mulligan(state, ich),
            NourishDecision nourish => Naehren(state, effects, nourish),
            MainPhaseDecision => Hauptphase(state, effects, entscheidung, ich),
            DeclareAttackersDecision angriff => Angreifen(state, angriff),
            DeclareBlockersDecision blocken => Blocken(state, blocken),
            ChooseDecision wahl => Waehlen(state, wahl),
            OrderCardsDecision ordnen => Sortieren(ordnen),
            _ => throw new KiKannNichtException(entscheidung),
        };
    }

    private static GameAction Mulligan(GameState state, int ich)
    {
        var spieler = state.Player(ich);
        // A player who has already taken a mulligan always keeps, so the bot never asks twice.
        if (spieler.HasTakenMulligan)
        {
            return new MulliganAction(ich, false);
        }
        // Example: a hand costing 1, 4, 5, 6 and 7 has one cheap card, and 1 < 2 requests a
        // mulligan.
        var guenstige = spieler.Hand.Count(karte => Kosten(karte.Definition) <= FrueheKosten);
        return new MulliganAction(ich, guenstige < MulliganSchwelle);
    }

    private static GameAction Naehren(GameState state, ICardEffects effects, NourishDecision entscheidung)
    {
        var ich = entscheidung.PlayerIndex;
        // Runes are tried in ascending order, and the first one the validator accepts for
        // nourishing is returned.
        foreach (var rune in entscheidung.UndecidedRunes.OrderBy(rune => rune))
        {
            var versuch = new NourishAction(ich, rune, true);
            if (ActionValidator.Validate(state, effects, entscheidung, versuch) == null)
            {
                return versuch;
            }
        }
        // If no rune may be nourished, the lowest undecided rune is declined instead.
        var runeOhneNahrung = entscheidung.UndecidedRunes.OrderBy(rune => rune).First();
        return new NourishAction(ich, runeOhneNahrung, false);
    }

    private static GameAction Hauptphase(
        GameState state,
        ICardEffects effects,
        PendingDecision entscheidung,
        int ich)
    {
        // Candidates that fail validation are dropped, then the highest Wert wins and the lowest
        // Reihung settles ties.
        var bester = Kandidaten(state, ich)
            .Where(kandidat => ActionValidator.Validate(state, effects, entscheidung, kandidat.Aktion) == null)
            .OrderByDescending(kandidat => kandidat.Wert)
            .ThenBy(kandidat => kandidat.Reihung)
            .FirstOrDefault();
        // Zug is a struct, so FirstOrDefault on an empty sequence yields a default Zug whose
        // Aktion is null, which ends the main phase.
        return bester.Aktion ?? new EndMainPhaseAction(ich);
    }

    private static IEnumerable<Zug> Kandidaten(GameState state, int ich)
    {
        var spieler = state.Player(ich);

        foreach (var rune in MainPhaseRules.ForgeableRunes(spieler))
        {
            // Forging takes the lowest-id shards of that rune in the shard row, and only an exact
            // set of ShardsPerForge shards becomes a candidate.
            var drei = spieler.ShardRow
                .Where(splitter => splitter.Definition.Rune == rune)
                .OrderBy(splitter => splitter.InstanceId)
                .Take(GameConstants.ShardsPerForge)
                .Select(splitter => splitter.InstanceId)
                .ToList();
            if (drei.Count == GameConstants.ShardsPerForge)
            {
                // Forging scores 1000 and beats every other move kind; ties between runes go to
                // the lower rune value.
                yield return new Zug(new ForgeAction(ich, rune, drei), 1000, (int)rune);
            }
        }

        foreach (var karte in spieler.Hand.OrderBy(karte => karte.InstanceId))
        {
            switch (karte.Definition)
            {
                case CreatureDefinition kreatur:
                    // Creatures score 500 plus weighted stats; a 3/2 costing 3 scores 500 + 9 + 4
                    // + 3 = 516, so stronger and dearer creatures come first.
                    yield return new Zug(
                        new PlayCreatureAction(ich, karte.InstanceId),
                        500 + (kreatur.Attack * 3) + (kreatur.Health * 2) + kreatur.ManaCost,
                        karte.InstanceId);
                    break;
                case SpellDefinition zauber:
                    // Each spell yields three candidates with descending base values, Ardai 400,
                    // Vae 300 and Gu 200, so the validator's first accepted form in that order is
                    // played; id*4 plus 0, 1 or 2 keeps their tie ranks distinct.
                    yield return new Zug(
                        new CastSpellAction(ich, karte.InstanceId, InvocationForm.Ardai),
                        400 + zauber.Ardai.ManaCost,
                        karte.InstanceId * 4);
                    yield return new Zug(
                        new CastSpellAction(ich, karte.InstanceId, InvocationForm.Vae),
                        300 + zauber.Vae.ManaCost,
                        (karte.InstanceId * 4) + 1);
                    yield return new Zug(
                        new CastSpellAction(ich, karte.InstanceId, InvocationForm.Gu),
                        200 + zauber.Gu.ManaCost,
                        (karte.InstanceId * 4) + 2);
                    break;
                case ShardDefinition:
                    // Placing a shard scores 600; id*2 and id*2+1 give its two candidates separate
                    // tie ranks.
                    yield return new Zug(new PlaceShardAction(ich, karte.InstanceId), 600, karte.InstanceId * 2);
                    // A mana stone scores 650, above placing the same shard, but is offered only
                    // while the player may lay one and base mana is below 6.
                    if (spieler.CanLayManaStone && spieler.BaseManaMax < 6)
                    {
                        yield return new Zug(
                            new LayManaStoneAction(ich, karte.InstanceId),
                            650,
                            (karte.InstanceId * 2) + 1);
                    }
                    break;
            }
        }
    }

    private static GameAction Angreifen(GameState state, DeclareAttackersDecision entscheidung)
    {
        var ich = entscheidung.PlayerIndex;
        var eigner = state.Player(ich);
        var gegner = state.Opponent(ich);

        // Ids that no longer resolve to a creature are skipped, and the rest are ordered by id for
        // stable results.
        var bereit = entscheidung.EligibleCreatureIds
            .Select(state.FindCreature)
            .Where(kreatur => kreatur != null)
            .OrderBy(kreatur => kreatur!.InstanceId)
            .ToList();
        // Lethal check: the summed computed attack of the given attackers reaches the opponent's
        // life.
        bool Alle(List<CreatureInstance> angreifer) => angreifer.Sum(kreatur => StatsCalculator.Compute(state, kreatur).Attack) >= gegner.Life;
        // erst alle Passenden greifen an — "Alle" vor einem einzigen, wenn alle genügen
        if (Alle(bereit))
        {
            return new DeclareAttackersAction(ich, bereit.Select(kreatur => kreatur.InstanceId).ToList());
        }
        // The opponent's full creature row is counted here, tapped or not, and an empty row never
        // counts as a lethal counterattack.
        var gegenschlagToedlich = gegner.CreatureRow.Sum(kreatur => StatsCalculator.Compute(state, kreatur).Attack) >= eigner.Life
            && gegner.CreatureRow.Count > 0;
        if (gegenschlagToedlich)
        {
            // so viele Verteidiger daheim lassen, wie der Gegner Kreaturen hat
            var daheim = bereit
                .OrderByDescending(kreatur => StatsCalculator.Compute(state, kreatur).Health - kreatur.Damage)
                .ThenBy(kreatur => kreatur.InstanceId)
                .Take(gegner.CreatureRow.Count)
                .Select(kreatur => kreatur.InstanceId)
                .ToHashSet();
            return new DeclareAttackersAction(
                ich,
                bereit.Where(kreatur => !daheim.Contains(kreatur.InstanceId)).Select(kreatur => kreatur.InstanceId).ToList());
        }

        // Only untapped enemy creatures count as possible blockers here.
        var blocker = gegner.CreatureRow
            .Where(kreatur => !kreatur.IsTapped)
            .Select(kreatur => StatsCalculator.Compute(state, kreatur))
            .ToList();
        if (blocker.Count == 0)
        {
            // ein Angriff, der auf einen blockerlosen Helden trifft, kann nicht verlieren
            return new DeclareAttackersAction(ich, bereit.Select(kreatur => kreatur.InstanceId).ToList());
        }
        var staerkster = blocker.Max(b => b.Attack);
        var lohnende = bereit
            .Where(kreatur =>
            {
                var eigene = StatsCalculator.Compute(state, kreatur);
                // An attacker joins if it survives the strongest blocker's attack, or if some
                // blocker would trade with it: a 3/2 against a 2/3 blocker kills it (3 >= 3) and
                // dies (2 >= 2), so it attacks.
                return eigene.Health - kreatur.Damage > staerkster
                    || blocker.Any(b => eigene.Attack >= b.Health && b.Attack >= eigene.Health - kreatur.Damage);
            })
            .Select(kreatur => kreatur.InstanceId)
            .ToList();
        return new DeclareAttackersAction(ich, lohnende);
    }

    private static GameAction Blocken(GameState state, DeclareBlockersDecision entscheidung)
    {
        var ich = entscheidung.PlayerIndex;
        var eigner = state.Player(ich);

        // Attackers are handled strongest attack first, and blockers are kept cheapest first by
        // attack plus health.
        var angreifer = entscheidung.BlockableAttackerIds
            .Select(state.FindCreature)
            .Where(kreatur => kreatur != null)
            .Select(kreatur => (kreatur: kreatur!, werte: StatsCalculator.Compute(state, kreatur!)))
            .OrderByDescending(a => a.werte.Attack)
            .ThenBy(a => a.kreatur.InstanceId)
            .ToList();
        var blocker = entscheidung.EligibleBlockerIds
            .Select(state.FindCreature)
            .Where(kreatur => kreatur != null)
            .Select(kreatur => (kreatur: kreatur!, werte: StatsCalculator.Compute(state, kreatur!)))
            .OrderBy(b => b.werte.Attack + b.werte.Health)
            .ThenBy(b => b.kreatur.InstanceId)
            .ToList();
        // einmal gerechnet, nicht je Angreifer neu
        var heldenLethal = angreifer.Sum(a => a.werte.Attack) >= eigner.Life;

        var zuweisungen = new List<BlockAssignment>();
        // Each blocker is removed once assigned, so no creature blocks twice and the loop stops
        // when blockers run out.
        foreach (var (angreiferKreatur, angreiferWerte) in angreifer)
        {
            if (blocker.Count == 0)
            {
                break;
            }
            if (heldenLethal)
            {
                // tödlicher Angriff: der billigste verbliebene Blocker stellt sich in den Weg
                var (blockerKreatur, _) = blocker[0];
                blocker.RemoveAt(0);
                zuweisungen.Add(new BlockAssignment(angreiferKreatur.InstanceId, blockerKreatur.InstanceId));
                continue;
            }
            // Outside a lethal attack, the cheapest blocker is chosen that either survives the hit
            // or kills the attacker; an attacker with no such blocker goes unblocked.
            var treffer = blocker.FindIndex(b =>
                b.werte.Health - b.kreatur.Damage > angreiferWerte.Attack // überlebt ohne Verlust
                || b.werte.Attack >= angreiferWerte.Health - angreiferKreatur.Damage); // tötet ihn
            if (treffer >= 0)
            {
                var (blockerKreatur, _) = blocker[treffer];
                blocker.RemoveAt(treffer);
                zuweisungen.Add(new BlockAssignment(angreiferKreatur.InstanceId, blockerKreatur.InstanceId));
            }
        }
        return new DeclareBlockersAction(ich, zuweisungen);
    }

    private static GameAction Waehlen(GameState state, ChooseDecision entscheidung)
    {
        var ich = entscheidung.PlayerIndex;
        var bewertet = entscheidung.Options
            .Select(id => (id, wert: Bewerte(state, entscheidung.Scope, ich, id)))
            .OrderByDescending(x => x.wert)
            .ThenBy(x => x.id)
            .ToList();
        // ranken statt raten: die wertvollsten, bis das Maximum erreicht ist
        var anzahl = Math.Min(entscheidung.Maximum, bewertet.Count);
        // The count is capped at Maximum and the option count, then raised to Minimum when
        // possible; with Minimum 2, Maximum 3 and two options, both are chosen.
        if (anzahl < entscheidung.Minimum)
        {
            anzahl = Math.Min(entscheidung.Minimum, bewertet.Count);
        }
        var gewaehlt = bewertet.Take(anzahl).Select(x => x.id).ToList();
        return new ChooseAction(ich, gewaehlt);
    }

    /// <summary>
    /// Scores per scope: creatures as attack*2 + health, so a 3/2 scores 8; hand cards as 20 minus
    /// cost, favouring cheap ones; graveyard and revealed deck cards by cost; shards and high runes
    /// a flat 10, leaving ties to the lower id.
    /// </summary>
    private static int Bewerte(GameState state, ChoiceScope scope, int ich, int id) => scope switch
    {
        ChoiceScope.Creatures => state.FindCreature(id) is { } kreatur
            ? StatsCalculator.Compute(state, kreatur) is var werte ? (werte.Attack * 2) + werte.Health : 0
            : 0,
        ChoiceScope.HandCards => state.Player(ich).FindHandCard(id) is { } karte ? 20 - Kosten(karte.Definition) : 0,
        ChoiceScope.GraveyardCards => state.Player(ich).Graveyard.FirstOrDefault(karte => karte.InstanceId == id) is { } karte
            ? Kosten(karte.Definition)
            : 0,
        ChoiceScope.Shards => state.FindShard(id) != null ? 10 : 0,
        ChoiceScope.HighRunes => 10,
        ChoiceScope.RevealedDeckCards => state.Player(ich).Deck.FirstOrDefault(karte => karte.InstanceId == id) is { } karte
            ? Kosten(karte.Definition)
            : 0,
        _ => 0,
    };

    /// <summary>
    /// Keeps the cards in their given order and passes an empty second list.
    /// </summary>
    private static GameAction Sortieren(OrderCardsDecision entscheidung) =>
        new OrderCardsAction(entscheidung.PlayerIndex, entscheidung.CardIds.ToList(), new List<int>());

    /// <summary>
    /// Spells are costed by their Gu form; any other definition type gets 99, so it never counts as
    /// cheap for a mulligan.
    /// </summary>
    private static int Kosten(DeckCardDefinition karte) => karte switch
    {
        CreatureDefinition kreatur => kreatur.ManaCost,
        ShardDefinition splitter => splitter.ManaCost,
        SpellDefinition zauber => zauber.Gu.ManaCost,
        _ => 99,
    };

    /// <summary>Ein Zug mit seiner Wertung; die Reihung entscheidet bei gleichem Wert.</summary>
    private readonly struct Zug
    {
        /// <summary>
        /// Values are only read by the main-phase ranking: Wert descending, then Reihung ascending.
        /// </summary>
        public Zug(GameAction aktion, int wert, int reihung)
        {
            Aktion = aktion;
            Wert = wert;
            Reihung = reihung;
        }

        public GameAction Aktion { get; }
        public int Wert { get; }
        public int Reihung { get; }
    }
}
