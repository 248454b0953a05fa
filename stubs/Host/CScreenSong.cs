// Stand-in of the host program's song selection: the categories, or the songs of one, as the party
// mode's options sort and filter them.
using System;
using System.Collections.Generic;
using System.Linq;
using VocaluxeLib;
using VocaluxeLib.Menu;
using VocaluxeLib.PartyModes;
using VocaluxeLib.Songs;

namespace Host
{
    public class CScreenSong : CMenu
    {
        private readonly CPartyMode _PartyMode;
        private SScreenSongOptions _Options;
        /// <summary>
        /// -1 while the categories are listed.
        /// </summary>
        private int _Category = -1;
        /// <summary>
        /// The open category's name, kept while a search or the duet filter leaves none of its songs.
        /// </summary>
        private string _CategoryName;
        private int _Cursor;

        public CScreenSong(CPartyMode partyMode)
        {
            _PartyMode = partyMode;
            PartyModeId = partyMode.ID;
        }

        protected override int _ScreenVersion
        {
            get { return 1; }
        }

        public override void OnShow()
        {
            base.OnShow();
            _Options = _PartyMode.GetScreenSongOptions();
            // Without tabs one category holds all songs, so it is open at once.
            _Category = _HasTabs() ? _Options.Selection.CategoryIndex : 0;
            _CategoryName = null;
            // The party mode counts its category among all songs under its sorting, with no search and
            // no duet filter, so it is named there before the screen's own sort.
            CBase.Songs.SortSongs(_Options.Sorting.SongSorting, _Options.Sorting.Tabs, _Options.Sorting.IgnoreArticles,
                                  string.Empty, EDuetOptions.All, -1);
            _Sort();
            _Cursor = 0;
            if (_Options.Selection.SelectNextRandomSong)
                _PickRandom();
            _Update();
        }

        public override bool HandleInput(SKeyEvent keyEvent)
        {
            if (keyEvent.KeyPressed && keyEvent.Unicode != '\0')
                _Search(_Options.Sorting.SearchString + keyEvent.Unicode);

            int count = _Category < 0 ? CBase.Songs.GetCategoryNames().Count : CBase.Songs.GetVisibleSongs().Count;
            switch (keyEvent.Key)
            {
                case Keys.Up:
                case Keys.Down:
                    // A random song can't be swapped by moving the cursor.
                    if (_Category < 0 || !_Options.Selection.RandomOnly)
                        _Cursor = Math.Max(0, Math.Min(count - 1, _Cursor + (keyEvent.Key == Keys.Up ? -1 : 1)));
                    break;
                case Keys.Enter:
                    if (_Category < 0 && count > 0)
                    {
                        _Category = _Cursor;
                        CBase.Songs.SetCategory(_Category);
                        _PartyMode.OnCategoryChange(_Category, ref _Options);
                        _Cursor = 0;
                        if (_Options.Selection.SelectNextRandomSong)
                            _PickRandom();
                    }
                    else if (_Category >= 0 && count > 0)
                    {
                        _PartyMode.SongSelected(CBase.Songs.GetVisibleSongs()[_Cursor].Id);
                        return true;
                    }
                    break;
                case Keys.Escape:
                    if (_Category >= 0 && _HasTabs() && _Options.Selection.CategoryChangeAllowed)
                    {
                        _Cursor = Math.Min(_Category, CBase.Songs.GetCategoryNames().Count - 1);
                        _Category = -1;
                        CBase.Songs.SetCategory(-1);
                        _PartyMode.OnCategoryChange(-1, ref _Options);
                    }
                    break;
                case Keys.Back:
                    if (_Options.Sorting.SearchString.Length > 0)
                        _Search(_Options.Sorting.SearchString.Substring(0, _Options.Sorting.SearchString.Length - 1));
                    break;
                case Keys.D1:
                case Keys.D2:
                    int team = keyEvent.Key == Keys.D1 ? 0 : 1;
                    int[] jokers = _Options.Selection.NumJokers;
                    if (_Category >= 0 && jokers != null && team < jokers.Length && jokers[team] > 0)
                    {
                        _PartyMode.JokerUsed(team);
                        _Options = _PartyMode.GetScreenSongOptions();
                        _PickRandom();
                    }
                    break;
            }
            _Update();
            return true;
        }

        private bool _HasTabs()
        {
            return _Options.Sorting.Tabs == EOffOn.TR_CONFIG_ON && _Options.Sorting.SongSorting != ESongSorting.TR_CONFIG_NONE;
        }

        /// <summary>
        /// Sorts by the options. The search or the duet filter may drop categories before the open one,
        /// so it is found again by its name; where none of its songs are left, an index past the list
        /// shows it without songs.
        /// </summary>
        private void _Sort()
        {
            List<string> categories = CBase.Songs.GetCategoryNames();
            if (_Category >= 0 && _Category < categories.Count)
                _CategoryName = categories[_Category];
            CBase.Songs.SortSongs(_Options.Sorting.SongSorting, _Options.Sorting.Tabs, _Options.Sorting.IgnoreArticles,
                                  _Options.Sorting.SearchString ?? string.Empty, _Options.Sorting.DuetOptions, _Options.Sorting.FilterPlaylistId);
            categories = CBase.Songs.GetCategoryNames();
            if (_Category >= 0)
                _Category = categories.Contains(_CategoryName) ? categories.IndexOf(_CategoryName) : categories.Count;
            CBase.Songs.SetCategory(_Category);
        }

        private void _Search(string searchString)
        {
            _PartyMode.SetSearchString(searchString, searchString.Length > 0);
            _Options = _PartyMode.GetScreenSongOptions();
            _Sort();
            _Cursor = 0;
            if (_Category >= 0 && _Options.Selection.RandomOnly)
                _PickRandom();
        }

        /// <summary>
        /// Picks a song of the open category, one not sung in this party where there is one.
        /// </summary>
        private void _PickRandom()
        {
            List<CSong> songs = CBase.Songs.GetVisibleSongs();
            List<CSong> pool = songs.Where(song => !CBase.Songs.IsSongSung(song.Id)).ToList();
            if (pool.Count == 0)
                pool = songs;
            if (pool.Count == 0)
                return;
            _Cursor = songs.IndexOf(pool[CBase.Game.GetRandom(pool.Count)]);
            _PartyMode.OnSongChange(_Cursor, ref _Options);
        }

        private void _Update()
        {
            var lines = new List<string>();
            string[] names = _Options.Selection.TeamNames ?? new string[0];
            int[] jokers = _Options.Selection.NumJokers ?? new int[0];
            lines.Add("Jokers: " + string.Join(", ", names.Select((name, i) => name + " " + (i < jokers.Length ? jokers[i] : 0))));
            lines.Add("Search: " + _Options.Sorting.SearchString);
            List<string> entries;
            if (_Category < 0)
            {
                lines.Add("Categories:");
                entries = CBase.Songs.GetCategoryNames();
            }
            else
            {
                List<string> categories = CBase.Songs.GetCategoryNames();
                lines.Add("Category: " + (_Category < categories.Count ? categories[_Category] : _CategoryName ?? "-") +
                          (_Options.Selection.RandomOnly ? " (random song)" : string.Empty));
                entries = CBase.Songs.GetVisibleSongs().Select(song => song.Artist + " - " + song.Title).ToList();
            }
            for (var i = 0; i < entries.Count; i++)
                lines.Add((i == _Cursor ? "> " : "  ") + entries[i]);
            _ShowLines(lines);
        }
    }
}
