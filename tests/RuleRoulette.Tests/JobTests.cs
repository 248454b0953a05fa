/*
 * Drives the party mode through the host's line interface, one test per job: the config, rules,
 * song-source and names screens, the start of the game, the spin, the song selection, scoring and
 * the end. Each test starts a fresh game with CPlay.Start or CPlay.StartGame and feeds it key,
 * click, type and wait lines. It then checks the printed screen, which begins with the screen's
 * class name, or the GameData that the screens write. Within a test, each step depends on the
 * screen and cursor that the steps before it left.
 */
using System;
using System.Linq;
using Host;
using VocaluxeLib;
using VocaluxeLib.Menu;
using VocaluxeLib.PartyModes.RuleRoulette;
using Xunit;

namespace RuleRoulette.Tests
{
    /// <summary>
    /// One test for each job of the party mode, from the host stand-in's start.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void ConfigSetsTheGameAndMovesOn()
        {
            CPartyModeRuleRoulette mode = CPlay.Start();
            // The config rows are players, songs per player, jokers and manual rules. Left takes
            // players from 4 to 3, and Right takes songs from 3 to 4, jokers to 2 and manual rules
            // on. None of these leaves the screen.
            Assert.StartsWith("CPartyScreenRuleRouletteConfig", CPlay.Run("Left", "Down", "Right", "Down", "Right", "Down", "Right"));
            // Two rows below manual rules is the button that goes on; with manual rules on, it
            // leads to the rules screen.
            Assert.StartsWith("CPartyScreenRuleRouletteRules", CPlay.Run("Down", "Down", "Enter"));
            Assert.Equal((3, 4, 2, true), (mode.GameData.NumPlayer, mode.GameData.SongsPerPlayer, mode.GameData.NumJokers, mode.GameData.ManualRules));

            // The config keeps its cursor on that button, so after Escape two Ups reach manual
            // rules again, and Left turns it off.
            Assert.StartsWith("CPartyScreenRuleRouletteConfig", CPlay.Run("Escape"));
            Assert.StartsWith("CPartyScreenRuleRouletteSongs", CPlay.Run("Up", "Up", "Left", "Down", "Down", "Enter"));
            Assert.False(mode.GameData.ManualRules);

            CPlay.Run("Escape");
            // After Escape back to the config, a right click leaves the party mode, which
            // HandleLine reports with false.
            Assert.False(CHost.HandleLine("rclick"));
        }

        [Fact]
        public void RulesCycleBothWaysByKeysAndClicks()
        {
            CPartyModeRuleRoulette mode = CPlay.Start();
            // Three Downs reach manual rules and Right turns it on. The button then opens the
            // rules screen, whose rows run ShortSong, Medley, DoublePack, DuetOnly.
            CPlay.Run("Down", "Down", "Down", "Right", "Down", "Down", "Enter");

            // Rules start on Random: Right steps Random, Always, Never, and Left runs Random,
            // Never, Always.
            CPlay.Run("Right");
            Assert.Equal(ERuleState.Always, mode.GameData.RuleStates[ERule.ShortSong]);
            CPlay.Run("Right");
            Assert.Equal(ERuleState.Never, mode.GameData.RuleStates[ERule.ShortSong]);
            CPlay.Run("Down", "Left");
            Assert.Equal(ERuleState.Never, mode.GameData.RuleStates[ERule.Medley]);
            CPlay.Run("Left");
            Assert.Equal(ERuleState.Always, mode.GameData.RuleStates[ERule.Medley]);
            // Row 2's left arrow, then anywhere else on row 3.
            CPlay.Run("click 690 344", "click 300 420");
            // The arrow click stepped DoublePack like Left, to Never, and the click elsewhere
            // stepped DuetOnly like Right, to Always.
            Assert.Equal(ERuleState.Never, mode.GameData.RuleStates[ERule.DoublePack]);
            Assert.Equal(ERuleState.Always, mode.GameData.RuleStates[ERule.DuetOnly]);

            Assert.StartsWith("CPartyScreenRuleRouletteConfig", CPlay.Run("Tab", "Tab", "Enter"));
        }

