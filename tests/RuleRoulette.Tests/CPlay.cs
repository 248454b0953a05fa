using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Host;
using VocaluxeLib;
using VocaluxeLib.PartyModes.RuleRoulette;
using Xunit;

// The host's services are static, so one test runs at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RuleRoulette.Tests
{
    /// <summary>
    /// Plays the party through the host stand-in with the lines that a player would type.
    /// </summary>
    internal static class CPlay
    {
        public static readonly string SampleData = Path.Combine(AppContext.BaseDirectory, "data");
        public static string DataFolder = SampleData;

        public static CPartyModeRuleRoulette Start()
        {
            var mode = (CPartyModeRuleRoulette)CHost.Start(DataFolder);
            CBase.Game.Seed(7);
            return mode;
        }

        public static string Run(params string[] lines)
        {
            foreach (string line in lines)
                CHost.HandleLine(line);
            return CHost.Print();
        }

        /// <summary>
        /// From the start: players and songs per player, rules by hand (the given ones Always or
        /// Random, the others Never), the song source's lines, then the first profiles.
        /// </summary>
        public static CPartyModeRuleRoulette StartGame(int players, int songsPerPlayer, ERule[] always, ERule[] random = null,
                                                       params string[] songSource)
        {
            CPartyModeRuleRoulette mode = Start();
            var lines = new List<string>();
            lines.AddRange(_Steps(players - 4));
            lines.Add("Down");
            lines.AddRange(_Steps(songsPerPlayer - 3));
            lines.AddRange(new[] { "Down", "Down", "Right", "Down", "Down", "Enter" });
            foreach (ERule rule in Enum.GetValues<ERule>())
            {
                if (always.Contains(rule))
                    lines.Add("Right");
                else if (random == null || !random.Contains(rule))
                    lines.Add("Left");
                lines.Add("Down");
            }
            lines.Add("Enter");
            lines.AddRange(songSource);
            lines.Add("Enter");
            for (var i = 0; i < players; i++)
                lines.AddRange(i == 0 ? new[] { "Enter" } : new[] { "Down", "Enter" });
            Run(lines.ToArray());
            return mode;
        }

        /// <summary>
        /// Spins a wheel of one rule and starts the duel; on the song selection opens the first
        /// category and sings the song under the cursor.
        /// </summary>
        public static void StartDuel()
        {
            Run("Enter", "wait 800", "Enter");
            while (CBase.Graphics.CurrentScreen is CScreenSong)
                Run("Enter");
        }

        /// <summary>
        /// A whole duel, with the points of each round as the singing screen takes them.
        /// </summary>
        public static void Duel(params string[] rounds)
        {
            StartDuel();
            foreach (string round in rounds)
                Run("type " + round, "Enter");
        }

        private static IEnumerable<string> _Steps(int count)
        {
            return Enumerable.Repeat(count < 0 ? "Left" : "Right", Math.Abs(count));
        }
    }
}
