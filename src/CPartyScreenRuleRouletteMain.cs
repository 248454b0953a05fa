/*
 * Drives the rule roulette's main screen: a wheel of rule cards placed on an ellipse, a ranking
 * table, and a centre area. The centre shows the current duel, its rule, the last result or the
 * champion. OnShow rebuilds every element from _PartyMode.GameData. The next-round button either
 * spins the wheel through _PartyMode.SpinWheel or starts the chosen duel through _PartyMode.Next.
 * A spin is precomputed as a list of step times, which UpdateGame checks every frame until the
 * highlight lands on the target card. While the exit popup is open, back and select only answer
 * the popup; during a spin both are ignored.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using VocaluxeLib.Menu;

namespace VocaluxeLib.PartyModes.RuleRoulette
{
    public class CPartyScreenRuleRouletteMain : CPartyScreenRuleRoulette
    {
        private const string _TextPopupReallyExit = "TextPopupReallyExit";
        private const string _TextDuel = "TextDuel";
        private const string _TextRowPos = "TextRowPos";
        private const string _TextRowName = "TextRowName";
        private const string _TextRowPoints = "TextRowPoints";
        private const string _TextCardName = "TextCardName";
        private const string _TextCardNameResult = "TextCardNameResult";
        private const string _TextName1 = "TextName1";
        private const string _TextName2 = "TextName2";
        private const string _TextVersus = "TextVersus";
        private const string _TextRuleTitle = "TextRuleTitle";
        private const string _TextRuleDescription = "TextRuleDescription";
        private const string _TextRuleInfo = "TextRuleInfo";
        private const string _TextLastResult = "TextLastResult";
        private const string _TextChampionLabel = "TextChampionLabel";
        private const string _TextChampion = "TextChampion";

        private const string _ButtonNextRound = "ButtonNextRound";
        private const string _ButtonBack = "ButtonBack";
        private const string _ButtonExit = "ButtonExit";
        private const string _ButtonPopupYes = "ButtonPopupYes";
        private const string _ButtonPopupNo = "ButtonPopupNo";

        private const string _StaticPopupBG = "StaticPopupBG";
        private const string _StaticRowHighlight = "StaticRowHighlight";
        private const string _StaticRowAvatar = "StaticRowAvatar";
        private const string _StaticCardBox = "StaticCardBox";
        private const string _StaticCardActive = "StaticCardActive";
        private const string _StaticAvatar1 = "StaticAvatar1";
        private const string _StaticAvatar2 = "StaticAvatar2";

        private const string _ParticleEffectChampion = "ParticleEffectChampion";

        /// <summary>
        /// Centre and radii of the ellipse the wheel cards sit on, in screen units.
        /// </summary>
        private const float _WheelCenterX = 1240f;
        private const float _WheelCenterY = 530f;
        private const float _WheelRadiusX = 545f;
        private const float _WheelRadiusY = 320f;
        /// <summary>
        /// Margin added on each side of a card's box to form its active frame.
        /// </summary>
        private const float _ActiveBorder = 4f;
        /// <summary>
        /// Alpha factor for cards whose rule was already used in the current cycle.
        /// </summary>
        private const float _UsedAlpha = 0.35f;
        private const float _FirstRowY = 255f;
        private const float _RowStep = 52f;
        /// <summary>
        /// Length in milliseconds of the pop-in animation of the result and champion texts.
        /// </summary>
        private const float _PopDuration = 700f;
        /// <summary>
        /// Full turns the highlight makes before it steps on to the target card.
        /// </summary>
        private const int _SpinRounds = 3;
        /// <summary>
        /// Bounds of the delay in milliseconds between two highlight steps during a spin.
        /// </summary>
        private const float _SpinMinStep = 50f;
        private const float _SpinMaxStep = 420f;

        /// <summary>
        /// Theme colour names for the names in the first three rows; used only after the first
        /// duel.
        /// </summary>
        private readonly string[] _RankColors = new string[] { "Top1Color", "Top2Color", "Top3Color" };

        private bool _ExitPopupVisible;
        private List<CWheelCard> _Cards;
        private List<CTableRow> _Rows;

        /// <summary>
        /// _AnimTimer times the pop animations and restarts on each OnShow and at the end of a
        /// spin; _SpinTimer times only the spin.
        /// </summary>
        private readonly Stopwatch _AnimTimer = new Stopwatch();
        private readonly Stopwatch _SpinTimer = new Stopwatch();
        /// <summary>
        /// Cumulative times in milliseconds at which each spin step happens.
        /// </summary>
        private List<float> _SpinSteps;
        /// <summary>
        /// Wheel index of the card chosen by the spin, -1 while no rule is chosen.
        /// </summary>
        private int _SpinTarget = -1;
        private bool _Spinning;

        /// <summary>
        /// Duel count seen at the last show; starting at -1 lets the first show after a played duel
        /// count as a new result.
        /// </summary>
        private int _LastSeenDuels = -1;
        private bool _ShowNewResult;
        private float _LastResultHeight;
        private float _ChampionHeight;
        /// <summary>
        /// Theme rectangle of the first avatar, kept so _UpdateCenter can undo the move it makes
        /// for the champion.
        /// </summary>
        private SRectF _Avatar1Rect;

        protected override int _ScreenVersion
        {
            get { return 1; }
        }

        public override void Init()
        {
            base.Init();
            // These names are the keys used to index _Texts, _Buttons, _Statics and
            // _ParticleEffects throughout this screen.
            _ThemeTexts = new string[] { _TextPopupReallyExit, _TextDuel, _TextRowPos, _TextRowName, _TextRowPoints,
                                          _TextCardName, _TextCardNameResult, _TextName1, _TextName2, _TextVersus,
                                          _TextRuleTitle, _TextRuleDescription, _TextRuleInfo, _TextLastResult,
                                          _TextChampionLabel, _TextChampion };
            _ThemeButtons = new string[] { _ButtonNextRound, _ButtonBack, _ButtonExit, _ButtonPopupYes, _ButtonPopupNo };
            _ThemeStatics = new string[] { _StaticPopupBG, _StaticRowHighlight, _StaticRowAvatar, _StaticCardBox,
                                            _StaticCardActive, _StaticAvatar1, _StaticAvatar2 };
            _ThemeParticleEffects = new string[] { _ParticleEffectChampion };
        }

        public override void LoadTheme(string xmlPath)
        {
            base.LoadTheme(xmlPath);

            _Cards = new List<CWheelCard>();
            // One card slot for each segment the largest wheel can have.
            for (var i = 0; i < CPartyModeRuleRoulette.MaxRulesOnWheel; i++)
            {
                // Each card copies the active frame, box and name templates and is added to the
                // screen; _LayoutCards later positions the cards and decides which are visible.
                var card = new CWheelCard
                {
                    Active = CMenu.GetNewStatic(_Statics[_StaticCardActive]),
                    Box = CMenu.GetNewStatic(_Statics[_StaticCardBox]),
                    Name = CMenu.GetNewText(_Texts[_TextCardName]),
                };
                _AddStatic(card.Active);
                _AddStatic(card.Box);
                _AddText(card.Name);
                _Cards.Add(card);
            }

            // One table row per possible player; _UpdateTable hides the rows beyond the current
            // ranking.
            _Rows = new List<CTableRow>();
            for (var i = 0; i < _PartyMode.MaxPlayers; i++)
            {
                var row = new CTableRow
                {
                    Highlight = CMenu.GetNewStatic(_Statics[_StaticRowHighlight]),
                    Avatar = CMenu.GetNewStatic(_Statics[_StaticRowAvatar]),
                    Pos = CMenu.GetNewText(_Texts[_TextRowPos]),
                    Name = CMenu.GetNewText(_Texts[_TextRowName]),
                    Points = CMenu.GetNewText(_Texts[_TextRowPoints])
                };
                row.Avatar.Aspect = EAspect.LetterBox;

                // Rows are stacked from _FirstRowY in steps of _RowStep; the third row (i = 2)
                // sits at 255 + 2 * 52 = 359.
                var rowY = _FirstRowY + i * _RowStep;
                // Highlight and avatar are centred vertically on the name text's height, so their
                // differing heights stay aligned with the row's texts.
                row.Highlight.Y = rowY + (row.Name.H - row.Highlight.H) / 2f;
                row.Avatar.Y = rowY + (row.Name.H - row.Avatar.H) / 2f;
                row.Pos.Y = rowY;
                row.Name.Y = rowY;
                row.Points.Y = rowY;

                _AddStatic(row.Highlight);
                _AddStatic(row.Avatar);
                _AddText(row.Pos);
                _AddText(row.Name);
                _AddText(row.Points);
                _Rows.Add(row);
            }

            // hide the template elements of the wheel and the table
            _Statics[_StaticCardBox].Visible = false;
            _Statics[_StaticCardActive].Visible = false;
            _Statics[_StaticRowHighlight].Visible = false;
            _Statics[_StaticRowAvatar].Visible = false;
            _Texts[_TextCardName].Visible = false;
            _Texts[_TextCardNameResult].Visible = false;
            _Texts[_TextRowPos].Visible = false;
            _Texts[_TextRowName].Visible = false;
            _Texts[_TextRowPoints].Visible = false;

            _Statics[_StaticAvatar1].Aspect = EAspect.LetterBox;
            _Statics[_StaticAvatar2].Aspect = EAspect.LetterBox;
            // The theme rectangle and both font heights are saved because _UpdateCenter and
            // _UpdateAnimations change them later and scale from these base values.
            _Avatar1Rect = _Statics[_StaticAvatar1].Rect;
            _LastResultHeight = _Texts[_TextLastResult].Font.Height;
            _ChampionHeight = _Texts[_TextChampion].Font.Height;
        }

        public override bool HandleInput(SKeyEvent keyEvent)
        {
            // Base handling runs first; the screen then reacts only to events whose KeyPressed is
            // false, and always reports the event as handled.
            base.HandleInput(keyEvent);

            if (!keyEvent.KeyPressed)
            {
                switch (keyEvent.Key)
                {
                    case Keys.Back:
                    case Keys.Escape:
                        _OnBack();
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

            // A left click selects only when it hits the element already selected; a right click
            // anywhere counts as back.
            if (mouseEvent.LB && _IsMouseOverCurSelection(mouseEvent))
                _OnSelect();
            if (mouseEvent.RB)
                _OnBack();

            return true;
        }

        public override void OnShow()
        {
            base.OnShow();

            // The last result pops in only when a duel exists and the duel count changed since the
            // previous show, so re-showing without a new duel keeps the text still.
            _ShowNewResult = _PartyMode.GameData.LastDuel != null && _PartyMode.GameData.NumDuelsPlayed != _LastSeenDuels;
            _LastSeenDuels = _PartyMode.GameData.NumDuelsPlayed;
            _Spinning = false;
            // When a rule is already chosen, the current duel's rule is looked up on the wheel, so
            // its card stays marked as the result after returning to this screen.
            _SpinTarget = _PartyMode.GameData.RuleChosen && _PartyMode.CurrentDuel != null
                              ? _PartyMode.GameData.Wheel.IndexOf(_PartyMode.CurrentDuel.Rule)
                              : -1;

            // _LayoutCards must run before _UpdateCards, which skips cards whose box is not
            // visible.
            _LayoutCards();
            _UpdateTable();
            _UpdateCenter();
            _UpdateCards(_SpinTarget);
            _UpdateButtons();

            // Restarting the timer and updating at once sets the pop's starting size before the
            // first frame.
            _AnimTimer.Reset();
            _AnimTimer.Start();
            _UpdateAnimations();

            _ShowPopup(false);
        }

        public override bool UpdateGame()
        {
            if (_Spinning)
                _UpdateSpin();
            _UpdateAnimations();
            return true;
        }

        private void _OnBack()
        {
            // Input is ignored during a spin, and an open popup is closed before anything else.
            if (_Spinning)
                return;
            if (_ExitPopupVisible)
            {
                _ShowPopup(false);
                return;
            }
            // Before any duel or chosen rule, back returns to the previous screen without asking.
            // Once finished, it ends the party directly; otherwise it asks for confirmation.
            var initialPhase = _PartyMode.GameData.NumDuelsPlayed == 0 && !_PartyMode.GameData.RuleChosen;
            if (initialPhase)
                _PartyMode.Back();
            else if (_PartyMode.IsFinished)
                _EndParty();
            else
                _ShowPopup(true);
        }

        private void _OnSelect()
        {
            if (_Spinning)
                return;
            if (_ExitPopupVisible)
            {
                if (_Buttons[_ButtonPopupYes].Selected)
                    _EndParty();
                if (_Buttons[_ButtonPopupNo].Selected)
                    _ShowPopup(false);
                return;
            }
            // Each button acts only when visible as well as selected. With a rule chosen the duel
            // starts; otherwise the wheel spins.
            if (_Buttons[_ButtonNextRound].Selected && _Buttons[_ButtonNextRound].Visible)
            {
                if (_PartyMode.GameData.RuleChosen)
                    _PartyMode.Next();
                else
                    _StartSpin();
            }
            if (_Buttons[_ButtonBack].Selected && _Buttons[_ButtonBack].Visible)
                _PartyMode.Back();
            if (_Buttons[_ButtonExit].Selected && _Buttons[_ButtonExit].Visible)
            {
                if (_PartyMode.IsFinished)
                    _EndParty();
                else
                    _ShowPopup(true);
            }
        }

        private void _EndParty()
        {
            // Ending the party fades to the song screen.
            CBase.Graphics.FadeTo(EScreen.Songs);
        }

        private void _ShowPopup(bool visible)
        {
            _ExitPopupVisible = visible;
            _Statics[_StaticPopupBG].Visible = _ExitPopupVisible;
            _Texts[_TextPopupReallyExit].Visible = _ExitPopupVisible;
            _Buttons[_ButtonPopupYes].Visible = _ExitPopupVisible;
            _Buttons[_ButtonPopupNo].Visible = _ExitPopupVisible;
            // No is preselected, so a quick Enter leaves the party running.
            if (_ExitPopupVisible)
                _SelectElement(_Buttons[_ButtonPopupNo]);
        }

        private void _UpdateButtons()
        {
            // Back is offered only before anything has happened; from the first spin or duel on,
            // Exit replaces it. The next-round label is a translation key that switches between
            // spinning and starting the duel.
            var engaged = _PartyMode.GameData.NumDuelsPlayed > 0 || _PartyMode.GameData.RuleChosen;
            _Buttons[_ButtonBack].Visible = !engaged;
            _Buttons[_ButtonExit].Visible = engaged;
            _Buttons[_ButtonNextRound].Visible = !_PartyMode.IsFinished;
            _Buttons[_ButtonNextRound].Text.Text = _PartyMode.GameData.RuleChosen ? "TR_BUTTON_START_DUEL" : "TR_BUTTON_SPIN";

            if (_PartyMode.IsFinished)
                _SelectElement(_Buttons[_ButtonExit]);
            else
                _SelectElement(_Buttons[_ButtonNextRound]);
        }

        private static float _EaseOutBack(float t)
        {
            // Ease-out with overshoot: f(0) = 0 and f(1) = 1, but in between it passes 1; for
            // example, t = 0.6 gives 1 - 0.173 + 0.272 ≈ 1.10.
            return 1f + 2.70158f * (float)Math.Pow(t - 1f, 3) + 1.70158f * (float)Math.Pow(t - 1f, 2);
        }

        private string _GetName(CRoulettePlayer player)
        {
            return CBase.Profiles.GetPlayerName(player.ProfileId, 0);
        }

        private string _Translate(string key)
        {
            // Keys are translated with this party mode's id.
            return CBase.Language.Translate(key, PartyModeId);
        }

        private void _LayoutCards()
        {
            var wheel = _PartyMode.GameData.Wheel;
            var box = _Statics[_StaticCardBox].Rect;
            for (var i = 0; i < _Cards.Count; i++)
            {
                var card = _Cards[i];
                // A card is shown only while the party runs and its index exists on the current
                // wheel, which also keeps wheel.Count above zero for the angle below.
                var valid = !_PartyMode.IsFinished && i < wheel.Count;
                card.Box.Visible = valid;
                card.Name.Visible = valid;
                card.Active.Visible = false;
                if (!valid)
                    continue;

                // Cards are spread evenly, starting at the top (-π/2) and going clockwise as
                // screen Y grows downward. With four cards, card 1 sits at angle 0, i.e. at (1240
                // + 545, 530) = (1785, 530).
                var angle = 2 * Math.PI * i / wheel.Count - Math.PI / 2;
                var cx = _WheelCenterX + _WheelRadiusX * (float)Math.Cos(angle);
                var cy = _WheelCenterY + _WheelRadiusY * (float)Math.Sin(angle);

                // The box is centred on the point; the active frame is the same box grown by
                // _ActiveBorder on every side, with its own template's depth.
                card.Box.MaxRect = new SRectF { X = cx - box.W / 2f, Y = cy - box.H / 2f, W = box.W, H = box.H, Z = box.Z };
                card.Active.MaxRect = new SRectF
                {
                    X = cx - box.W / 2f - _ActiveBorder,
                    Y = cy - box.H / 2f - _ActiveBorder,
                    W = box.W + 2 * _ActiveBorder,
                    H = box.H + 2 * _ActiveBorder,
                    Z = _Statics[_StaticCardActive].Rect.Z
                };
                card.Name.X = cx;
                card.Name.Y = cy - card.Name.H / 2f;
                // The card's text is set to the rule's key.
                card.Name.Text = CPartyModeRuleRoulette.GetRuleKey(wheel[i]);
            }
        }

        /// <summary>Sets the highlight of the wheel; <paramref name="highlight"/> is the index of the highlighted card, -1 for none.</summary>
        private void _UpdateCards(int highlight)
        {
            var wheel = _PartyMode.GameData.Wheel;
            for (var i = 0; i < _Cards.Count && i < wheel.Count; i++)
            {
                var card = _Cards[i];
                if (!card.Box.Visible)
                    continue;
                // A used card is dimmed unless it is the spin target or currently highlighted; the
                // result colour applies only once the spin has stopped.
                var used = _PartyMode.GameData.UsedInCycle.Contains(wheel[i]) && i != _SpinTarget;
                var isResult = !_Spinning && i == _SpinTarget;
                // Dimming multiplies the template alpha, so a template alpha of 1 becomes 0.35 on
                // a used card.
                var usedFactor = used && i != highlight ? _UsedAlpha : 1f;
                var boxColor = _Statics[_StaticCardBox].Color;
                card.Box.Color = new SColorF(boxColor.R, boxColor.G, boxColor.B, boxColor.A * usedFactor);
                var nameColor = isResult ? _Texts[_TextCardNameResult].Color : _Texts[_TextCardName].Color;
                card.Name.Color = new SColorF(nameColor.R, nameColor.G, nameColor.B, nameColor.A * usedFactor);
                // Only the highlighted card shows its active frame; -1 hides them all.
                card.Active.Visible = i == highlight;
            }
        }

        private void _StartSpin()
        {
            int target;
            _PartyMode.SpinWheel(out target);
            // A negative target means no spin happened, and the screen stays unchanged.
            if (target < 0)
                return;

            _SpinTarget = target;
            var wheelSize = _PartyMode.GameData.Wheel.Count;
            // The highlight runs _SpinRounds full turns plus target steps, so it ends on the
            // target. With 8 cards and target 5 that is 29 steps, and step 29 maps to 29 % 8 = 5.
            var totalSteps = _SpinRounds * wheelSize + target;

            // the time between the steps grows ease-in, so the wheel slows down towards the result
            _SpinSteps = new List<float>();
            float time = 0;
            for (var step = 0; step < totalSteps; step++)
            {
                var t = (float)step / totalSteps;
                // The delay grows with the square of progress, from 50 ms for the first step to
                // about 50 + 370 · (28/29)² ≈ 395 ms for the last of 29.
                time += _SpinMinStep + (_SpinMaxStep - _SpinMinStep) * t * t;
                _SpinSteps.Add(time);
            }

            _Spinning = true;
            _SpinTimer.Reset();
            _SpinTimer.Start();
            // _UpdateCenter runs after _Spinning is set, so the rule and the last result stay
            // hidden during the spin.
            _UpdateCenter();
            _Buttons[_ButtonNextRound].Visible = false;
            _Buttons[_ButtonBack].Visible = false;
            _Buttons[_ButtonExit].Visible = true;
        }

        private void _UpdateSpin()
        {
            var elapsed = _SpinTimer.ElapsedMilliseconds;
            var stop = 0;
            // stop counts the steps whose time has passed, which is also how many cards the
            // highlight has advanced.
            while (stop < _SpinSteps.Count && _SpinSteps[stop] <= elapsed)
                stop++;
            var wheelSize = _PartyMode.GameData.Wheel.Count;
            // After the last step, the result is held for 300 ms. Then the spin ends and the
            // screen shows the chosen rule, updates the buttons and restarts the pop timer.
            if (stop >= _SpinSteps.Count && elapsed >= _SpinSteps[_SpinSteps.Count - 1] + 300)
            {
                _Spinning = false;
                _UpdateCards(_SpinTarget);
                _UpdateCenter();
                _UpdateButtons();
                _AnimTimer.Reset();
                _AnimTimer.Start();
            }
            else
                _UpdateCards(stop % wheelSize);
        }

        private void _UpdateTable()
        {
            var ranking = _PartyMode.GetRanking();
            for (var i = 0; i < _Rows.Count; i++)
            {
                var row = _Rows[i];
                var valid = i < ranking.Count;
                row.Avatar.Visible = valid;
                row.Pos.Visible = valid;
                row.Name.Visible = valid;
                row.Points.Visible = valid;
                // Only the first row is highlighted, and only when the leader has more than zero
                // points. Because valid is checked first, ranking[0] is never read on an empty
                // ranking.
                row.Highlight.Visible = valid && i == 0 && ranking[0].TablePoints > 0;
                if (!valid)
                    continue;

                var player = ranking[i];
                row.Avatar.Texture = CBase.Profiles.GetAvatar(player.ProfileId);
                // Positions read "1.", "2.", and so on in ranking order.
                row.Pos.Text = (i + 1) + ".";
                row.Name.Text = _GetName(player);
                row.Points.Text = player.TablePoints.ToString();

                var nameColor = _Texts[_TextRowName].Color;
                SColorF rankColor;
                // After the first duel, the top three names use theme rank colours if the theme
                // defines them; otherwise the row template colour stays.
                if (_PartyMode.GameData.NumDuelsPlayed > 0 && i < _RankColors.Length &&
                    CBase.Themes.GetColor(_RankColors[i], PartyModeId, out rankColor))
                    nameColor = rankColor;

                row.Pos.Color = nameColor;
                row.Name.Color = nameColor;
            }
        }

        private void _UpdateCenter()
        {
            var finished = _PartyMode.IsFinished;
            var duel = _PartyMode.CurrentDuel;
            // The duel is shown only while the party runs; its rule only once chosen and not
            // during a spin.
            var showDuel = !finished && duel != null;
            var showRule = showDuel && _PartyMode.GameData.RuleChosen && !_Spinning;

            _Statics[_StaticAvatar2].Visible = showDuel;
            _Texts[_TextName1].Visible = showDuel;
            _Texts[_TextName2].Visible = showDuel;
            _Texts[_TextVersus].Visible = showDuel;
            _Texts[_TextDuel].Visible = showDuel;
            _Texts[_TextRuleTitle].Visible = showRule;
            _Texts[_TextRuleDescription].Visible = showRule;
            // Rule info starts hidden and is shown below only for the rules that carry extra data.
            _Texts[_TextRuleInfo].Visible = false;
            // The last result appears only when no rule is displayed and no spin is running.
            _Texts[_TextLastResult].Visible = !finished && _PartyMode.GameData.LastDuel != null && !showRule && !_Spinning;

            // The first avatar is reset to its theme rectangle each time, because the finished
            // state moves it; it also serves as the champion's avatar.
            _Statics[_StaticAvatar1].MaxRect = _Avatar1Rect;
            _Statics[_StaticAvatar1].Visible = showDuel || finished;

            if (showDuel)
            {
                _Statics[_StaticAvatar1].Texture = CBase.Profiles.GetAvatar(duel.Players[0].ProfileId);
                _Statics[_StaticAvatar2].Texture = CBase.Profiles.GetAvatar(duel.Players[1].ProfileId);
                _Texts[_TextName1].Text = _GetName(duel.Players[0]);
                _Texts[_TextName2].Text = _GetName(duel.Players[1]);
                // Duel counter: DuelIndex 0 of 6 duels reads "1 / 6" after the translated label.
                _Texts[_TextDuel].Text = _Translate("TR_SCREENMAIN_DUEL") + " " + (_PartyMode.GameData.DuelIndex + 1) + " / " + _PartyMode.GameData.Duels.Count;
            }
            if (showRule)
            {
                var ruleKey = CPartyModeRuleRoulette.GetRuleKey(duel.Rule);
                _Texts[_TextRuleTitle].Text = ruleKey;
                // The description key is the rule key with "_DESC" appended.
                _Texts[_TextRuleDescription].Text = ruleKey + "_DESC";
                if (duel.Rule == ERule.TargetScore)
                {
                    _Texts[_TextRuleInfo].Visible = true;
                    _Texts[_TextRuleInfo].Text = _Translate("TR_SCREENMAIN_TARGET") + " " + duel.TargetScore.ToString("N0");
                }
                else if (duel.Rule == ERule.UnderdogChoice && duel.Chooser != null)
                {
                    _Texts[_TextRuleInfo].Visible = true;
                    // "%s" in the translated text is replaced by the chooser's name.
                    _Texts[_TextRuleInfo].Text = _Translate("TR_SCREENMAIN_CHOOSER").Replace("%s", _GetName(duel.Chooser));
                }
                else if (duel.Rule == ERule.JokerRain)
                {
                    _Texts[_TextRuleInfo].Visible = true;
                    // Lists both players' names, each followed by their joker count.
                    _Texts[_TextRuleInfo].Text = _Translate("TR_SCREENMAIN_JOKERS") + " " + _GetName(duel.Players[0]) + " " + duel.Players[0].Jokers +
                                                 "  ·  " + _GetName(duel.Players[1]) + " " + duel.Players[1].Jokers;
                }
            }

            var last = _PartyMode.GameData.LastDuel;
            if (last != null)
            {
                // The last-result line is built whenever a last duel exists, even when it is
                // hidden: each player's name, score and signed award.
                _Texts[_TextLastResult].Text = _Translate("TR_SCREENMAIN_LAST_DUEL") + " " +
                                               _GetName(last.Players[0]) + " " + last.Scores[0].ToString("N0") + " (" + _FormatAward(last.Awarded[0]) + ")" +
                                               "  ·  " +
                                               _GetName(last.Players[1]) + " " + last.Scores[1].ToString("N0") + " (" + _FormatAward(last.Awarded[1]) + ")";
            }

            _Texts[_TextChampionLabel].Visible = finished;
            _Texts[_TextChampion].Visible = finished;
            _ParticleEffects[_ParticleEffectChampion].Visible = finished;
            if (finished)
            {
                // The champion is the top-ranked player; their avatar is centred horizontally on
                // the wheel centre and lowered by 80 from its theme position.
                var ranking = _PartyMode.GetRanking();
                _Texts[_TextChampion].Text = _GetName(ranking[0]);
                _Statics[_StaticAvatar1].Texture = CBase.Profiles.GetAvatar(ranking[0].ProfileId);
                _Statics[_StaticAvatar1].X = _WheelCenterX - _Avatar1Rect.W / 2f;
                _Statics[_StaticAvatar1].Y = _Avatar1Rect.Y + 80f;
            }
        }

        private static string _FormatAward(int award)
        {
            // Positive awards get a "+": 3 gives "+3", while 0 and -2 stay "0" and "-2".
            return award > 0 ? "+" + award : award.ToString();
        }

        private void _UpdateAnimations()
        {
            var elapsed = _AnimTimer.ElapsedMilliseconds;
            // pop starts at 0.3, reaches about 0.3 + 0.7 · 1.10 ≈ 1.07 at the overshoot and
            // settles at 1 after _PopDuration.
            var pop = elapsed < _PopDuration ? 0.3f + 0.7f * _EaseOutBack(elapsed / _PopDuration) : 1f;
            // Only a new result is scaled; otherwise the text keeps its saved height.
            _Texts[_TextLastResult].Font.Height = _LastResultHeight * (_ShowNewResult ? pop : 1f);

            if (_PartyMode.IsFinished)
            {
                // After the pop, the champion text keeps pulsing by ±3% with a period of 2 / 1.4 ≈
                // 1.43 seconds.
                var champion = elapsed < _PopDuration
                                   ? pop
                                   : 1f + 0.03f * (float)Math.Sin((elapsed - _PopDuration) / 1000.0 * Math.PI * 1.4);
                _Texts[_TextChampion].Font.Height = _ChampionHeight * champion;
            }
        }
    }
}