        [Fact]
        public void SongSourceIsKeptOnBackAndNext()
        {
            CPartyModeRuleRoulette mode = CPlay.Start();
            CPlay.Run("Down", "Down", "Down", "Down", "Down", "Enter");
            // One Right on each row: source to category, sorting to genre, category index 0 to 1
            // (Jazz under genre) and game mode normal to duet.
            string print = CPlay.Run("Right", "Down", "Right", "Down", "Right", "Down", "Right");
            Assert.Contains("Category: Jazz", print);
            Assert.StartsWith("CPartyScreenRuleRouletteConfig", CPlay.Run("Escape"));
            Assert.Equal((ESongSource.TR_SONGSOURCE_CATEGORY, ESongSorting.TR_CONFIG_GENRE, 1, EGameMode.TR_GAMEMODE_DUET),
                         (mode.GameData.SongSource, mode.GameData.Sorting, mode.GameData.CategoryIndex, mode.GameData.GameMode));

            // Reopening the source screen keeps category as the source, so one Right moves it on
            // to playlist.
            Assert.StartsWith("CPartyScreenRuleRouletteNames", CPlay.Run("Enter", "Right", "Enter"));
            Assert.Equal(ESongSource.TR_SONGSOURCE_PLAYLIST, mode.GameData.SongSource);
        }

        [Fact]
        public void NamesFillEachSlotAndDropSurplusProfiles()
        {
            CPartyModeRuleRoulette mode = CPlay.Start();
            CPlay.Run("Left", "Down", "Down", "Down", "Down", "Down", "Enter", "Enter");
            // Enter picks Alice and Down Enter picks Bob. Back takes Bob back with the cursor
            // still on him, so the next two picks are Carol and Dave. The third filled slot moves
            // on to the main screen.
            Assert.StartsWith("CPartyScreenRuleRouletteMain", CPlay.Run("Enter", "Down", "Enter", "Back", "Down", "Enter", "Down", "Enter"));
            Assert.Equal(new[] { "Alice", "Carol", "Dave" }, mode.GameData.ProfileIds.Select(id => CBase.Profiles.GetPlayerName(id, 0)));

            // Three Escapes reach the config and five Ups its first row, where Left cuts the
            // players to two. Passing the names again keeps the first two profiles and drops Dave.
            CPlay.Run("Escape", "Escape", "Escape", "Up", "Up", "Up", "Up", "Up", "Left", "Down", "Down", "Down", "Down", "Down", "Enter", "Enter");
            Assert.Equal(new[] { "Alice", "Carol" }, mode.GameData.ProfileIds.Select(id => CBase.Profiles.GetPlayerName(id, 0)));
        }

        [Fact]
        public void StartingPairsTheDuelsAndBuildsTheWheel()
        {
            CPartyModeRuleRoulette mode = CPlay.Start();
            // Three players with three songs each fill 9 seats, so (3 × 3 + 1) / 2 = 5 duels. With
            // manual rules off, every rule is Random and eight of them make the wheel.
            string print = CPlay.Run("Left", "Down", "Down", "Down", "Down", "Down", "Enter", "Enter", "Enter", "Down", "Enter", "Down", "Enter");

            Assert.StartsWith("CPartyScreenRuleRouletteMain", print);
            Assert.Contains("Duel 1 / 5", print);
            Assert.Equal(5, mode.GameData.Duels.Count);
            Assert.Equal(8, mode.GameData.Wheel.Distinct().Count());
            Assert.All(mode.GameData.Wheel, rule => Assert.Contains(CBase.Language.Translate(CPartyModeRuleRoulette.GetRuleKey(rule), 0), print));
        }

        [Fact]
        public void SpinShowsTheRuleAndItsInfo()
        {
            foreach ((ERule rule, string info) in new[] { (ERule.TargetScore, "Target score:"), (ERule.UnderdogChoice, "chooses the song"), (ERule.JokerRain, "Jokers:") })
            {
                CPartyModeRuleRoulette mode = CPlay.StartGame(2, 1, new[] { rule });
                // Right after Enter the wheel still turns, so no start button is offered until the
                // wait line lets it stop.
                Assert.DoesNotContain("Start the duel", CPlay.Run("Enter"));
                string print = CPlay.Run("wait 800");
                Assert.Contains(CBase.Language.Translate(CPartyModeRuleRoulette.GetRuleKey(rule) + "_DESC", 0), print);
                Assert.Contains(info, print);
                Assert.Contains("*[Start the duel]", print);
                Assert.Equal(new[] { rule }, mode.GameData.UsedInCycle);
            }
        }

