/*
 * Collects the card slugs the engine refers to, grouped as masters, creatures, shards, spells and
 * high runes, so that code names a card through a constant rather than a literal. Each value is a
 * lowercase, hyphen-separated string. Because these are const fields, each value is compiled into
 * every assembly that uses it, so changing a slug needs those callers rebuilt before they see the
 * new value.
 */
namespace Averrunes.Engine.Rules;

// CardIds sind die stabilen Slugs der Karten, nie ein Name als Schluessel.

public static class CardIds
{
    // Meister
    public const string MasterDwarvenSmith = "der-zwergen-schmied";
    /// <summary>
    /// Master slugs: the value held is the German slug, while the English constant name exists only
    /// in code.
    /// </summary>
    public const string MasterKnightOfValandor = "der-ritter-von-valandor";
    public const string MasterCaptainOfTheBorderlands = "die-hauptfrau-der-grenzlande";
    public const string MasterRunebladeMaster = "der-runenklingen-meister";
    public const string MasterDruid = "die-druidin";
    public const string MasterHealerOfGruental = "die-heilerin-von-gruntal";
    public const string MasterKeeper = "die-wahrerin";
    public const string MasterElvenPreserver = "die-elben-bewahrerin";
    public const string MasterAgentOfTheSilentHand = "der-agent-der-stillen-hand";
    public const string MasterScholarOfTheWatchtower = "die-gelehrte-des-wahrturms";
    public const string MasterRascal = "der-lausbube";

    // Kreaturen
    public const string KingLeoric = "konig-leoric";
    /// <summary>
    /// Creature slugs write letters with diacritics in plain ASCII, so copy a slug from here
    /// instead of deriving it from a printed card name.
    /// </summary>
    public const string BorderlandCaptain = "grenzland-hauptmann";
    public const string KeeperOfTheOath = "huter-des-eids";
    public const string AncientGroveWarden = "uralter-waldhuter";
    public const string YoungWarBoar = "junger-kampfeber";
    public const string BannerCaptain = "bannerhauptmann";
    public const string KaelenTheConstant = "kaelen-der-bestandige";
    public const string BladeDancer = "klingentanzerin";
    public const string OldCaveBear = "alter-hohlenbar";
    public const string DwarvenWarColossus = "zwergen-kriegskoloss";
    public const string ShadowStalker = "schattenpirscher";
    public const string ForestFox = "waldfuchs";
    public const string PluckedChicken = "gerupftes-huhn";
    public const string PanickedRooster = "panischer-hahn";
    public const string BattleGoose = "kampfgans";
    public const string HappyPiglet = "glueckliches-schweinchen";
    public const string StubbornSheep = "sturkoepfiges-schaf";
    public const string RunawayGoat = "entlaufene-ziege";
    public const string ElvenRanger = "elben-waldlaufer";
    public const string StormFalconOfLindau = "sturmfalke-von-lindau";
    public const string ElvenMessenger = "elben-botengangerin";
    public const string NoviceOfGruental = "novizin-von-gruntal";
    public const string VillageHealer = "dorfheilerin";
    public const string PackMother = "rudelmutter";
    public const string AncientGroveGuardian = "uralter-hainwachter";
    public const string FieldScribe = "feldschreiber";
    public const string TravellingMerchant = "fahrender-handler";
    public const string AlwinTheScribe = "alwin-der-schreiber";
    public const string LeaderOfTheHawks = "anfuhrer-der-habichte";
    public const string TheSilentHand = "die-stille-hand";
    public const string QueenElara = "konigin-elara";
    public const string TheAshen = "der-aschgraue";
    public const string TheronTheKeeper = "theron-der-wahrer";
    public const string WarDrummer = "kriegstrommler";
    public const string MindBreaker = "gedankenbrecher";
    public const string BanMistress = "bannmeisterin";
    public const string VoiceOfTheCouncil = "stimme-des-rates";
    public const string ElvenSeer = "elben-seherin";
    public const string ElvenScholar = "elben-gelehrte";
    public const string ScholarOfValandor = "gelehrter-von-valandor";
    public const string WatchtowerMagistra = "wahrturm-magistra";
    public const string MasterOfScriptures = "meister-der-schriften";
    public const string ArchScholarOfTheCouncil = "erzgelehrte-des-rates";

    // Splitter
    public const string ShardOfTheWarrior = "splitter-des-kriegers";
    /// <summary>
    /// Shard slugs are grouped apart, but every group shares one flat string namespace, so a slug
    /// must be distinct across all groups to identify a single card.
    /// </summary>
    public const string ShardOfStrength = "splitter-der-starke";
    public const string ShardOfWind = "splitter-des-windes";
    public const string ShardOfTheGust = "splitter-der-boe";
    public const string ShardOfTheSpring = "splitter-der-quelle";
    public const string ShardOfLife = "splitter-des-lebens";
    public const string ShardOfInsight = "splitter-der-einsicht";
    public const string ShardOfTheSpirit = "splitter-des-geistes";
    public const string ShardOfTheOath = "splitter-des-eids";
    public const string ShardOfWill = "splitter-des-willens";

    // Zauber
    public const string SpellWarCry = "kriegsruf";
    /// <summary>
    /// Spell constant names carry a Spell prefix, but their values do not; for example, SpellWarCry
    /// holds kriegsruf.
    /// </summary>
    public const string SpellBladeStorm = "klingensturm";
    public const string SpellWrathOfHeroes = "zorn-der-recken";
    public const string SpellCharge = "sturmangriff";
    public const string SpellHeroism = "heldenmut";
    public const string SpellMistVeil = "nebelschleier";
    public const string SpellSnare = "fallstrick";
    public const string SpellBladeFeint = "klingenfinte";
    public const string SpellSecondWind = "zweiter-atem";
    public const string SpellDodgeRoll = "ausweichrolle";
    public const string SpellBlessingOfTheSpring = "segen-der-quelle";
    public const string SpellBarkskin = "rindenhaut";
    public const string SpellCircleOfLife = "kreis-des-lebens";
    public const string SpellRenewal = "erneuerung";
    public const string SpellForceOfNature = "naturgewalt";
    public const string SpellMindFlash = "gedankenblitz";
    public const string SpellRecall = "ruckruf";
    public const string SpellForesight = "vorausschau";
    public const string SpellStudiesOfTheMasters = "studien-der-meister";
    public const string SpellReordering = "neuordnung";
    public const string SpellSealOfSilence = "siegel-der-stille";
    public const string SpellCompulsion = "zwang";
    public const string SpellParalysingOath = "lahmender-eid";
    public const string SpellWordOfPower = "machtwort";
    public const string SpellSteadfastness = "standhaftigkeit";

    // Hohe Runen
    public const string HighRuneOfStrength = "hohe-rune-der-starke";
    /// <summary>
    /// High-rune slugs share the prefix hohe-rune-, as shard slugs share splitter-; masters,
    /// creatures and spells have no common prefix.
    /// </summary>
    public const string HighRuneOfVitality = "hohe-rune-der-lebenskraft";
    public const string HighRuneOfAgility = "hohe-rune-der-geschicklichkeit";
    public const string HighRuneOfKnowledge = "hohe-rune-des-wissens";
    public const string HighRuneOfWill = "hohe-rune-des-willens";
}
