/*
 * Checks the game rules through whole duels played with CPlay: the points each rule awards, awards
 * that depend on the table, the measure that picks a winner, which rules reach the wheel, the draw
 * order, the pairing of players and the mode and songs of each round. A round line gives the
 * scores in the order of the duel's Players, and for some rules further numbers after them. Tests
 * with several cases loop over a table and start a new game for each case.
 */
using System;
using System.IO;
using System.Linq;
using Host;
using VocaluxeLib;
using VocaluxeLib.PartyModes.RuleRoulette;
using Xunit;

namespace RuleRoulette.Tests
{
    /// <summary>
    /// The rules, the wheel, the pairing and the rounds that the jobs rest on. Each rule is put on
    /// the wheel by hand, Always, with the others Never.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void AwardsFollowEachRule()
        {
            // NoNet gives 2 to a win and 1 each on a draw. Teamwork gives both 2 at a sum of 12100
            // and nothing at 12000. DoubleWin makes both winners at a gap of 100 but not at 300,
            // and DoublePoints pays 4. Under Blitz the second player's 6000 earns 4. AllOrNothing
            // gives 3 and takes 1, and PointSteal pays a plain 2 in a first duel.
            foreach ((ERule rule, string points, int first, int second, int wins) in new[]
            {
                (ERule.NoNet, "6000 5000", 2, 0, 1),
                (ERule.NoNet, "5000 5000", 1, 1, 0),
                (ERule.Teamwork, "6500 5600", 2, 2, 0),
                (ERule.Teamwork, "6000 6000", 0, 0, 0),
                (ERule.DoubleWin, "7200 7100", 2, 2, 2),
                (ERule.DoubleWin, "7200 6900", 2, 0, 1),
                (ERule.DoublePoints, "6000 5000", 4, 0, 1),
                (ERule.Blitz, "5000 6000", 0, 4, 1),
                (ERule.AllOrNothing, "6000 5000", 3, -1, 1),
                (ERule.PointSteal, "6000 5000", 2, 0, 1)
            })
            {
                CPartyModeRuleRoulette mode = CPlay.StartGame(2, 1, new[] { rule });
                CPlay.Duel(points);
                CRouletteDuel duel = mode.GameData.LastDuel;
                // The rule sits in the tuple so that a failing case names itself.
                Assert.Equal((rule, first, second), (rule, duel.Awarded[0], duel.Awarded[1]));
                // Table points start at 0 and never drop below it.
                Assert.Equal((Math.Max(0, first), Math.Max(0, second)), (duel.Players[0].TablePoints, duel.Players[1].TablePoints));
                Assert.Equal(wins, duel.Players[0].Wins + duel.Players[1].Wins);
            }
        }

        [Fact]
        public void AwardsThatDependOnEarlierDuels()
        {
            // After a level first duel, the second duel's winner gets one more than a plain 2,
            // matching the loser's -1, and the loser's table stays at 0.
            CPartyModeRuleRoulette mode = CPlay.StartGame(2, 2, new[] { ERule.PointSteal });
            CPlay.Duel("5000 5000");
            CPlay.Duel("6000 5000");
            Assert.Equal(new[] { 3, -1 }, mode.GameData.LastDuel.Awarded);
            Assert.Equal(0, mode.GameData.LastDuel.Players[1].TablePoints);

            mode = CPlay.StartGame(2, 5, new[] { ERule.LeadCounts });
            // Five songs for two players make five duels. The award rises with the margin: 1000
            // gives 1, 1001 and 4000 give 2, 6500 gives 3 and 6501 gives 4.
            foreach ((string points, int award) in new[] { ("7000 6000", 1), ("7001 6000", 2), ("9000 5000", 2), ("9000 2500", 3), ("9001 2500", 4) })
            {
                CPlay.Duel(points);
                Assert.Equal((points, award), (points, mode.GameData.LastDuel.Awarded[0]));
            }

            mode = CPlay.StartGame(2, 3, new[] { ERule.Underdog });
            CPlay.Duel("5000 6000");
            // Level before the first duel, so the winner was not behind.
            Assert.Equal(2, mode.GameData.LastDuel.Awarded[1]);
            CRoulettePlayer behind = mode.GameData.LastDuel.Players[0];
            // The first duel's loser trails 0 to 2, so their next win pays 3. They then lead 3 to
            // 2, so the third win pays a plain 2.
            foreach (int award in new[] { 3, 2 })
            {
                // Scores go by seat, so the 9000 goes to whichever side the trailing player sits
                // on.
                CPlay.Duel(mode.CurrentDuel.Players[0] == behind ? "9000 1000" : "1000 9000");
                Assert.Equal(award, mode.GameData.LastDuel.Awarded[Array.IndexOf(mode.GameData.LastDuel.Players, behind)]);
            }

            // Each player starts with one joker. A win adds one for the winner and a draw one for
            // each, so the total goes 2, 3, 5.
            mode = CPlay.StartGame(2, 2, new[] { ERule.JokerRain });
            CPlay.Duel("6000 5000");
            Assert.Equal((2, 1), (mode.GameData.LastDuel.Players[0].Jokers, mode.GameData.LastDuel.Players[1].Jokers));
            CPlay.Duel("5000 5000");
            Assert.Equal(5, mode.GameData.Players.Sum(player => player.Jokers));
        }

