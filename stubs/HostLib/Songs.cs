// Stand-in of the host's library: songs read from UltraStar text files, and their sorting into
// categories as the song selection shows them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace VocaluxeLib.Songs
{
    public class CSongNote
    {
        public bool IsGoldenNote;
    }

    public class CSongLine
    {
        public readonly List<CSongNote> Notes = new List<CSongNote>();
    }

    public class CVoice
    {
        public readonly List<CSongLine> Lines = new List<CSongLine>();
    }

    public class CNotes
    {
        public readonly List<CVoice> Voices = new List<CVoice>();
    }

    public class CSong
    {
        public int Id;
        public string Title = string.Empty;
        public string Artist = string.Empty;
        public string Genre = string.Empty;
        public bool IsDuet;
        public readonly CNotes Notes = new CNotes();

        /// <summary>
        /// A medley section also serves as the short version of the song.
        /// </summary>
        private bool _HasMedley;

        public bool IsGameModeAvailable(EGameMode gameMode)
        {
            switch (gameMode)
            {
                case EGameMode.TR_GAMEMODE_DUET:
                    return IsDuet;
                case EGameMode.TR_GAMEMODE_MEDLEY:
                case EGameMode.TR_GAMEMODE_SHORTSONG:
                    return _HasMedley;
                default:
                    return true;
            }
        }

        public static CSong Load(string path, int id)
        {
            var song = new CSong { Id = id };
            bool medleyStart = false;
            bool medleyEnd = false;
            CVoice voice = null;
            CSongLine line = null;
            foreach (string fileLine in File.ReadAllLines(path))
            {
                string text = fileLine.Trim();
                if (text == "E")
                    break;
                if (text.StartsWith("#") && text.Contains(':'))
                {
                    string value = text.Substring(text.IndexOf(':') + 1).Trim();
                    switch (text.Substring(1, text.IndexOf(':') - 1).ToUpperInvariant())
                    {
                        case "TITLE":
                            song.Title = value;
                            break;
                        case "ARTIST":
                            song.Artist = value;
                            break;
                        case "GENRE":
                            song.Genre = value;
                            break;
                        // Only whether the medley tags are present is kept, not the beats they
                        // give, which the library's song stores for its medley section; so here
                        // any file with both tags counts as having a medley, whatever its beats.
                        case "MEDLEYSTARTBEAT":
                            medleyStart = true;
                            break;
                        case "MEDLEYENDBEAT":
                            medleyEnd = true;
                            break;
                    }
                }
                else if (text.StartsWith("P"))
                {
                    voice = new CVoice();
                    song.Notes.Voices.Add(voice);
                    line = null;
                }
                else if (text.StartsWith("-"))
                    line = null;
                else if (text.Length > 0 && ":*F".Contains(text[0]))
                {
                    // Songs of one voice have no P line before their notes.
                    if (voice == null)
                    {
                        voice = new CVoice();
                        song.Notes.Voices.Add(voice);
                    }
                    if (line == null)
                    {
                        line = new CSongLine();
                        voice.Lines.Add(line);
                    }
                    // A note keeps only whether it is golden; the beat, length, tone and lyric
                    // that the library's note holds are not read here. A line starting with F
                    // therefore counts as a plain note that is not golden.
                    line.Notes.Add(new CSongNote { IsGoldenNote = text[0] == '*' });
                }
            }
            song.IsDuet = song.Notes.Voices.Count > 1;
            song._HasMedley = medleyStart && medleyEnd;
            return song;
        }
    }

    public class CSongs
    {
        private readonly List<CSong> _Songs = new List<CSong>();
        private readonly HashSet<int> _SungSongs = new HashSet<int>();
        private readonly List<string> _CategoryNames = new List<string>();
        private readonly List<List<CSong>> _Categories = new List<List<CSong>>();
        private int _Category = -1;

        /// <summary>
        /// Reads every song file of the folder; ids follow the file names' order.
        /// </summary>
        public void Load(string folder)
        {
            // Only .txt files lying directly in the folder are read, not those in subfolders as
            // the library's loader finds them. The ordinal order of the paths fixes each song's
            // id, starting at 0.
            foreach (string file in Directory.GetFiles(folder, "*.txt").OrderBy(file => file, StringComparer.Ordinal))
                _Songs.Add(CSong.Load(file, _Songs.Count));
        }

        public List<CSong> GetSongs()
        {
            return _Songs;
        }

        public CSong GetSongById(int id)
        {
            return id >= 0 && id < _Songs.Count ? _Songs[id] : null;
        }

        /// <summary>
        /// Filters and sorts the songs into categories and leaves any category. Articles count as
        /// they stand in the stand-in, so ignoreArticles changes nothing.
        /// </summary>
        public void SortSongs(ESongSorting sorting, EOffOn tabs, EOffOn ignoreArticles, string searchString,
                              EDuetOptions duetOptions, int playlistId)
        {
            var playlist = new HashSet<int>();
            for (int i = 0; playlistId >= 0 && i < CBase.Playlist.GetSongCount(playlistId); i++)
                playlist.Add(CBase.Playlist.GetSong(playlistId, i).SongId);

            Func<CSong, string> field = song => sorting == ESongSorting.TR_CONFIG_GENRE ? song.Genre
                                                : sorting == ESongSorting.TR_CONFIG_ARTIST ? song.Artist : string.Empty;
            List<CSong> songs = _Songs.Where(song => (string.IsNullOrEmpty(searchString) ||
                                                      (song.Artist + " " + song.Title).Contains(searchString, StringComparison.OrdinalIgnoreCase)) &&
                                                     (duetOptions == EDuetOptions.All || song.IsDuet) &&
                                                     (playlistId < 0 || playlist.Contains(song.Id)))
                                      .OrderBy(field, StringComparer.OrdinalIgnoreCase).ThenBy(song => song.Title).ToList();

            _CategoryNames.Clear();
            _Categories.Clear();
            _Category = -1;
            if (tabs == EOffOn.TR_CONFIG_ON && sorting != ESongSorting.TR_CONFIG_NONE)
            {
                foreach (IGrouping<string, CSong> group in songs.GroupBy(field, StringComparer.OrdinalIgnoreCase))
                {
                    _CategoryNames.Add(group.Key);
                    _Categories.Add(group.ToList());
                }
            }
            else
            {
                _CategoryNames.Add("All songs");
                _Categories.Add(songs);
            }
        }

        public List<string> GetCategoryNames()
        {
            return _CategoryNames;
        }

        public void SetCategory(int categoryIndex)
        {
            _Category = categoryIndex;
        }

        public List<CSong> GetVisibleSongs()
        {
            return _Category >= 0 && _Category < _Categories.Count ? _Categories[_Category] : new List<CSong>();
        }

        /// <summary>
        /// The party mode passes -1 for all songs, and the stand-in keeps no other marks.
        /// </summary>
        public void ResetSongSung(int categoryIndex)
        {
            _SungSongs.Clear();
        }

        public void AddPartySongSung(int songId)
        {
            _SungSongs.Add(songId);
        }

        public bool IsSongSung(int songId)
        {
            return _SungSongs.Contains(songId);
        }
    }
}