        [Fact]
        public void DuelThroughTheSongSelectionWithAJoker()
        {
            CPartyModeRuleRoulette mode = CPlay.StartGame(2, 1, new[] { ERule.Reverse });
            CPlay.Run("Enter", "wait 800", "Enter");
            string print = CPlay.Run("Enter");
            Assert.Contains("(random song)", print);
            // Down changes nothing while the song is drawn at random.
            Assert.Equal(print, CPlay.Run("Down"));

            // D1 spends player 0's joker, the single one a player holds by default.
            CPlay.Run("D1");
            Assert.Equal(0, mode.CurrentDuel.Players[0].Jokers);
            Assert.StartsWith("CScreenSing", CPlay.Run("Enter"));
            Assert.Equal(1, CBase.Game.GetNumSongs());
        }

        [Fact]
        public void DirectDuelsPickTheirOwnSongs()
        {
            CPlay.StartGame(2, 1, new[] { ERule.Medley });
            Assert.StartsWith("CScreenSing", CPlay.Run("Enter", "wait 800", "Enter"));
            Assert.Equal(3, CBase.Game.GetNumSongs());
            Assert.All(Enumerable.Range(0, 3), round => Assert.Equal(EGameMode.TR_GAMEMODE_MEDLEY, CBase.Game.GetGameMode(round)));

            CPlay.StartGame(2, 1, new[] { ERule.GoldRush });
            CPlay.Run("Enter", "wait 800", "Enter");
            Assert.Equal(1, CBase.Game.GetNumSongs());
            Assert.Contains(CBase.Game.GetSong(0).Notes.Voices[0].Lines.SelectMany(line => line.Notes), note => note.IsGoldenNote);
        }

        [Fact]
        public void ScoringChangesTheTableAndRanksIt()
        {
            CPartyModeRuleRoulette mode = CPlay.StartGame(3, 1, new[] { ERule.NoNet });
            CPlay.Duel("6000 5000");
            CRouletteDuel duel = mode.GameData.LastDuel;
            Assert.Equal((2, 1, 6000, 1), (duel.Players[0].TablePoints, duel.Players[0].Wins, duel.Players[0].SingPoints, duel.Players[0].Duels));
            Assert.Equal((0, 0, 5000), (duel.Players[1].TablePoints, duel.Players[1].Wins, duel.Players[1].SingPoints));

            var screen = (CMenu)CBase.Graphics.CurrentScreen;
            Assert.Contains("Last duel:", CHost.Print());
            for (var i = 0; i < 3; i++)
            {
                SColorF color;
                CBase.Themes.GetColor("Top" + (i + 1) + "Color", 0, out color);
                Assert.Equal(color, screen.Elements.OfType<CText>().Single(text => text.Text == (i + 1) + ".").Color);
            }
            Assert.Same(duel.Players[0], mode.GetRanking()[0]);
        }

        [Fact]
        public void TheLastDuelShowsTheChampion()
        {
            CPartyModeRuleRoulette mode = CPlay.StartGame(2, 1, new[] { ERule.NoNet });
            CPlay.Duel("5000 6000");
            string print = CHost.Print();
            // One duel ends the party, and its second player won, so that name follows the
            // Champion heading.
            Assert.Contains("Champion\n" + CBase.Profiles.GetPlayerName(mode.GameData.Duels[0].Players[1].ProfileId, 0) + "\n", print);
            Assert.Contains("*[Exit]", print);
            Assert.False(CHost.HandleLine("Enter"));
        }

        [Fact]
        public void LeavingEarlyGoesBackOrAsksFirst()
        {
            CPlay.StartGame(2, 2, new[] { ERule.NoNet });
            // Before any spin, Back returns to the names without asking.
            Assert.StartsWith("CPartyScreenRuleRouletteNames", CPlay.Run("Back"));
            CPlay.Run("Enter", "Enter", "wait 800");

            Assert.Contains("Really end the party?", CPlay.Run("Back"));
            // Enter on the question's default answer keeps the party going.
            string print = CPlay.Run("Enter");
            Assert.StartsWith("CPartyScreenRuleRouletteMain", print);
            Assert.DoesNotContain("Really end the party?", print);
            // Escape asks again, Left moves to the other answer, and Enter then ends the party.
            CPlay.Run("Escape", "Left");
            Assert.False(CHost.HandleLine("Enter"));
        }
    }
}