        [Fact]
        public void MeasuresPickTheWinner()
        {
            // GoldRush and PerfectLines are decided by the further numbers, 900 to 100 and 800 to
            // 100, and Reverse by the lower score. In each, player 0 wins despite singing less.
            foreach ((ERule rule, string[] rounds, int winner) in new[]
            {
                (ERule.GoldRush, new[] { "5000 6000 900 100" }, 0),
                (ERule.PerfectLines, new[] { "5000 6000 0 0 800 100" }, 0),
                (ERule.Reverse, new[] { "5000 6000" }, 0),
                (ERule.TargetScore, new string[0], 0)
            })
            {
                CPartyModeRuleRoulette mode = CPlay.StartGame(2, 1, new[] { rule });
                CPlay.StartDuel();
                // The target is known only once the duel runs, so that case builds its round here:
                // 100 under the target beats 300 over it.
                int target = mode.CurrentDuel.TargetScore;
                foreach (string round in rule == ERule.TargetScore ? new[] { (target - 100) + " " + (target + 300) } : rounds)
                    CPlay.Run("type " + round, "Enter");
                Assert.Equal((rule, 2), (rule, mode.GameData.LastDuel.Awarded[winner]));
            }
            // DoublePack adds its two songs, where every other rule takes the average.
            CPartyModeRuleRoulette pack = CPlay.StartGame(2, 1, new[] { ERule.DoublePack });
            CPlay.Duel("6000 5000", "1000 5000");
            // 6000 + 1000 = 7000 and 5000 + 5000 = 10000.
            Assert.Equal(new[] { 7000, 10000 }, pack.GameData.LastDuel.Scores);
            CPartyModeRuleRoulette medley = CPlay.StartGame(2, 1, new[] { ERule.Medley });
            CPlay.Duel("6000 3000", "6000 3000", "3000 6000");
            // (6000 + 6000 + 3000) / 3 = 5000 and (3000 + 3000 + 6000) / 3 = 4000.
            Assert.Equal(new[] { 5000, 4000 }, medley.GameData.LastDuel.Scores);
        }

        [Fact]
        public void WheelFollowsTheStatesAndTheFittingSongs()
        {
            CPartyModeRuleRoulette mode = CPlay.StartGame(2, 1, new[] { ERule.ShortSong, ERule.Medley });
            Assert.Equal(new[] { ERule.ShortSong, ERule.Medley }, mode.GameData.Wheel.OrderBy(rule => rule));

            ERule[] random = { ERule.DoublePack, ERule.DuetOnly, ERule.FreeChoice, ERule.Reverse, ERule.Teamwork, ERule.DoubleWin,
                               ERule.DoublePoints, ERule.Blitz, ERule.AllOrNothing, ERule.PointSteal };
            mode = CPlay.StartGame(2, 1, new[] { ERule.ShortSong }, random);
            // ShortSong, being Always, is one of the eight, and the other seven are drawn from the
            // Random ones.
            Assert.Equal(8, mode.GameData.Wheel.Distinct().Count());
            Assert.Contains(ERule.ShortSong, mode.GameData.Wheel);
            Assert.All(mode.GameData.Wheel, rule => Assert.Contains(rule, random.Append(ERule.ShortSong)));

            // The playlist has two songs with a short version or a medley and one duet.
            mode = CPlay.StartGame(2, 1, new[] { ERule.ShortSong, ERule.Blitz, ERule.Medley, ERule.GoldRush, ERule.DuetOnly }, null, "Right", "Right");
            // The two Rights choose the playlist; with it, the other four Always rules stay off
            // the wheel.
            Assert.Equal(new[] { ERule.DuetOnly }, mode.GameData.Wheel);
        }

        [Fact]
        public void NoRuleComesUpTwiceBeforeEveryRuleCameUp()
        {
            // With three rules on the wheel, each pass of three spins draws every rule once before
            // the cycle starts over.
            CPartyModeRuleRoulette mode = CPlay.StartGame(2, 1, new[] { ERule.Reverse, ERule.NoNet, ERule.Underdog });
            for (var pass = 0; pass < 3; pass++)
            {
                var drawn = new ERule[3];
                for (var i = 0; i < 3; i++)
                {
                    int index;
                    // SpinWheel is called with no duel played and gives the index it landed on.
                    mode.SpinWheel(out index);
                    drawn[i] = mode.GameData.Wheel[index];
                }
                Assert.Equal(3, drawn.Distinct().Count());
            }
        }

