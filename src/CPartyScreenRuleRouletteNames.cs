/*
 * Lets players pick profiles for the rule roulette with a fixed player count and no teams,
 * treating all players as a single team. OnShow hands the mode's stored profile list to the base
 * selection, and Back and Next write the selection back before moving on.
 */
using VocaluxeLib.Menu;

namespace VocaluxeLib.PartyModes.RuleRoulette
{
    public class CPartyScreenRuleRouletteNames : CMenuPartyNameSelection
    {
        /// <summary>
        /// Hides the base field with the concrete mode type; it is set in Init after base.Init.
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
            _AllowChangePlayerNum = false;
            _Teams = false;
        }

        public override void OnShow()
        {
            base.OnShow();

            SetPartyModeData(_PartyMode.GameData.NumPlayer);
            // Stored profiles beyond the player count are removed from the end before the list is
            // passed on as a single team.
            while (_PartyMode.GameData.ProfileIds.Count > _NumPlayer)
                _PartyMode.GameData.ProfileIds.RemoveAt(_PartyMode.GameData.ProfileIds.Count - 1);

            SetPartyModeProfiles(new[] { _PartyMode.GameData.ProfileIds });
        }

        public override void Back()
        {
            // The selection is written back only when exactly one team list exists.
            if (_TeamList.Length == 1)
                _PartyMode.GameData.ProfileIds = _TeamList[0];
            _PartyMode.Back();
        }

        public override void Next()
        {
            if (_TeamList.Length == 1)
                _PartyMode.GameData.ProfileIds = _TeamList[0];
            _PartyMode.Next();
        }
    }
}
