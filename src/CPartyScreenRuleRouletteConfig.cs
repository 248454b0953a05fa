/*
 * Mirrors five GameData settings in select slides: on show each numeric slide is rebuilt with one
 * entry per number from its minimum to its maximum, and the manual-rules slide with off and on.
 * _SaveConfig turns the selection indexes back into values by adding the same minimums. Enter or a
 * left click on the current selection acts only when the next or back button is selected. Back,
 * Escape, a right click and the back button all save before calling the party mode's Back, and the
 * next button saves before Next.
 */
using VocaluxeLib.Menu;

namespace VocaluxeLib.PartyModes.RuleRoulette
{
    /// <summary>
    /// Start screen: players, songs per player, jokers, manual rules and rules on the wheel, filled
    /// from GameData on show and written back before the screen moves on.
    /// </summary>
    public class CPartyScreenRuleRouletteConfig : CPartyScreenRuleRoulette
    {
        /// <summary>
        /// Each name is listed in Init and then used as a key into _SelectSlides or _Buttons, so
        /// these constants keep the two places matched.
        /// </summary>
        private const string _TextNumPlayer = "TextNumPlayer";
        private const string _TextSongsPerPlayer = "TextSongsPerPlayer";
        private const string _TextNumJokers = "TextNumJokers";
        private const string _TextManualRules = "TextManualRules";
        private const string _TextNumRulesOnWheel = "TextNumRulesOnWheel";

        private const string _SelectSlideNumPlayer = "SelectSlideNumPlayer";
        private const string _SelectSlideSongsPerPlayer = "SelectSlideSongsPerPlayer";
        private const string _SelectSlideNumJokers = "SelectSlideNumJokers";
        private const string _SelectSlideManualRules = "SelectSlideManualRules";
        private const string _SelectSlideNumRulesOnWheel = "SelectSlideNumRulesOnWheel";

        private const string _ButtonNext = "ButtonNext";
        private const string _ButtonBack = "ButtonBack";

        protected override int _ScreenVersion
        {
            get { return 1; }
        }

        public override void Init()
        {
            base.Init();
            _ThemeTexts = new[] { _TextNumPlayer, _TextSongsPerPlayer, _TextNumJokers, _TextManualRules, _TextNumRulesOnWheel };
            _ThemeSelectSlides = new[] { _SelectSlideNumPlayer, _SelectSlideSongsPerPlayer, _SelectSlideNumJokers,
                                         _SelectSlideManualRules, _SelectSlideNumRulesOnWheel };
            _ThemeButtons = new[] { _ButtonNext, _ButtonBack };
        }

        public override void OnShow()
        {
            base.OnShow();

            _FillSlide(_SelectSlideNumPlayer, _PartyMode.MinPlayers, _PartyMode.MaxPlayers, _PartyMode.GameData.NumPlayer);
            // Songs per player start at 1 and jokers at 0; _SaveConfig adds these same minimums
            // back, so a changed minimum must change there too.
            _FillSlide(_SelectSlideSongsPerPlayer, 1, CPartyModeRuleRoulette.MaxSongsPerPlayer, _PartyMode.GameData.SongsPerPlayer);
            _FillSlide(_SelectSlideNumJokers, 0, CPartyModeRuleRoulette.MaxJokers, _PartyMode.GameData.NumJokers);
            _FillSlide(_SelectSlideNumRulesOnWheel, CPartyModeRuleRoulette.MinRulesOnWheel, CPartyModeRuleRoulette.MaxRulesOnWheel,
                       _PartyMode.GameData.NumRulesOnWheel);

            CSelectSlide manualRules = _SelectSlides[_SelectSlideManualRules];
            manualRules.Values.Clear();
            // Translation keys, not display text; off comes first, so the selection is 1 for on.
            manualRules.Values.AddRange(new[] { "TR_CONFIG_OFF", "TR_CONFIG_ON" });
            manualRules.Selection = _PartyMode.GameData.ManualRules ? 1 : 0;
        }

        public override bool UpdateGame()
        {
            return true;
        }

        public override bool HandleInput(SKeyEvent keyEvent)
        {
            base.HandleInput(keyEvent);

            if (!keyEvent.KeyPressed)
            {
                switch (keyEvent.Key)
                {
                    case Keys.Back:
                    case Keys.Escape:
                        _Back();
                        break;
                    case Keys.Enter:
                        _OnSelect();
                        break;
                }
            }
            return true;
        }

        public override bool HandleMouse(SMouseEvent mouseEvent)
        {
            base.HandleMouse(mouseEvent);

            if (mouseEvent.LB && _IsMouseOverCurSelection(mouseEvent))
                _OnSelect();
            if (mouseEvent.RB)
                _Back();

            return true;
        }

        private void _OnSelect()
        {
            // With a slide selected neither branch runs, so Enter does nothing.
            if (_Buttons[_ButtonNext].Selected)
            {
                // Saving first lets the party mode's next step read the chosen values from
                // GameData.
                _SaveConfig();
                _PartyMode.Next();
            }
            if (_Buttons[_ButtonBack].Selected)
                _Back();
        }

        private void _Back()
        {
            // Going back also saves, and since OnShow refills the slides from GameData, the edits
            // appear again when this screen is shown anew.
            _SaveConfig();
            _PartyMode.Back();
        }

        /// <summary>
        /// One value per number from min to max, so the selection is the value less min.
        /// </summary>
        private void _FillSlide(string slideName, int min, int max, int value)
        {
            CSelectSlide slide = _SelectSlides[slideName];
            slide.Values.Clear();
            // For min 2, max 4 and value 3 the values are "2", "3", "4" and the selection is 1.
            for (int i = min; i <= max; i++)
                slide.Values.Add(i.ToString());
            slide.Selection = value - min;
        }

        private void _SaveConfig()
        {
            // Each setting is its slide's minimum plus the selection: with MinPlayers 2 and
            // selection 1, NumPlayer becomes 3.
            _PartyMode.GameData.NumPlayer = _PartyMode.MinPlayers + _SelectSlides[_SelectSlideNumPlayer].Selection;
            _PartyMode.GameData.SongsPerPlayer = 1 + _SelectSlides[_SelectSlideSongsPerPlayer].Selection;
            _PartyMode.GameData.NumJokers = _SelectSlides[_SelectSlideNumJokers].Selection;
            // Index 1 is "TR_CONFIG_ON", the second value added in OnShow.
            _PartyMode.GameData.ManualRules = _SelectSlides[_SelectSlideManualRules].Selection == 1;
            _PartyMode.GameData.NumRulesOnWheel = CPartyModeRuleRoulette.MinRulesOnWheel + _SelectSlides[_SelectSlideNumRulesOnWheel].Selection;
        }
    }
}