        [Fact]
        public void EveryPlayerSingsAboutEquallyOften()
        {
            // The sample data with more profiles than it has.
            CPlay.DataFolder = Path.Combine(Path.GetTempPath(), "RuleRouletteTests");
            foreach (string file in Directory.GetFiles(CPlay.SampleData, "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(CPlay.DataFolder, Path.GetRelativePath(CPlay.SampleData, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy, true);
            }
            // Seven profiles allow up to seven players.
            File.WriteAllLines(Path.Combine(CPlay.DataFolder, "profiles.txt"), Enumerable.Range(1, 7).Select(i => "Singer " + i));
            try
            {
                for (var players = 2; players <= 7; players++)
                for (var songs = 1; songs <= 4; songs++)
                {
                    CPartyModeRuleRoulette mode = CPlay.StartGame(players, songs, new[] { ERule.NoNet });
                    int[] counts = mode.GameData.Players.Select(player => mode.GameData.Duels.Count(duel => duel.Players.Contains(player))).ToArray();
                    // Each duel fills two seats, rounded up. For example, 5 players with 3 songs
                    // need 15 seats, so 8 duels, and one player sings a fourth time.
                    Assert.Equal((players * songs + 1) / 2, mode.GameData.Duels.Count);
                    Assert.True(counts.Max() - counts.Min() <= 1, players + " players, " + songs + " songs: " + string.Join(",", counts));
                    Assert.All(mode.GameData.Duels, duel => Assert.NotSame(duel.Players[0], duel.Players[1]));
                }
            }
            finally
            {
                // Later tests go back to the sample data.
                CPlay.DataFolder = CPlay.SampleData;
            }
        }

        [Fact]
        public void RoundsAreSungInTheModeOfTheRule()
        {
            // Under ShortSong, the song that the search "plain" finds is sung in normal mode.
            foreach ((ERule rule, string search, EGameMode gameMode) in new[]
            {
                (ERule.ShortSong, "", EGameMode.TR_GAMEMODE_SHORTSONG),
                (ERule.ShortSong, "plain", EGameMode.TR_GAMEMODE_NORMAL),
                (ERule.Blitz, "", EGameMode.TR_GAMEMODE_SHORTSONG),
                (ERule.NoNet, "", EGameMode.TR_GAMEMODE_NORMAL),
                (ERule.DuetOnly, "", EGameMode.TR_GAMEMODE_DUET)
            })
            {
                CPlay.StartGame(2, 1, new[] { rule });
                CPlay.Run("Enter", "wait 800", "Enter", "type " + search, "Enter", "Enter");
                Assert.Equal((rule, search, gameMode), (rule, search, CBase.Game.GetGameMode(0)));
            }
        }

        [Fact]
        public void SongSelectionFollowsTheRule()
        {
            // Free choice: no jokers, the cursor moves, the search finds the song.
            CPlay.StartGame(2, 1, new[] { ERule.FreeChoice });
            string print = CPlay.Run("Enter", "wait 800", "Enter", "Enter");
            // The players may be listed in either order, so Replace puts them in one order; under
            // FreeChoice both hold 0 jokers.
            Assert.Contains("Alice 0, Bob 0", print.Replace("Bob 0, Alice 0", "Alice 0, Bob 0"));
            // Without jokers, D1 does nothing, while Down moves the cursor, unlike under a random
            // song.
            Assert.Equal(print, CPlay.Run("D1"));
            Assert.NotEqual(print, CPlay.Run("Down"));
            CPlay.Run("Escape", "type kite", "Enter", "Enter");
            Assert.Equal("Blue Kite", CBase.Game.GetSong(0).Title);

            // Duets only.
            CPlay.StartGame(2, 1, new[] { ERule.DuetOnly });
            print = CPlay.Run("Enter", "wait 800", "Enter");
            Assert.Contains("Duo Nova", print);
            Assert.DoesNotContain("Copper Hill", print);
            // The party's category, Pop by genre, is opened by its name under the duet filter.
            CPlay.StartGame(2, 1, new[] { ERule.DuetOnly }, null, "Right", "Down", "Right", "Down", "Right", "Right");
            // The source lines set category, genre and index 2, which is Pop.
            Assert.Contains("Category: Pop", CPlay.Run("Enter", "wait 800", "Enter"));
            CPlay.Run("Enter");
            Assert.Equal("Two Voices", CBase.Game.GetSong(0).Title);

            // A locked category: the song selection opens in it and can't leave it, not even by a
            // search that none of its songs match.
            CPlay.StartGame(2, 1, new[] { ERule.NoNet }, null, "Right", "Down", "Right");
            // Those lines set category, genre and index 0, which is Folk.
            Assert.Contains("Category: Folk", CPlay.Run("Enter", "wait 800", "Enter", "Escape", "type o", "Enter"));
            CPlay.Run("Back", "Enter");
            Assert.Equal("Mira Vale", CBase.Game.GetSong(0).Artist);

            // A playlist.
            CPlay.StartGame(2, 1, new[] { ERule.NoNet }, null, "Right", "Right");
            // Two Rights set the playlist as the source.
            CPlay.Run("Enter", "wait 800", "Enter", "Enter");
            Assert.Contains(CBase.Game.GetSong(0).Title, new[] { "Morning Light", "Night Train", "Two Voices", "Plain Song" });

            // DoublePack adds a random song that is no duet.
            CPlay.StartGame(2, 1, new[] { ERule.DoublePack });
            CPlay.StartDuel();
            Assert.Equal(2, CBase.Game.GetNumSongs());
            Assert.False(CBase.Game.GetSong(1).IsDuet);
        }
    }
}
