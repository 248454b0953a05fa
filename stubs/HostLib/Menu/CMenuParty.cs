// Stand-in of the host's library: the bases of the party mode's screens. The name and song source
// selections have no theme file here; they show their own lines.
using System;
using System.Collections.Generic;
using System.Linq;
using VocaluxeLib.PartyModes;

namespace VocaluxeLib.Menu
{
    public abstract class CMenuParty : CMenu
    {
        protected CPartyMode _PartyMode;

        public void AssignPartyMode(CPartyMode partyMode)
        {
            _PartyMode = partyMode;
            PartyModeId = partyMode.ID;
        }
    }

    /// <summary>
    /// One line per player slot, then the profiles. Up and Down move through the profiles, Enter
    /// puts one into the first empty slot and goes on once all are filled, the Back key empties the
    /// last filled slot, Escape goes back.
    /// </summary>
    public abstract class CMenuPartyNameSelection : CMenuParty
    {
        protected int _NumPlayer;
        protected bool _Teams;
        protected bool _AllowChangePlayerNum;
        protected List<Guid>[] _TeamList = { new List<Guid>() };
        private int _Cursor;

        public abstract void Back();
        public abstract void Next();

        public override void LoadTheme(string xmlPath) { }

        public void SetPartyModeData(int numPlayer)
        {
            _NumPlayer = numPlayer;
        }

        /// <summary>
        /// Copies the lists, so the party mode's own change only when it takes them back.
        /// </summary>
        public void SetPartyModeProfiles(List<Guid>[] teamList)
        {
            _TeamList = teamList.Select(team => new List<Guid>(team)).ToArray();
            _Update();
        }

        public override void OnShow()
        {
            base.OnShow();
            _Cursor = 0;
            _Update();
        }

        public override bool HandleInput(SKeyEvent keyEvent)
        {
            List<Guid> profiles = CBase.Profiles.GetProfileIds();
            List<Guid> slots = _TeamList[0];
            switch (keyEvent.Key)
            {
                case Keys.Up:
                    _Cursor = Math.Max(0, _Cursor - 1);
                    break;
                case Keys.Down:
                    _Cursor = Math.Min(profiles.Count - 1, _Cursor + 1);
                    break;
                case Keys.Enter:
                    if (_Cursor < profiles.Count && slots.Count < _NumPlayer && !slots.Contains(profiles[_Cursor]))
                        slots.Add(profiles[_Cursor]);
                    if (slots.Count >= _NumPlayer)
                    {
                        Next();
                        return true;
                    }
                    break;
                case Keys.Back:
                    if (slots.Count > 0)
                        slots.RemoveAt(slots.Count - 1);
                    break;
                case Keys.Escape:
                    Back();
                    return true;
            }
            _Update();
            return true;
        }

        private void _Update()
        {
            List<Guid> profiles = CBase.Profiles.GetProfileIds();
            var lines = new List<string>();
            for (var i = 0; i < _NumPlayer; i++)
                lines.Add("Player " + (i + 1) + ": " + (i < _TeamList[0].Count ? CBase.Profiles.GetPlayerName(_TeamList[0][i], i) : "-"));
            lines.Add("Profiles:");
            for (var i = 0; i < profiles.Count; i++)
                lines.Add((i == _Cursor ? "> " : "  ") + CBase.Profiles.GetPlayerName(profiles[i], i));
            _ShowLines(lines);
        }
    }

    /// <summary>
    /// One line per option: the source; sorting and category for a category, the playlist for a
    /// playlist; the mode. Up and Down pick the line, Left and Right change it, Enter goes on,
    /// Escape goes back.
    /// </summary>
    public abstract class CMenuPartySongSelection : CMenuParty
    {
        private const string _Source = "Song source";
        private const string _Sorting = "Sorting";
        private const string _Category = "Category";
        private const string _Playlist = "Playlist";
        private const string _Mode = "Mode";

