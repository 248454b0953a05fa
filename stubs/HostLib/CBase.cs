// Stand-in of the host's library: the services that the host hands to its party modes, filled by
// the host stand-in at its start.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using VocaluxeLib.Draw;
using VocaluxeLib.Game;
using VocaluxeLib.Menu;
using VocaluxeLib.Songs;

namespace VocaluxeLib
{
    public static class CBase
    {
        public static CConfig Config = new CConfig();
        public static CGraphics Graphics = new CGraphics();
        public static CSongs Songs = new CSongs();
        public static CPlaylists Playlist = new CPlaylists();
        public static CGame Game = new CGame();
        public static CProfiles Profiles = new CProfiles();
        public static CLanguage Language = new CLanguage();
        public static CThemes Themes = new CThemes();
    }

    public class CConfig
    {
        public int MaxNumMics = 2;
        public ESongSorting SongSorting = ESongSorting.TR_CONFIG_ARTIST;
        public EOffOn IgnoreArticles = EOffOn.TR_CONFIG_OFF;
        public EOffOn Tabs = EOffOn.TR_CONFIG_ON;

        public int GetMaxNumMics()
        {
            return MaxNumMics;
        }

        public ESongSorting GetSongSorting()
        {
            return SongSorting;
        }

        public EOffOn GetIgnoreArticles()
        {
            return IgnoreArticles;
        }

        public EOffOn GetTabs()
        {
            return Tabs;
        }
    }

    public class CGraphics
    {
        private readonly Dictionary<EScreen, IMenu> _Screens = new Dictionary<EScreen, IMenu>();

        public IMenu CurrentScreen { get; private set; }

        public void AddScreen(EScreen screen, IMenu menu)
        {
            _Screens[screen] = menu;
        }

        public IMenu GetScreen(EScreen screen)
        {
            return _Screens[screen];
        }

        /// <summary>
        /// The stand-in draws nothing, so the fade ends at once.
        /// </summary>
        public void FadeTo(IMenu screen)
        {
            CurrentScreen = screen;
            screen.OnShow();
        }

        public void FadeTo(EScreen screen)
        {
            FadeTo(_Screens[screen]);
        }
    }

    public class CProfiles
    {
        private readonly List<Guid> _Ids = new List<Guid>();
        private readonly Dictionary<Guid, string> _Names = new Dictionary<Guid, string>();

        /// <summary>
        /// One player name a line.
        /// </summary>
        public void Load(string file)
        {
            foreach (string name in File.ReadAllLines(file).Select(line => line.Trim()).Where(line => line.Length > 0))
            {
                var id = Guid.NewGuid();
                _Ids.Add(id);
                _Names[id] = name;
            }
        }

        public List<Guid> GetProfileIds()
        {
            return _Ids;
        }

        public string GetPlayerName(Guid profileId, int playerNr)
        {
            string name;
            return _Names.TryGetValue(profileId, out name) ? name : string.Empty;
        }

        public CTextureRef GetAvatar(Guid profileId)
        {
            return new CTextureRef(GetPlayerName(profileId, 0));
        }
    }

    public struct SPlaylistSong
    {
        public int SongId;
    }

    public class CPlaylists
    {
        private readonly List<string> _Names = new List<string>();
        private readonly List<List<SPlaylistSong>> _Songs = new List<List<SPlaylistSong>>();

        /// <summary>
        /// One playlist a file, named after it, with one "Artist - Title" a line; an entry that
        /// names no loaded song gets the id -1.
        /// </summary>
        public void Load(string folder, CSongs songs)
        {
            foreach (string file in Directory.GetFiles(folder, "*.txt").OrderBy(file => file, StringComparer.Ordinal))
            {
                _Names.Add(Path.GetFileNameWithoutExtension(file));
                _Songs.Add(File.ReadAllLines(file).Where(line => line.Trim().Length > 0).Select(line =>
                {
                    CSong song = songs.GetSongs().FirstOrDefault(candidate => candidate.Artist + " - " + candidate.Title == line.Trim());
                    return new SPlaylistSong { SongId = song == null ? -1 : song.Id };
                }).ToList());
            }
        }

        public List<string> GetNames()
        {
            return _Names;
        }

        public int GetSongCount(int playlistId)
        {
            return playlistId >= 0 && playlistId < _Songs.Count ? _Songs[playlistId].Count : 0;
        }

        public SPlaylistSong GetSong(int playlistId, int index)
        {
            return _Songs[playlistId][index];
        }
    }

    /// <summary>
    /// The stand-in loads one party mode, so its texts serve every party mode id.
    /// </summary>
    public class CLanguage
    {
        private Dictionary<string, string> _Texts = new Dictionary<string, string>();

        /// <summary>
        /// A root element with one element a key, holding its text.
        /// </summary>
        public void Load(string file)
        {
            _Texts = XElement.Load(file).Elements().ToDictionary(element => element.Name.LocalName, element => element.Value);
        }

        public string Translate(string key, int partyModeId)
        {
            string text;
            return _Texts.TryGetValue(key, out text) ? text : key;
        }
    }

    /// <summary>
    /// The stand-in loads one party mode, so its colours serve every party mode id.
    /// </summary>
    public class CThemes
    {
        private Dictionary<string, SColorF> _Colors = new Dictionary<string, SColorF>();

        /// <summary>
        /// A root element with one element a colour name, holding "R G B A" from 0 to 1.
        /// </summary>
        public void Load(string file)
        {
            _Colors = XElement.Load(file).Elements().ToDictionary(element => element.Name.LocalName, element => ParseColor(element.Value));
        }

        public bool GetColor(string colorName, int partyModeId, out SColorF color)
        {
            return _Colors.TryGetValue(colorName, out color);
        }

        public static SColorF ParseColor(string text)
        {
            float[] values = text.Split(' ', StringSplitOptions.RemoveEmptyEntries)
                                 .Select(value => float.Parse(value, CultureInfo.InvariantCulture)).ToArray();
            return new SColorF(values[0], values[1], values[2], values[3]);
        }
    }
}
