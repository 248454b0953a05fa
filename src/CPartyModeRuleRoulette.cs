/*
 * Runs a duel-based party mode as a stage machine. Next and Back move _Stage between the config,
 * rules, songs, names and main screens and the song and sing screens, and _GetNextScreen maps each
 * stage to the screen shown. Leaving the names stage calls _StartGame, which snapshots the source
 * songs, creates the players, pairs them into a fixed list of duels and fills the wheel. For each
 * duel SpinWheel draws a rule. The round is then either prepared directly or through the song
 * screen, and after singing _UpdateScores reads the points, awards table points and advances
 * DuelIndex. GameData, _SourceSongs, _SungSongs and _ScreenSongOptions carry the state across
 * these calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VocaluxeLib.Game;
using VocaluxeLib.Menu;
using VocaluxeLib.Songs;

namespace VocaluxeLib.PartyModes.RuleRoulette
{
    /// <summary>
    /// Party mode in which two players duel per round under a rule drawn from a wheel.
    /// Table points are tallied over the entire game.
    /// </summary>
    public sealed class CPartyModeRuleRoulette : CPartyMode
    {
        /// <summary>
        /// Steps of the game in the order Next visits them. DirectSinging is used for rules whose
        /// songs are picked automatically, so it skips the song screen.
        /// </summary>
        private enum EStage
        {
            Config,
            Rules,
            Songs,
            Names,
            Main,
            SongSelection,
            Singing,
            DirectSinging
        }

        /// <summary>
        /// Settings from the setup screens plus the running game state. It is a struct, so screens
        /// must change GameData's fields in place; changes made to a copied SData are lost.
        /// </summary>
        public struct SData
        {
            public int NumPlayer;
            public int SongsPerPlayer;
            public int NumJokers;

            /// <summary>
            /// When true, Next shows the rules screen and _BuildWheel honours RuleStates; when
            /// false, every available rule is treated as Random.
            /// </summary>
            public bool ManualRules;
            /// <summary>
            /// Target wheel size. _BuildWheel raises it to the number of Always rules, capped at
            /// MaxRulesOnWheel.
            /// </summary>
            public int NumRulesOnWheel;

            /// <summary>
            /// Only consulted when ManualRules is set. Always rules are forced onto the wheel,
            /// Random rules fill the remaining slots, and rules in any other state are left off.
            /// </summary>
            public Dictionary<ERule, ERuleState> RuleStates;

            public List<Guid> ProfileIds;
            public ESongSource SongSource;
            public ESongSorting Sorting;
            /// <summary>
            /// Used only when SongSource is the category source, together with Sorting.
            /// </summary>
            public int CategoryIndex;
            /// <summary>
            /// Used only when SongSource is the playlist source.
            /// </summary>
            public int PlaylistId;

            /// <summary>
            /// Preferred mode, applied by _PrepareRound only to songs that support it and only when
            /// no rule or duet decides the mode.
            /// </summary>
            public EGameMode GameMode;
            public int NumMedleySongs;

            public List<CRoulettePlayer> Players;
            /// <summary>
            /// Built once in _StartGame. DuelIndex walks through it, and it reaches Count when the
            /// game is over.
            /// </summary>
            public List<CRouletteDuel> Duels;
            public int DuelIndex;

            public List<ERule> Wheel; // Rules available for this game
            /// <summary>
            /// SpinWheel clears this once every wheel rule has been drawn, so each rule comes up
            /// once per pass.
            /// </summary>
            public List<ERule> UsedInCycle; // Rules already drawn in the current pass

            public bool RuleChosen; // The wheel has been spun for the current duel

            public CRouletteDuel? LastDuel; // The most recently decided duel (may be the final one)
            /// <summary>
            /// Counts decided duels and is reset in _StartGame.
            /// </summary>
            public int NumDuelsPlayed;
        }

        #region Balancing constants

        /// <summary>
        /// Sizes every per-duel array and is also the minimum player and microphone count.
        /// </summary>
        public const int PlayersPerDuel = 2;
        public const int MaxJokers = 3;
        public const int MinRulesOnWheel = 6;
        public const int MaxRulesOnWheel = 12;
        public const int MaxSongsPerPlayer = 10;
        public const int MinSongsForRule = 5; // Minimum songs of a kind for a rule to qualify
        public const int MedleySongs = 3;
        /// <summary>
        /// Example: scores 6500 and 5600 sum to 12100, which is above 12000, so both players get 2
        /// points; at 12000 or below both get 0.
        /// </summary>
        public const int TeamworkScore = 12000; // Both together
        /// <summary>
        /// Example: 7100 and 7300 both exceed 7000, so each gets 2 points and a win; if either is
        /// at or below 7000, the duel is scored normally.
        /// </summary>
        public const int DoubleWinScore = 7000; // Each

        #endregion

        /// <summary>
        /// Public field so the setup and main screens can read and write the settings and progress
        /// directly.
        /// </summary>
        public SData GameData;

        private EStage _Stage = EStage.Config;

        public override int MinMics
        {
            get { return PlayersPerDuel; }
        }

        public override int MaxMics
        {
            get { return CBase.Config.GetMaxNumMics(); }
        }

        public override int MinPlayers
        {
            get { return PlayersPerDuel; }
        }

        public override int MaxPlayers
        {
            // Caps the player count at 12, the value of MaxRulesOnWheel.
            get { return MaxRulesOnWheel; }
        }

        public override int MinTeams
        {
            // All players form one team; pairing into duels is done by _BuildDuels.
            get { return 1; }
        }

        public override int MaxTeams
        {
            get { return 1; }
        }

        public override int MinPlayersPerTeam
        {
            get { return MinPlayers; }
        }

        public override int MaxPlayersPerTeam
        {
            get { return MaxPlayers; }
        }

        /// <summary>
        /// Songs of the configured source, taken in _StartGame. Rule availability and automatic
        /// song picks are based on this list.
        /// </summary>
        private List<CSong> _SourceSongs = new List<CSong>();
        /// <summary>
        /// Ids sung during this game, so _PickSongs can prefer songs not heard yet.
        /// </summary>
        private readonly HashSet<int> _SungSongs = new HashSet<int>();

        /// <summary>
        /// Sets the song screen to party mode and fills GameData with default settings. The joker
        /// counts and team names set here are replaced for each duel in _PrepareSongSelection.
        /// </summary>
        public CPartyModeRuleRoulette(int id) : base(id)
        {
            _ScreenSongOptions.Selection.RandomOnly = false;
            _ScreenSongOptions.Selection.PartyMode = true;
            _ScreenSongOptions.Selection.CategoryChangeAllowed = true;

            _ScreenSongOptions.Selection.NumJokers = new[] {1, 1};
            _ScreenSongOptions.Selection.TeamNames = new[] {"foo", "bar"};
            _ScreenSongOptions.Sorting.SearchString = string.Empty;
            _ScreenSongOptions.Sorting.SearchActive = false;
            _ScreenSongOptions.Sorting.DuetOptions = EDuetOptions.All;
            _ScreenSongOptions.Sorting.FilterPlaylistId = -1;

            var ruleStates = new Dictionary<ERule, ERuleState>();
            // Gives every rule an entry, so the RuleStates[rule] lookup in _BuildWheel cannot
            // miss.
            foreach (ERule rule in Enum.GetValues(typeof(ERule)))
                ruleStates[rule] = ERuleState.Random;

            GameData = new SData
            {
                NumPlayer = 4,
                SongsPerPlayer = 3,
                NumJokers = 1,
                ManualRules = false,
                NumRulesOnWheel = 8,
                RuleStates = ruleStates,
                ProfileIds = new List<Guid>(),
                Sorting = CBase.Config.GetSongSorting(),
                SongSource = ESongSource.TR_SONGSOURCE_ALLSONGS,
                PlaylistId = 0,
                CategoryIndex = 0,
                GameMode = EGameMode.TR_GAMEMODE_NORMAL,
                NumMedleySongs = MedleySongs,
                Players = new List<CRoulettePlayer>(),
                Duels = new List<CRouletteDuel>(),
                Wheel = new List<ERule>(),
                UsedInCycle = new List<ERule>()
            };
        }

        /// <summary>
        /// Returns to the config stage and copies sorting from the configuration. Tabs are switched
        /// on only if the configuration enables them and a sorting other than none is active.
        /// </summary>
        public override void SetDefaults()
        {
            _Stage = EStage.Config;

            _ScreenSongOptions.Sorting.IgnoreArticles = CBase.Config.GetIgnoreArticles();
            _ScreenSongOptions.Sorting.SongSorting = CBase.Config.GetSongSorting();
            _ScreenSongOptions.Sorting.Tabs = EOffOn.TR_CONFIG_OFF;
            _ScreenSongOptions.Selection.SongIndex = -1;
            _ScreenSongOptions.Selection.CategoryIndex = -1;

            if (CBase.Config.GetTabs() == EOffOn.TR_CONFIG_ON &&
                _ScreenSongOptions.Sorting.SongSorting != ESongSorting.TR_CONFIG_NONE)
                _ScreenSongOptions.Sorting.Tabs = EOffOn.TR_CONFIG_ON;
        }

        public override bool Init()
        {
            // SetDefaults runs only after the base initialisation succeeded.
            if (!base.Init())
                return false;

            SetDefaults();
            return true;
        }

        public override void UpdateGame() { }

        public bool IsFinished
        {
            // Requires a non-empty duel list, so before _StartGame has built the duels the game
            // never counts as finished.
            get { return GameData.Duels.Count > 0 && GameData.DuelIndex >= GameData.Duels.Count; }
        }

        public CRouletteDuel? CurrentDuel
        {
            // Null before the duels exist and after the last one. Example: with 6 duels, DuelIndex
            // 6 gives IsFinished true and no current duel.
            get { return !IsFinished && GameData.Duels.Count > 0 ? GameData.Duels[GameData.DuelIndex] : null; }
        }

        public List<CRoulettePlayer> GetRanking()
        {
            // Sorts by table points, then by total singing score. LINQ ordering is stable, so full
            // ties keep their order in Players.
            return GameData.Players.OrderByDescending(player => player.TablePoints).ThenByDescending(player => player.SingPoints).ToList();
        }

        public static string GetRuleKey(ERule rule)
        {
            // Example: a rule named GoldRush gives "TR_RULE_GOLDRUSH".
            return "TR_RULE_" + rule.ToString().ToUpperInvariant();
        }

        #region navigation

        private IMenu _GetNextScreen()
        {
            // Singing and DirectSinging share the sing screen. SongSelection uses the regular song
            // screen, configured through _ScreenSongOptions.
            switch (_Stage)
            {
                case EStage.Config:
                    return _Screens["CPartyScreenRuleRouletteConfig"];
                case EStage.Rules:
                    return _Screens["CPartyScreenRuleRouletteRules"];
                case EStage.Songs:
                    return _Screens["CPartyScreenRuleRouletteSongs"];
                case EStage.Names:
                    return _Screens["CPartyScreenRuleRouletteNames"];
                case EStage.Main:
                    return _Screens["CPartyScreenRuleRouletteMain"];
                case EStage.SongSelection:
                    return CBase.Graphics.GetScreen(EScreen.Song);
                case EStage.Singing:
                case EStage.DirectSinging:
                    return CBase.Graphics.GetScreen(EScreen.Sing);
                default:
                    throw new ArgumentException("Invalid stage: " + _Stage.ToString());
            }
        }

        private void _FadeToScreen()
        {
            CBase.Graphics.FadeTo(_GetNextScreen());
        }

        /// <summary>
        /// Advances to the next stage.
        /// </summary>
        public void Next()
        {
            switch (_Stage)
            {
                case EStage.Config:
                    // The rules screen is only shown when rules are set manually.
                    _Stage = GameData.ManualRules ? EStage.Rules : EStage.Songs;
                    break;
                case EStage.Rules:
                    _Stage = EStage.Songs;
                    break;
                case EStage.Songs:
                    _Stage = EStage.Names;
                    break;
                case EStage.Names:
                    _Stage = EStage.Main;
                    // The game is built here, after the names screen has filled ProfileIds. Coming
                    // back to Names and pressing Next again rebuilds everything and discards
                    // progress.
                    _StartGame();
                    break;
                case EStage.Main:
                    // Stays on the main screen without fading until a duel exists and the wheel
                    // has been spun for it.
                    if (CurrentDuel == null || !GameData.RuleChosen)
                        return;

                    // Medley and GoldRush pick their songs automatically; every other rule goes
                    // through the song screen under the restrictions set by _PrepareSongSelection.
                    if (_IsDirectRule(CurrentDuel.Rule))
                    {
                        _Stage = EStage.DirectSinging;
                        _PrepareRound(_PickDirectSongs(CurrentDuel.Rule));
                    }
                    else
                    {
                        _Stage = EStage.SongSelection;
                        _PrepareSongSelection();
                    }
                    break;
                case EStage.SongSelection:
                    // SongSelected prepares the round before calling Next, so this step only
                    // switches to the sing screen.
                    _Stage = EStage.Singing;
                    break;
                case EStage.Singing:
                case EStage.DirectSinging:
                    _Stage = EStage.Main;
                    // LeavingHighscore leads here after a round, and _UpdateScores scores the duel
                    // and advances to the next one.
                    _UpdateScores();
                    break;
                default:
                    throw new ArgumentException("Invalid stage: " + _Stage.ToString());
            }
            _FadeToScreen();
        }

        /// <summary>
        /// Steps one setup screen back. From Config it leaves to the party screen without changing
        /// the stage. The song and singing stages have no way back and throw.
        /// </summary>
        public void Back()
        {
            switch (_Stage)
            {
                case EStage.Config:
                    CBase.Graphics.FadeTo(EScreen.Party);
                    return;
                case EStage.Rules:
                    _Stage = EStage.Config;
                    break;
                case EStage.Songs:
                    // Mirrors Next: the rules screen lies between Config and Songs only in manual
                    // mode.
                    _Stage = GameData.ManualRules ? EStage.Rules : EStage.Config;
                    break;
                case EStage.Names:
                    _Stage = EStage.Songs;
                    break;
                case EStage.Main:
                    _Stage = EStage.Names;
                    break;
                default:
                    throw new ArgumentException("Invalid stage: " + _Stage.ToString());
            }

            _FadeToScreen();
        }

        #endregion

        #region PartyMode implementation

        public override IMenu GetStartScreen()
        {
            return _Screens["CPartyScreenRuleRouletteConfig"];
        }

        public override SScreenSongOptions GetScreenSongOptions()
        {
            return _ScreenSongOptions;
        }

        public override void OnSongChange(int songIndex, ref SScreenSongOptions screenSongOptions)
        {
            // Clears the request for a random song once the screen reports a real song, so only
            // one random pick is made.
            if (_ScreenSongOptions.Selection.SelectNextRandomSong && songIndex != -1)
                _ScreenSongOptions.Selection.SelectNextRandomSong = false;

            _ScreenSongOptions.Selection.SongIndex = songIndex;
            screenSongOptions = _ScreenSongOptions;
        }

        public override void OnCategoryChange(int categoryIndex, ref SScreenSongOptions screenSongOptions)
        {
            // Under FreeChoice or UnderdogChoice, or when returning to the category list with tabs
            // enabled, any song may be picked. Otherwise entering a category locks the screen to
            // random selection and requests a random song.
            if ((CurrentDuel != null && _IsFreeChoiceRule(CurrentDuel.Rule)) ||
                (categoryIndex == -1 && CBase.Config.GetTabs() != EOffOn.TR_CONFIG_OFF))
            {
                _ScreenSongOptions.Selection.SongIndex = -1;
                _ScreenSongOptions.Selection.RandomOnly = false;
            }
            else
            {
                _ScreenSongOptions.Selection.SelectNextRandomSong = true;
                _ScreenSongOptions.Selection.RandomOnly = true;
            }

            _ScreenSongOptions.Selection.CategoryIndex = categoryIndex;
            screenSongOptions = _ScreenSongOptions;
        }

        public override void SetSearchString(string searchString, bool visible)
        {
            _ScreenSongOptions.Sorting.SearchString = searchString;
            _ScreenSongOptions.Sorting.SearchActive = visible;
        }

        /// <summary>
        /// teamNr is the seat in the current duel, matching the order of NumJokers set in
        /// _PrepareSongSelection. Out-of-range seats are ignored. The player's own count never
        /// drops below zero.
        /// </summary>
        public override void JokerUsed(int teamNr)
        {
            if (_ScreenSongOptions.Selection.NumJokers == null ||
                teamNr >= _ScreenSongOptions.Selection.NumJokers.Length)
                return;

            CRouletteDuel? duel = CurrentDuel;
            if (duel != null && duel.Players[teamNr].Jokers > 0)
                duel.Players[teamNr].Jokers--;

            _ScreenSongOptions.Selection.NumJokers[teamNr]--;
            // After a joker the screen only offers random songs and the category is locked.
            _ScreenSongOptions.Selection.RandomOnly = true;
            _ScreenSongOptions.Selection.CategoryChangeAllowed = false;
        }

        /// <summary>
        /// Builds the song list for the round from the chosen song, prepares it and moves on to the
        /// sing screen.
        /// </summary>
        public override void SongSelected(int songId)
        {
            var songIds = new List<int> {songId};

            // For the double pack one additional non-duet song is sung after the chosen one
            if (CurrentDuel != null && CurrentDuel.Rule == ERule.DoublePack)
            {
                // Marking the chosen song as sung keeps _PickSongs from choosing it again, unless
                // the pool of unsung songs is too small.
                _SungSongs.Add(songId);
                // If the source has no non-duet songs, the pick is empty and only the chosen song
                // is sung.
                songIds.AddRange(_PickSongs(song => !song.IsDuet, 1));
            }

            _PrepareRound(songIds.ToArray());
            Next();
        }

        /// <summary>
        /// Records every song of the finished round as sung, both for the song list and for this
        /// game's picks, then Next scores the duel and returns to the main screen.
        /// </summary>
        public override void LeavingHighscore()
        {
            for (int i = 0; i < CBase.Game.GetNumSongs(); i++)
            {
                CBase.Songs.AddPartySongSung(CBase.Game.GetSong(i).Id);
                _SungSongs.Add(CBase.Game.GetSong(i).Id);
            }

            Next();
        }

        /// <summary>
        /// Draws the rule for the current duel, avoiding rules that have already been drawn in the current
        /// pass. <paramref name="resultIndex"/> receives the wheel segment the draw landed on.
        /// </summary>
        public void SpinWheel(out int resultIndex)
        {
            // Stays -1 when nothing is drawn: no current duel or an empty wheel.
            resultIndex = -1;
            CRouletteDuel? duel = CurrentDuel;
            if (duel == null || GameData.Wheel.Count == 0)
                return;

            List<ERule> fresh = GameData.Wheel.Where(wheelRule => !GameData.UsedInCycle.Contains(wheelRule)).ToList();
            // Starts a new pass once all wheel rules were drawn. Example: with 8 rules, the ninth
            // spin clears the list and draws from all 8 again, so it may repeat the last rule of
            // the previous pass.
            if (fresh.Count == 0)
            {
                GameData.UsedInCycle.Clear();
                fresh = new List<ERule>(GameData.Wheel);
            }

            ERule rule = fresh[CBase.Game.GetRandom(fresh.Count)];
            GameData.UsedInCycle.Add(rule);
            // Position on the wheel, which the screen can use to show the segment that was hit.
            resultIndex = GameData.Wheel.IndexOf(rule);

            duel.Rule = rule;
            // Clears values left by an earlier spin of the same duel before the rule-specific ones
            // are set.
            duel.Chooser = null;
            duel.TargetScore = 0;

            if (rule == ERule.TargetScore)
                duel.TargetScore = 4000 + CBase.Game.GetRandom(41) * 100; // 4000 .. 8000
            else if (rule == ERule.UnderdogChoice)
                duel.Chooser = _GetWeaker(duel);

            GameData.RuleChosen = true;
        }

        /// <summary>
        /// The duel participant with fewer table points; ties are broken by the total singing score.
        /// </summary>
        private CRoulettePlayer _GetWeaker(CRouletteDuel duel)
        {
            CRoulettePlayer first = duel.Players[0];
            CRoulettePlayer second = duel.Players[1];
            if (first.TablePoints != second.TablePoints)
                return first.TablePoints < second.TablePoints ? first : second;

            if (first.SingPoints != second.SingPoints)
                return first.SingPoints < second.SingPoints ? first : second;

            return duel.Players[CBase.Game.GetRandom(PlayersPerDuel)];
        }

        #endregion PartyMode implementation

        #region rule specific handling

        /// <summary>
        /// Rules whose songs are picked by _PickDirectSongs instead of on the song screen.
        /// </summary>
        private static bool _IsDirectRule(ERule rule)
        {
            return rule == ERule.Medley || rule == ERule.GoldRush;
        }

        /// <summary>
        /// Rules where the song screen allows any song and jokers are disabled.
        /// </summary>
        private static bool _IsFreeChoiceRule(ERule rule)
        {
            return rule == ERule.FreeChoice || rule == ERule.UnderdogChoice;
        }

        /// <summary>
        /// True if any note in any voice is golden, so duets count as well.
        /// </summary>
        private static bool _HasGoldenNotes(CSong song)
        {
            return song.Notes.Voices.Any(voice =>
                voice.Lines.Any(line => line.Notes.Any(note => note.IsGoldenNote)));
        }

        #endregion

        #region helpers

        /// <summary>
        /// Order matters: _SourceSongs must be filled before _BuildWheel, because IsRuleAvailable
        /// reads it, and the players must exist before _BuildDuels pairs them. Every player starts
        /// with NumJokers.
        /// </summary>
        private void _StartGame()
        {
            CBase.Songs.ResetSongSung(-1);
            _SungSongs.Clear();
            _SourceSongs = _GetSourceSongs();

            GameData.Players = new List<CRoulettePlayer>();
            foreach (Guid profileId in GameData.ProfileIds)
                GameData.Players.Add(new CRoulettePlayer {ProfileId = profileId, Jokers = GameData.NumJokers});

            _BuildDuels();
            _BuildWheel();

            GameData.DuelIndex = 0;
            GameData.UsedInCycle = new List<ERule>();
            GameData.RuleChosen = false;
            GameData.LastDuel = null;
            GameData.NumDuelsPlayed = 0;
        }

        /// <summary>
        /// Order-based matchmaking: repeatedly pairs the players with the fewest duels, preferring pairs
        /// that have not met yet and did not sing in the previous duel.
        /// </summary>
        private void _BuildDuels()
        {
            // Two players per duel, rounded up. Example: 5 players with 3 songs each give (15 + 1)
            // / 2 = 8 duels, so one player sings an extra duel. At least one duel is built.
            int numDuels = Math.Max(1, (GameData.Players.Count * GameData.SongsPerPlayer + 1) / 2);

            Dictionary<CRoulettePlayer, int> duelCounts = GameData.Players.ToDictionary(player => player, player => 0);
            // Keyed by _PairKey, so A against B and B against A share one count.
            var metCounts = new Dictionary<string, int>();

            GameData.Duels = new List<CRouletteDuel>();
            CRouletteDuel? previousDuel = null;

            for (int n = 0; n < numDuels; n++)
            {
                CRoulettePlayer? first = null;
                CRoulettePlayer? second = null;
                // Lowest score wins. Only a strictly lower score replaces the current best, so
                // among equal scores the shuffled order decides.
                int best = int.MaxValue;

                var shuffled = new List<CRoulettePlayer>(GameData.Players);
                shuffled.Shuffle();

                // Both orders of each pair are tried; whichever order wins decides who sits in
                // seat 0 and seat 1.
                foreach (CRoulettePlayer candidateA in shuffled)
                foreach (CRoulettePlayer candidateB in shuffled)
                {
                    if (candidateA == candidateB)
                        continue;

                    int met;
                    metCounts.TryGetValue(_PairKey(candidateA, candidateB), out met);
                    int playedInLastDuel = previousDuel != null && (previousDuel.Players.Contains(candidateA) || previousDuel.Players.Contains(candidateB)) ? 1 : 0;

                    // Duel count weighs 100, earlier meetings 10 each and having sung in the
                    // previous duel 1. Example: A and B with one duel each, never met, A sang
                    // last: 201; C and D with one duel each, met once: 210, so A against B is
                    // chosen.
                    int score = (duelCounts[candidateA] + duelCounts[candidateB]) * 100 +
                                met * MaxSongsPerPlayer + playedInLastDuel;
                    if (score < best)
                    {
                        best = score;
                        first = candidateA;
                        second = candidateB;
                    }
                }

                var duel = new CRouletteDuel();
                duel.Players[0] = first!;
                duel.Players[1] = second!;
                GameData.Duels.Add(duel);

                duelCounts[first!]++;
                duelCounts[second!]++;
                string pairKey = _PairKey(first!, second!);
                int count;
                metCounts.TryGetValue(pairKey, out count);
                metCounts[pairKey] = count + 1;
                previousDuel = duel;
            }
        }

        /// <summary>
        /// Order-independent key built from list positions. Example: players at indices 3 and 1
        /// give "1-3".
        /// </summary>
        private string _PairKey(CRoulettePlayer a, CRoulettePlayer b)
        {
            int indexA = GameData.Players.IndexOf(a);
            int indexB = GameData.Players.IndexOf(b);
            return Math.Min(indexA, indexB) + "-" + Math.Max(indexA, indexB);
        }

        /// <summary>
        /// Some rules need a song of a certain kind. Rules that do not qualify are left off the wheel.
        /// </summary>
        public bool IsRuleAvailable(ERule rule)
        {
            switch (rule)
            {
                case ERule.ShortSong:
                case ERule.Blitz:
                    return _SourceSongs.Count(song => song.IsGameModeAvailable(EGameMode.TR_GAMEMODE_SHORTSONG)) >= MinSongsForRule;
                case ERule.Medley:
                    return _SourceSongs.Count(song => !song.IsDuet && song.IsGameModeAvailable(EGameMode.TR_GAMEMODE_MEDLEY)) >= MinSongsForRule;
                case ERule.DuetOnly:
                    return _SourceSongs.Count(song => song.IsDuet) >= 1;
                case ERule.GoldRush:
                    return _SourceSongs.Count(song => !song.IsDuet && _HasGoldenNotes(song)) >= MinSongsForRule;
                default:
                    return true;
            }
        }

        private void _BuildWheel()
        {
            List<ERule> available = Enum.GetValues(typeof(ERule)).Cast<ERule>().Where(IsRuleAvailable).ToList();

            var mustHave = new List<ERule>();
            var canHave = new List<ERule>();
            foreach (ERule rule in available)
            {
                // In automatic mode every available rule is Random. A state other than Always or
                // Random drops the rule.
                ERuleState state = GameData.ManualRules ? GameData.RuleStates[rule] : ERuleState.Random;
                if (state == ERuleState.Always)
                    mustHave.Add(rule);
                else if (state == ERuleState.Random)
                    canHave.Add(rule);
            }

            mustHave.Shuffle();
            canHave.Shuffle();

            // Example: NumRulesOnWheel 8 with 3 Always rules gives 3 Always and up to 5 Random.
            // With 10 Always rules the total becomes 10 and no Random rule fits. With 15 Always
            // rules it is capped at 12, and the shuffle decides which 12 are used.
            int total = Math.Max(Math.Min(mustHave.Count, MaxRulesOnWheel), GameData.NumRulesOnWheel);
            List<ERule> wheel = mustHave.Take(total).ToList();
            // The wheel stays smaller than total when too few Random rules exist.
            wheel.AddRange(canHave.Take(total - wheel.Count));

            // Fall back to any available rule if the wheel stayed empty
            if (wheel.Count == 0)
            {
                available.Shuffle();
                wheel = available.Take(total).ToList();
            }

            // The final shuffle mixes forced and random rules, which sets the segment order
            // SpinWheel reports through resultIndex.
            wheel.Shuffle();
            GameData.Wheel = wheel;
        }

        private List<CSong> _GetSourceSongs()
        {
            var songs = new List<CSong>();

            switch (GameData.SongSource)
            {
                case ESongSource.TR_SONGSOURCE_PLAYLIST:
                    for (int i = 0; i < CBase.Playlist.GetSongCount(GameData.PlaylistId); i++)
                    {
                        // Playlist entries whose id resolves to no song are skipped.
                        CSong? song = CBase.Songs.GetSongById(CBase.Playlist.GetSong(GameData.PlaylistId, i).SongId);
                        if (song != null)
                            songs.Add(song);
                    }
                    break;
                case ESongSource.TR_SONGSOURCE_ALLSONGS:
                    songs.AddRange(CBase.Songs.GetSongs());
                    break;
                case ESongSource.TR_SONGSOURCE_CATEGORY:
                    // Songs of the chosen category - sort and filter like the song selection would
                    ESongSorting oldSorting = CBase.Config.GetSongSorting();
                    CBase.Songs.SortSongs(GameData.Sorting, EOffOn.TR_CONFIG_ON, CBase.Config.GetIgnoreArticles(),
                                          string.Empty, EDuetOptions.All, -1);
                    CBase.Songs.SetCategory(GameData.CategoryIndex);
                    songs.AddRange(CBase.Songs.GetVisibleSongs());
                    CBase.Songs.SetCategory(-1);
                    CBase.Songs.SortSongs(oldSorting, CBase.Config.GetTabs(), CBase.Config.GetIgnoreArticles(),
                                          string.Empty, EDuetOptions.All, -1);
                    break;
            }

            return songs;
        }

        /// <summary>
        /// Prefers songs nobody has sung yet; falls back to any matching song when the pool is too small.
        /// </summary>
        private List<int> _PickSongs(Func<CSong, bool> filter, int count)
        {
            List<CSong> pool = _SourceSongs.Where(song => filter(song) && !_SungSongs.Contains(song.Id)).ToList();
            if (pool.Count < count)
                pool = _SourceSongs.Where(filter).ToList();

            pool.Shuffle();
            return pool.Take(count).Select(song => song.Id).ToList();
        }

        private int[] _PickDirectSongs(ERule rule)
        {
            // Medley takes MedleySongs non-duet songs that offer a medley; the other direct rule,
            // GoldRush, takes one non-duet song with golden notes.
            if (rule == ERule.Medley)
                return _PickSongs(song => !song.IsDuet && song.IsGameModeAvailable(EGameMode.TR_GAMEMODE_MEDLEY),
                                  MedleySongs).ToArray();

            return _PickSongs(song => !song.IsDuet && _HasGoldenNotes(song), 1).ToArray();
        }

        /// <summary>
        /// Prepares the song selection for the current duel, enforcing the rule.
        /// </summary>
        private void _PrepareSongSelection()
        {
            // Only called from Next after the current duel was checked, so it is not null here.
            CRouletteDuel duel = CurrentDuel!;
            bool freeChoice = _IsFreeChoiceRule(duel.Rule);

            // Outside free choice the screen is limited to random songs and one is picked at once.
            _ScreenSongOptions.Selection.RandomOnly = !freeChoice;
            _ScreenSongOptions.Selection.SelectNextRandomSong = !freeChoice;

            _ScreenSongOptions.Sorting.IgnoreArticles = CBase.Config.GetIgnoreArticles();
            // DuetOnly limits the screen to duet songs.
            _ScreenSongOptions.Sorting.DuetOptions = duel.Rule == ERule.DuetOnly ? EDuetOptions.Duets : EDuetOptions.All;

            switch (GameData.SongSource)
            {
                case ESongSource.TR_SONGSOURCE_ALLSONGS:
                    _ScreenSongOptions.Sorting.SongSorting = CBase.Config.GetSongSorting();
                    _ScreenSongOptions.Sorting.Tabs = CBase.Config.GetTabs();
                    _ScreenSongOptions.Sorting.FilterPlaylistId = -1;
                    _ScreenSongOptions.Selection.SongIndex = -1;
                    _ScreenSongOptions.Selection.CategoryIndex = -1;
                    _ScreenSongOptions.Selection.CategoryChangeAllowed = true;
                    break;
                case ESongSource.TR_SONGSOURCE_CATEGORY:
                    // The category source locks the screen to the configured sorting and category,
                    // with tabs on as in _GetSourceSongs.
                    _ScreenSongOptions.Sorting.SongSorting = GameData.Sorting;
                    _ScreenSongOptions.Sorting.Tabs = EOffOn.TR_CONFIG_ON;
                    _ScreenSongOptions.Sorting.FilterPlaylistId = -1;
                    _ScreenSongOptions.Selection.CategoryIndex = GameData.CategoryIndex;
                    _ScreenSongOptions.Selection.CategoryChangeAllowed = false;
                    break;
                case ESongSource.TR_SONGSOURCE_PLAYLIST:
                    _ScreenSongOptions.Sorting.SongSorting = CBase.Config.GetSongSorting();
                    _ScreenSongOptions.Sorting.Tabs = EOffOn.TR_CONFIG_OFF;
                    _ScreenSongOptions.Sorting.FilterPlaylistId = GameData.PlaylistId;
                    _ScreenSongOptions.Selection.CategoryChangeAllowed = false;
                    break;
            }

            // No jokers under the no-net rule or when choosing freely
            bool jokerBlocked = duel.Rule == ERule.NoNet || freeChoice;
            // Seat order matches teamNr in JokerUsed.
            _ScreenSongOptions.Selection.NumJokers = new[]
            {
                jokerBlocked ? 0 : duel.Players[0].Jokers,
                jokerBlocked ? 0 : duel.Players[1].Jokers
            };

            _ScreenSongOptions.Selection.TeamNames = new[]
            {
                CBase.Profiles.GetPlayerName(duel.Players[0].ProfileId, 0),
                CBase.Profiles.GetPlayerName(duel.Players[1].ProfileId, 0)
            };
        }

        /// <summary>
        /// Prepares one singing round with the given songs and players.
        /// </summary>
        private bool _PrepareRound(int[] songIds)
        {
            // Clears the previous round before the players and songs are set.
            CBase.Game.Reset();
            CBase.Game.ClearSongs();

            CBase.Game.SetNumPlayer(PlayersPerDuel);
            SPlayer[] players = CBase.Game.GetPlayers();
            CRouletteDuel duel = CurrentDuel!;

            // On failure nothing is added and false is returned.
            if (players == null || players.Length < PlayersPerDuel || duel == null)
                return false;

            for (int j = 0; j < PlayersPerDuel; j++)
            {
                players[j].ProfileId = duel.Players[j].ProfileId;
                // Seat 0 sings voice 0 and seat 1 voice 1, which splits duet songs between the two
                // duelists.
                players[j].VoiceNr = j;
            }

            bool wholeRoundMedley = duel.Rule == ERule.Medley;
            bool shortVersion = duel.Rule == ERule.ShortSong || duel.Rule == ERule.Blitz;

            foreach (int songId in songIds)
            {
                CSong song = CBase.Songs.GetSongById(songId);
                EGameMode gameMode;

                // Order of precedence: the medley rule forces medley on every song, then duets
                // always sing as duets, then ShortSong and Blitz use a short song where one exists,
                // then the configured mode if the song supports it, else normal.
                if (wholeRoundMedley)
                    gameMode = EGameMode.TR_GAMEMODE_MEDLEY;
                else if (song.IsDuet)
                    gameMode = EGameMode.TR_GAMEMODE_DUET;
                else if (shortVersion && song.IsGameModeAvailable(EGameMode.TR_GAMEMODE_SHORTSONG))
                    gameMode = EGameMode.TR_GAMEMODE_SHORTSONG;
                else if (song.IsGameModeAvailable(GameData.GameMode))
                    gameMode = GameData.GameMode;
                else
                    gameMode = EGameMode.TR_GAMEMODE_NORMAL;

                CBase.Game.AddSong(songId, gameMode);
            }

            return true;
        }

        private static int _LeadPoints(int lead)
        {
            // Example: a lead of 1000 gives 1, 3500 gives 2, 6000 gives 3 and 7000 gives 4.
            if (lead <= 1000)
                return 1;
            if (lead <= 4000)
                return 2;
            return lead <= 6500 ? 3 : 4;
        }

        /// <summary>
        /// Reads the finished round, computes the duel metrics and awards the table points.
        /// </summary>
        private void _UpdateScores()
        {
            CRouletteDuel? currentDuel = CurrentDuel;
            if (currentDuel == null)
                return;

            CPoints? points = CBase.Game.GetPoints();
            // Without points the duel stays current and undecided.
            if (points == null || points.NumRounds == 0)
                return;

            var totalPoints = new double[PlayersPerDuel];
            var goldenNotes = new double[PlayersPerDuel];
            var lineBonus = new double[PlayersPerDuel];

            for (int round = 0; round < points.NumRounds; round++)
            {
                SPlayer[]? playerPoints = points.GetPlayer(round, PlayersPerDuel);
                if (playerPoints == null || playerPoints.Length < PlayersPerDuel)
                    return;

                for (int j = 0; j < PlayersPerDuel; j++)
                {
                    totalPoints[j] += playerPoints[j].Points;
                    goldenNotes[j] += playerPoints[j].PointsGoldenNotes;
                    lineBonus[j] += playerPoints[j].PointsLineBonus;
                }
            }

            // The double pack counts both songs together instead of averaging them
            int divisor = currentDuel.Rule == ERule.DoublePack ? 1 : points.NumRounds;

            var metric = new int[PlayersPerDuel];
            for (int j = 0; j < PlayersPerDuel; j++)
            {
                // Example: two songs with 6000 and 8000 give 7000 normally; under DoublePack the
                // score is 14000.
                currentDuel.Scores[j] = (int)Math.Round(totalPoints[j] / divisor);

                switch (currentDuel.Rule)
                {
                    case ERule.GoldRush:
                        metric[j] = (int)Math.Round(goldenNotes[j] / divisor);
                        break;
                    case ERule.PerfectLines:
                        metric[j] = (int)Math.Round(lineBonus[j] / divisor);
                        break;
                    case ERule.TargetScore:
                        // Closer is better. Example: target 6000, scores 5800 and 6500 give -200
                        // and -500, so the first player wins.
                        metric[j] = -Math.Abs(currentDuel.Scores[j] - currentDuel.TargetScore);
                        break;
                    case ERule.Reverse:
                        // Under Reverse the lower score wins.
                        metric[j] = -currentDuel.Scores[j];
                        break;
                    default:
                        metric[j] = currentDuel.Scores[j];
                        break;
                }
            }

            // The weaker player must be found before the table points below change, so the
            // standing before this duel counts. Players level on both values have no weaker one,
            // so _GetWeaker's random tie-break, meant for UnderdogChoice's chooser, is not used.
            bool level = currentDuel.Players[0].TablePoints == currentDuel.Players[1].TablePoints &&
                         currentDuel.Players[0].SingPoints == currentDuel.Players[1].SingPoints;
            CRoulettePlayer? weaker = currentDuel.Rule == ERule.Underdog && !level ? _GetWeaker(currentDuel) : null;
            _Award(currentDuel, metric, weaker);

            for (int j = 0; j < PlayersPerDuel; j++)
            {
                CRoulettePlayer player = currentDuel.Players[j];
                // Negative awards cannot push table points below zero. Example: 0 plus -1 stays 0.
                player.TablePoints = Math.Max(0, player.TablePoints + currentDuel.Awarded[j]);
                player.SingPoints += currentDuel.Scores[j];
                player.Duels++;
            }

            // Moving DuelIndex ends this duel; the wheel must be spun again before Next leaves the
            // main screen.
            currentDuel.Decided = true;
            GameData.LastDuel = currentDuel;
            GameData.NumDuelsPlayed++;
            GameData.DuelIndex++;
            GameData.RuleChosen = false;
        }

        /// <summary>
        /// Base table: tie +1/+1, winner +2.
        /// Rule specific variations are applied on top.
        /// </summary>
        private void _Award(CRouletteDuel duel, int[] metric, CRoulettePlayer? weaker)
        {
            duel.Awarded[0] = 0;
            duel.Awarded[1] = 0;

            switch (duel.Rule)
            {
                case ERule.Teamwork:
                {
                    // Both get 2 or both get 0, and no win is counted for either player.
                    int award = duel.Scores[0] + duel.Scores[1] > TeamworkScore ? 2 : 0;
                    duel.Awarded[0] = award;
                    duel.Awarded[1] = award;
                    return;
                }
                // If either score is not above DoubleWinScore, the duel falls through to the
                // normal comparison.
                case ERule.DoubleWin when duel.Scores[0] > DoubleWinScore && duel.Scores[1] > DoubleWinScore:
                    duel.Awarded[0] = 2;
                    duel.Awarded[1] = 2;
                    duel.Players[0].Wins++;
                    duel.Players[1].Wins++;
                    return;
            }

            if (metric[0] == metric[1])
            {
                duel.Awarded[0] = 1;
                duel.Awarded[1] = 1;
                // Under JokerRain a tie gives both players a joker; a win gives one only to the
                // winner.
                if (duel.Rule == ERule.JokerRain)
                {
                    duel.Players[0].Jokers++;
                    duel.Players[1].Jokers++;
                }
                return;
            }

            int winner = metric[0] > metric[1] ? 0 : 1;
            int loser = 1 - winner;
            duel.Players[winner].Wins++;

            if (duel.Rule == ERule.JokerRain)
                duel.Players[winner].Jokers++;

            switch (duel.Rule)
            {
                case ERule.DoublePoints:
                case ERule.Blitz:
                    duel.Awarded[winner] = 4;
                    break;
                case ERule.AllOrNothing:
                    duel.Awarded[winner] = 3;
                    duel.Awarded[loser] = -1;
                    break;
                case ERule.PointSteal:
                    // The loser gives up a point the winner gains: 3 and -1. A loser without table
                    // points loses nothing, and the winner gets the normal 2.
                    duel.Awarded[winner] = 2 + (duel.Players[loser].TablePoints > 0 ? 1 : 0);
                    duel.Awarded[loser] = duel.Players[loser].TablePoints > 0 ? -1 : 0;
                    break;
                case ERule.LeadCounts:
                    // Based on the raw score lead, whatever the rule's metric.
                    duel.Awarded[winner] = _LeadPoints(Math.Abs(duel.Scores[0] - duel.Scores[1]));
                    break;
                case ERule.Underdog:
                    // weaker is null when both were level before the duel, so the winner then gets
                    // the normal 2.
                    duel.Awarded[winner] = ReferenceEquals(duel.Players[winner], weaker) ? 3 : 2;
                    break;
                default:
                    duel.Awarded[winner] = 2;
                    break;
            }
        }

        #endregion
    }
}