        public ESongSource Source;
        public ESongSorting Sorting;
        public int Category;
        public int Playlist;
        public EGameMode SongMode;
        public int NumMedleySongs;
        public EGameMode[] AllowedSongModes = new EGameMode[0];
        private int _Line;

        public abstract void Back();
        public abstract void Next();

        public override void LoadTheme(string xmlPath) { }

        protected virtual void _SetAllowedOptions() { }

        public override void OnShow()
        {
            base.OnShow();
            _SetAllowedOptions();
            _Line = 0;
            _Update();
        }

        public override bool HandleInput(SKeyEvent keyEvent)
        {
            List<string> options = _GetOptions();
            switch (keyEvent.Key)
            {
                case Keys.Up:
                    _Line = Math.Max(0, _Line - 1);
                    break;
                case Keys.Down:
                    _Line = Math.Min(options.Count - 1, _Line + 1);
                    break;
                case Keys.Left:
                case Keys.Right:
                    _Change(options[_Line], keyEvent.Key == Keys.Left ? -1 : 1);
                    break;
                case Keys.Enter:
                    Next();
                    return true;
                case Keys.Escape:
                    Back();
                    return true;
            }
            _Update();
            return true;
        }

        private List<string> _GetOptions()
        {
            var options = new List<string> { _Source };
            if (Source == ESongSource.TR_SONGSOURCE_CATEGORY)
                options.AddRange(new[] { _Sorting, _Category });
            if (Source == ESongSource.TR_SONGSOURCE_PLAYLIST)
                options.Add(_Playlist);
            options.Add(_Mode);
            return options;
        }

        /// <summary>
        /// The categories as the song selection will sort them for a category source.
        /// </summary>
        private List<string> _GetCategories()
        {
            CBase.Songs.SortSongs(Sorting, EOffOn.TR_CONFIG_ON, CBase.Config.GetIgnoreArticles(), string.Empty, EDuetOptions.All, -1);
            return CBase.Songs.GetCategoryNames();
        }

        private void _Change(string option, int direction)
        {
            switch (option)
            {
                case _Source:
                    Source = (ESongSource)_Step((int)Source, direction, Enum.GetValues(typeof(ESongSource)).Length);
                    break;
                case _Sorting:
                    Sorting = (ESongSorting)_Step((int)Sorting, direction, Enum.GetValues(typeof(ESongSorting)).Length);
                    Category = 0;
                    break;
                case _Category:
                    Category = _Step(Category, direction, _GetCategories().Count);
                    break;
                case _Playlist:
                    Playlist = _Step(Playlist, direction, CBase.Playlist.GetNames().Count);
                    break;
                case _Mode:
                    SongMode = AllowedSongModes[_Step(Array.IndexOf(AllowedSongModes, SongMode), direction, AllowedSongModes.Length)];
                    break;
            }
        }

        /// <summary>
        /// Steps through count values and wraps around at both ends.
        /// </summary>
        private static int _Step(int value, int direction, int count)
        {
            return count == 0 ? 0 : (value + direction + count) % count;
        }

        private void _Update()
        {
            List<string> options = _GetOptions();
            var lines = new List<string>();
            for (var i = 0; i < options.Count; i++)
            {
                string value;
                switch (options[i])
                {
                    case _Source:
                        value = _Translate(Source.ToString());
                        break;
                    case _Sorting:
                        value = _Translate(Sorting.ToString());
                        break;
                    case _Category:
                        List<string> categories = _GetCategories();
                        value = Category >= 0 && Category < categories.Count ? categories[Category] : "-";
                        break;
                    case _Playlist:
                        value = Playlist >= 0 && Playlist < CBase.Playlist.GetNames().Count ? CBase.Playlist.GetNames()[Playlist] : "-";
                        break;
                    default:
                        value = _Translate(SongMode.ToString());
                        break;
                }
                lines.Add((i == _Line ? "> " : "  ") + options[i] + ": " + value);
            }
            _ShowLines(lines);
        }

        private string _Translate(string key)
        {
            return CBase.Language.Translate(key, PartyModeId);
        }
    }
}
