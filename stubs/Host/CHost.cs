// Stand-in of the host program: loads the sample data and the party mode, then feeds the current
// screen one input line at a time from standard input and prints it after each line.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using VocaluxeLib;
using VocaluxeLib.Menu;
using VocaluxeLib.Game;
using VocaluxeLib.PartyModes;
using VocaluxeLib.Songs;

namespace Host
{
    public static class CHost
    {
        /// <summary>
        /// Where the mouse stands, since a right click comes where the last click went.
        /// </summary>
        private static SMouseEvent _Mouse;

        public static void Main(string[] args)
        {
            Start(args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "data"));
            Console.WriteLine(Print());
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                bool goOn = HandleLine(line);
                Console.WriteLine("> " + line);
                Console.WriteLine(Print());
                if (!goOn)
                    break;
            }
        }

        /// <summary>
        /// Loads the data folder into CBase and the party mode as the host does, and shows its start
        /// screen. Every call starts afresh.
        /// </summary>
        public static CPartyMode Start(string dataFolder)
        {
            // The party mode's constructor reads the config, so the services come first.
            CBase.Config = new CConfig();
            CBase.Graphics = new CGraphics();
            CBase.Songs = new CSongs();
            CBase.Playlist = new CPlaylists();
            CBase.Game = new CGame();
            CBase.Profiles = new CProfiles();
            CBase.Language = new CLanguage();
            CBase.Themes = new CThemes();
            CBase.Songs.Load(Path.Combine(dataFolder, "songs"));
            CBase.Playlist.Load(Path.Combine(dataFolder, "playlists"), CBase.Songs);
            CBase.Profiles.Load(Path.Combine(dataFolder, "profiles.txt"));

            Assembly assembly = Assembly.Load("RuleRoulette");
            string folder = Path.GetDirectoryName(assembly.Location);
            var partyMode = (CPartyMode)Activator.CreateInstance(assembly.GetTypes().Single(type => type.IsSubclassOf(typeof(CPartyMode))), 0);
            foreach (Type type in assembly.GetTypes().Where(type => type.IsSubclassOf(typeof(CMenuParty)) && !type.IsAbstract))
            {
                var screen = (CMenuParty)Activator.CreateInstance(type);
                screen.AssignPartyMode(partyMode);
                partyMode.AddScreen(screen, type.Name);
            }
            CBase.Language.Load(Path.Combine(folder, "Languages", "en.xml"));
            CBase.Themes.Load(Path.Combine(folder, "Themes", "Default", "Default.xml"));
            partyMode.LoadTheme(Path.Combine(folder, "Themes", "Default", "Screens"));
            partyMode.Init();

            var end = new CScreenEnd();
            CBase.Graphics.AddScreen(EScreen.Song, new CScreenSong(partyMode));
            CBase.Graphics.AddScreen(EScreen.Sing, new CScreenSing(partyMode));
            CBase.Graphics.AddScreen(EScreen.Party, end);
            CBase.Graphics.AddScreen(EScreen.Songs, end);
            CBase.Graphics.FadeTo(partyMode.GetStartScreen());
            return partyMode;
        }

        /// <summary>
        /// Feeds one input line to the current screen, then updates it. False once the party mode
        /// has handed control back.
        /// </summary>
        public static bool HandleLine(string line)
        {
            string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 3 && words[0] == "click")
            {
                _Mouse = new SMouseEvent { X = int.Parse(words[1]), Y = int.Parse(words[2]) };
                CBase.Graphics.CurrentScreen.HandleMouse(_Mouse);
                CBase.Graphics.CurrentScreen.HandleMouse(new SMouseEvent { X = _Mouse.X, Y = _Mouse.Y, LB = true });
            }
            else if (words.Length == 1 && words[0] == "rclick")
                CBase.Graphics.CurrentScreen.HandleMouse(new SMouseEvent { X = _Mouse.X, Y = _Mouse.Y, RB = true });
            else if (words.Length == 2 && words[0] == "wait")
            {
                Stopwatch timer = Stopwatch.StartNew();
                while (timer.ElapsedMilliseconds < int.Parse(words[1]))
                {
                    CBase.Graphics.CurrentScreen.UpdateGame();
                    Thread.Sleep(20);
                }
            }
            else if (words.Length > 0 && words[0] == "type")
            {
                // The screen may change on the way, so each character goes to the current one.
                foreach (char character in line.Trim().Substring(4).TrimStart())
                    CBase.Graphics.CurrentScreen.HandleInput(new SKeyEvent { KeyPressed = true, Unicode = character });
            }
            else if (words.Length == 1 && Enum.GetNames(typeof(Keys)).Contains(words[0]))
                CBase.Graphics.CurrentScreen.HandleInput(new SKeyEvent { Key = Enum.Parse<Keys>(words[0]) });
            else if (words.Length > 0)
                Console.Error.WriteLine("Unknown input: " + line);

            CBase.Graphics.CurrentScreen.UpdateGame();
            return !(CBase.Graphics.CurrentScreen is CScreenEnd);
        }

        /// <summary>
        /// The screen's class name, then its visible texts, buttons (the selected one with a star)
        /// and select slides, translated, top to bottom; those with the same Y share a line.
        /// </summary>
        public static string Print()
        {
            var screen = (CMenu)CBase.Graphics.CurrentScreen;
            var items = new List<(float Y, float X, string Text)>();
            foreach (object element in screen.Elements)
            {
                switch (element)
                {
                    case CText text when text.Visible && text.Text.Length > 0:
                        items.Add((text.Y, text.X, _Translate(text.Text, screen)));
                        break;
                    case CButton button when button.Visible:
                        items.Add((button.Rect.Y, button.Rect.X, (button.Selected ? "*" : "") + "[" + _Translate(button.Text.Text, screen) + "]"));
                        break;
                    case CSelectSlide slide when slide.Visible && slide.Selection >= 0 && slide.Selection < slide.Values.Count:
                        items.Add((slide.Rect.Y, slide.Rect.X, (slide.Selected ? "*" : "") + "< " + _Translate(slide.Values[slide.Selection], screen) + " >"));
                        break;
                }
            }
            var output = new StringBuilder(screen.GetType().Name);
            foreach (IGrouping<int, (float Y, float X, string Text)> line in items.GroupBy(item => (int)Math.Round(item.Y)).OrderBy(line => line.Key))
                output.Append('\n').Append(string.Join("   ", line.OrderBy(item => item.X).Select(item => item.Text)));
            return output.ToString();
        }

        private static string _Translate(string key, CMenu screen)
        {
            return CBase.Language.Translate(key, screen.PartyModeId);
        }
    }
}
