/*
 * Song selection step of the rule roulette party mode. OnShow copies song source, sorting,
 * category, playlist, game mode and medley count from the party mode's GameData into the base
 * screen before base.OnShow runs. _SaveConfig writes those values back whenever the user leaves by
 * Back or Next, so the choices persist between visits.
 */
using VocaluxeLib.Menu;

namespace VocaluxeLib.PartyModes.RuleRoulette
{
    class CPartyScreenRuleRouletteSongs : CMenuPartySongSelection
    {
        /// <summary>
        /// Shadows the base field with the concrete party mode type. It is set in Init, which must
        /// run before OnShow, Back or Next use it.
        /// </summary>
        private new CPartyModeRuleRoulette _PartyMode;

        protected override int _ScreenVersion
        {
            get { return 1; }
        }

        public override void Init()
        {
            base.Init();
            _PartyMode = (CPartyModeRuleRoulette)base._PartyMode;
        }

        public override void OnShow()
        {
            Source = _PartyMode.GameData.SongSource;
            Sorting = _PartyMode.GameData.Sorting;
            Category = _PartyMode.GameData.CategoryIndex;
            Playlist = _PartyMode.GameData.PlaylistId;
            SongMode = _PartyMode.GameData.GameMode;
            NumMedleySongs = _PartyMode.GameData.NumMedleySongs;
            base.OnShow();
        }

        public override void Back()
        {
            _SaveConfig();
            _PartyMode.Back();
        }

        public override void Next()
        {
            _SaveConfig();
            _PartyMode.Next();
        }

        public override bool UpdateGame()
        {
            return true;
        }

        protected override void _SetAllowedOptions()
        {
            base._SetAllowedOptions();
            // Limits the game mode choice to normal and duet, replacing whatever the base allowed.
            AllowedSongModes = new[] { EGameMode.TR_GAMEMODE_NORMAL, EGameMode.TR_GAMEMODE_DUET };
        }

        private void _SaveConfig()
        {
            _PartyMode.GameData.SongSource = Source;
            _PartyMode.GameData.Sorting = Sorting;
            _PartyMode.GameData.CategoryIndex = Category;
            _PartyMode.GameData.PlaylistId = Playlist;
            _PartyMode.GameData.GameMode = SongMode;
            _PartyMode.GameData.NumMedleySongs = NumMedleySongs;
        }
    }
}
