// Stand-in of the host's library: the base of a party mode and the options that it hands to the
// host's song selection.
using System.Collections.Generic;
using VocaluxeLib.Menu;

namespace VocaluxeLib.PartyModes
{
    public struct SSelectionOptions
    {
        public bool RandomOnly;
        public bool PartyMode;
        public bool CategoryChangeAllowed;
        public bool SelectNextRandomSong;
        public int[] NumJokers;
        public string[] TeamNames;
        public int SongIndex;
        public int CategoryIndex;
    }

    public struct SSortingOptions
    {
        public string SearchString;
        public bool SearchActive;
        public EDuetOptions DuetOptions;
        public int FilterPlaylistId;
        public EOffOn IgnoreArticles;
        public ESongSorting SongSorting;
        public EOffOn Tabs;
    }

    public struct SScreenSongOptions
    {
        public SSelectionOptions Selection;
        public SSortingOptions Sorting;
    }

    public abstract class CPartyMode
    {
        protected SScreenSongOptions _ScreenSongOptions;
        protected readonly Dictionary<string, CMenuParty> _Screens = new Dictionary<string, CMenuParty>();

        protected CPartyMode(int id)
        {
            ID = id;
        }

        public int ID { get; private set; }

        public abstract int MinMics { get; }
        public abstract int MaxMics { get; }
        public abstract int MinPlayers { get; }
        public abstract int MaxPlayers { get; }
        public abstract int MinTeams { get; }
        public abstract int MaxTeams { get; }
        public abstract int MinPlayersPerTeam { get; }
        public abstract int MaxPlayersPerTeam { get; }

        public void AddScreen(CMenuParty screen, string name)
        {
            _Screens[name] = screen;
        }

        /// <summary>
        /// Each screen's Init names its theme elements, so it runs before the theme is read.
        /// </summary>
        public void LoadTheme(string xmlPath)
        {
            foreach (CMenuParty screen in _Screens.Values)
            {
                screen.Init();
                screen.LoadTheme(xmlPath);
            }
        }

        public virtual bool Init()
        {
            return true;
        }

        public virtual void SetDefaults() { }

        public abstract void UpdateGame();
        public abstract IMenu GetStartScreen();
        public abstract SScreenSongOptions GetScreenSongOptions();
        public abstract void OnSongChange(int songIndex, ref SScreenSongOptions screenSongOptions);
        public abstract void OnCategoryChange(int categoryIndex, ref SScreenSongOptions screenSongOptions);
        public abstract void SetSearchString(string searchString, bool visible);
        public abstract void JokerUsed(int teamNr);
        public abstract void SongSelected(int songId);
        public abstract void LeavingHighscore();
    }
}
