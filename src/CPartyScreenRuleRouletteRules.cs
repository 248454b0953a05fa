/*
 * Builds and drives the screen where each rule of the party mode is set to Always, Random or
 * Never. LoadTheme clones one row of themed statics and texts per ERule value into a two-column
 * grid and hides the originals, which then serve only as sources of colors and state labels.
 * Keyboard and mouse handlers move a shared cursor (_SelectedRow plus _OnButtons) between the rule
 * rows and the Next/Back buttons. _ChangeState writes the chosen state into the party mode's
 * GameData.RuleStates, and _UpdateRows then redraws every row from that data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VocaluxeLib.Menu;

namespace VocaluxeLib.PartyModes.RuleRoulette
{
    public class CPartyScreenRuleRouletteRules : CPartyScreenRuleRoulette
    {
        #region Theme Constants
        private const string _ButtonNext = "ButtonNext";
        private const string _ButtonBack = "ButtonBack";
        private const string _StaticRowHighlight = "StaticRowHighlight";
        private const string _StaticArrowLeft = "StaticArrowLeft";
        private const string _StaticArrowRight = "StaticArrowRight";
        private const string _TextRuleName = "TextRuleName";
        private const string _TextRuleDescription = "TextRuleDescription";
        private const string _TextRuleState = "TextRuleState";
        private const string _TextStateAlways = "TextStateAlways";
        private const string _TextStateRandom = "TextStateRandom";
        private const string _TextStateNever = "TextStateNever";

        /// <summary>
        /// Grid layout in screen units: rule i sits in column i / _RowsPerColumn at Y = _FirstRowY
        /// + (i % _RowsPerColumn) * _RowStep.
        /// </summary>
        private const float _FirstRowY = 190f;
        private const float _RowStep = 68f;
        private const float _DescriptionOffset = 33f;
        private const int _RowsPerColumn = 10;
        private const float _StateWidth = 190f;
        private const float _ArrowSpace = 6f;

        /// <summary>
        /// One X per column; with _RowsPerColumn at 10, the 20 rules fill exactly these two
        /// columns, and more rules would need another entry here.
        /// </summary>
        private readonly float[] _ColumnX = { 50f, 980f };
        #endregion Theme Constants

        private List<CRuleRow> _Rows;
        /// <summary>
        /// _SelectedRow indexes _Rows and is kept while the buttons have focus, so Up returns to
        /// the same row; _OnButtons says whether the rows or the buttons have focus.
        /// </summary>
        private int _SelectedRow;
        private bool _OnButtons;

        protected override int _ScreenVersion
        {
            get { return 1; }
        }

        public override void Init()
        {
            base.Init();
            _ThemeButtons = new[] { _ButtonNext, _ButtonBack };
            _ThemeStatics = new[] { _StaticRowHighlight, _StaticArrowLeft, _StaticArrowRight };
            _ThemeTexts = new[] { _TextRuleName, _TextRuleDescription, _TextRuleState, _TextStateAlways, _TextStateRandom, _TextStateNever };
        }

        public override void LoadTheme(string xmlPath)
        {
            base.LoadTheme(xmlPath);
            _Rows = new List<CRuleRow>();
            // Rows follow the enum's declared order, so the order on screen is the order in ERule.
            List<ERule> rules = Enum.GetValues(typeof(ERule)).Cast<ERule>().ToList();
            for (var i = 0; i < rules.Count; i++)
            {
                // Example: i = 13 gives column 13 / 10 = 1 (X 980) and slot 13 % 10 = 3, so Y =
                // 190 + 3 * 68 = 394.
                float columnX = _ColumnX[i / _RowsPerColumn];
                float rowY = _FirstRowY + (i % _RowsPerColumn) * _RowStep;
                var row = new CRuleRow {
                    Rule = rules[i],
                    Highlight = CMenu.GetNewStatic(_Statics[_StaticRowHighlight]),
                    Name = CMenu.GetNewText(_Texts[_TextRuleName]),
                    Description = CMenu.GetNewText(_Texts[_TextRuleDescription]),
                    State = CMenu.GetNewText(_Texts[_TextRuleState]),
                    ArrowLeft = CMenu.GetNewStatic(_Statics[_StaticArrowLeft]),
                    ArrowRight = CMenu.GetNewStatic(_Statics[_StaticArrowRight])
                };

                SRectF rectHighlight = _Statics[_StaticRowHighlight].Rect;
                row.Highlight.MaxRect = new SRectF(columnX, rowY, rectHighlight.W, rectHighlight.H, rectHighlight.Z);
                row.Name.X = columnX + 16f;
                row.Name.Y = rowY + 3f;
                row.Description.X = columnX + 16f;
                row.Description.Y = rowY + _DescriptionOffset;

                SRectF rectArrowRight = _Statics[_StaticArrowRight].Rect;
                // Arrows are centred vertically in the row. The right arrow ends 12 units before
                // the highlight's right edge, and the left arrow sits further left by a 190-wide
                // state slot with 6 units of spacing on each side. Both arrows use the right
                // arrow's size.
                float arrowY = rowY + (rectHighlight.H - rectArrowRight.H) / 2f;
                float arrowRightX = columnX + rectHighlight.W - 12f - rectArrowRight.W;
                float arrowLeftX = arrowRightX - _ArrowSpace - _StateWidth - _ArrowSpace - rectArrowRight.W;
                row.ArrowRight.MaxRect = new SRectF(arrowRightX, arrowY, rectArrowRight.W, rectArrowRight.H, rectArrowRight.Z);
                row.ArrowLeft.MaxRect = new SRectF(arrowLeftX, arrowY, rectArrowRight.W, rectArrowRight.H, rectArrowRight.Z);
                // The state label's X is the midpoint of the slot between the two arrows.
                row.State.X = arrowLeftX + rectArrowRight.W + _ArrowSpace + _StateWidth / 2f;
                row.State.Y = rowY + (rectHighlight.H - row.State.H) / 2f;

                // Texts are translation keys; the description key is the rule key with _DESC
                // appended.
                row.Name.Text = CPartyModeRuleRoulette.GetRuleKey(row.Rule);
                row.Description.Text = CPartyModeRuleRoulette.GetRuleKey(row.Rule) + "_DESC";

                _AddStatic(row.Highlight);
                _AddText(row.Name);
                _AddText(row.Description);
                _AddText(row.State);
                _AddStatic(row.ArrowLeft);
                _AddStatic(row.ArrowRight);
                _Rows.Add(row);
            }

            // The themed originals were cloned above, so they are hidden. They stay as templates
            // whose colors and texts _UpdateRows reads.
            _Statics[_StaticRowHighlight].Visible = false;
            _Statics[_StaticArrowLeft].Visible = false;
            _Statics[_StaticArrowRight].Visible = false;
            _Texts[_TextRuleName].Visible = false;
            _Texts[_TextRuleDescription].Visible = false;
            _Texts[_TextRuleState].Visible = false;
            _Texts[_TextStateAlways].Visible = false;
            _Texts[_TextStateRandom].Visible = false;
            _Texts[_TextStateNever].Visible = false;
        }

        public override void OnShow()
        {
            base.OnShow();
            // Each showing starts on the first rule, with the rows rather than the buttons
            // focused.
            _SelectedRow = 0;
            _UpdateRows();
            _FocusRows();
        }

        public override bool UpdateGame()
        {
            return true;
        }

        public override bool HandleInput(SKeyEvent keyEvent)
        {
            // Events flagged KeyPressed are consumed without any action; only the other key events
            // drive the screen.
            if (keyEvent.KeyPressed)
                return true;

            switch (keyEvent.Key)
            {
                case Keys.Back:
                case Keys.Escape:
                    _PartyMode.Back();
                    break;

                case Keys.Enter:
                    // Enter moves forward unless the Back button has focus, so Enter on a rule row
                    // also advances.
                    if (_OnButtons && _Buttons[_ButtonBack].Selected)
                        _PartyMode.Back();
                    else
                        _PartyMode.Next();
                    break;

                // On the top row, Up asks for row -1, which _SelectRow clamps back to 0.
                case Keys.Up:
                    if (_OnButtons)
                        _FocusRows();
                    else
                        _SelectRow(_SelectedRow - 1);
                    break;

                // Down past the last rule moves focus to the buttons; Down while on the buttons
                // does nothing.
                case Keys.Down:
                    if (!_OnButtons)
                    {
                        if (_SelectedRow + 1 < _Rows.Count)
                            _SelectRow(_SelectedRow + 1);
                        else
                            _FocusButtons();
                    }
                    break;

                // Left steps the state backward and Right steps it forward; on the buttons, both
                // keys just toggle between Next and Back.
                case Keys.Left:
                case Keys.Right:
                    if (_OnButtons)
                        _SwitchButton();
                    else
                        _ChangeState(_SelectedRow, keyEvent.Key == Keys.Left ? -1 : 1);
                    break;

                case Keys.Tab:
                    if (_OnButtons)
                        _SwitchButton();
                    else
                        _FocusButtons();
                    break;
            }

            // Every key event is reported as handled.
            return true;
        }

        public override bool HandleMouse(SMouseEvent mouseEvent)
        {
            // The base handler can select a button under the pointer; if it did, focus is treated
            // as being on the buttons.
            base.HandleMouse(mouseEvent);
            if (_Buttons[_ButtonBack].Selected || _Buttons[_ButtonNext].Selected)
                _OnButtons = true;

            if (mouseEvent.LB)
            {
                // The left arrow is tested before the row area, so a click on it steps backward;
                // any other click within the row's highlight steps forward. The first matching row
                // ends the handling.
                for (var i = 0; i < _Rows.Count; i++)
                {
                    if (CHelper.IsInBounds(_Rows[i].ArrowLeft.Rect, mouseEvent))
                    {
                        _SelectRow(i);
                        _ChangeState(i, -1);
                        return true;
                    }
                    if (CHelper.IsInBounds(_Rows[i].Highlight.Rect, mouseEvent))
                    {
                        _SelectRow(i);
                        _ChangeState(i, 1);
                        return true;
                    }
                }
                // Button clicks count only when the pointer is over the current selection.
                if (_IsMouseOverCurSelection(mouseEvent))
                {
                    if (_Buttons[_ButtonBack].Selected)
                        _PartyMode.Back();
                    if (_Buttons[_ButtonNext].Selected)
                        _PartyMode.Next();
                }
            }
            // A right click goes back; this is not reached when a left click in the same event hit
            // a rule row.
            if (mouseEvent.RB)
                _PartyMode.Back();

            return true;
        }

        /// <summary>
        /// Clearing both button selections keeps the buttons from looking focused while a row is.
        /// </summary>
        private void _FocusRows()
        {
            _OnButtons = false;
            _Buttons[_ButtonBack].Selected = false;
            _Buttons[_ButtonNext].Selected = false;
            _UpdateRows();
        }

        private void _FocusButtons()
        {
            _OnButtons = true;
            // Focus always lands on Next first.
            _SelectElement(_Buttons[_ButtonNext]);
            _UpdateRows();
        }

        private void _SwitchButton()
        {
            // Toggles between the two buttons; if neither is selected, Next gets the selection.
            _SelectElement(_Buttons[_ButtonNext].Selected ? _Buttons[_ButtonBack] : _Buttons[_ButtonNext]);
        }

        private void _SelectRow(int row)
        {
            _OnButtons = false;
            _Buttons[_ButtonBack].Selected = false;
            _Buttons[_ButtonNext].Selected = false;
            // Clamps to the valid range; with 20 rows, -1 becomes 0 and 20 becomes 19.
            _SelectedRow = Math.Max(0, Math.Min(_Rows.Count - 1, row));
            _UpdateRows();
        }

        private void _ChangeState(int row, int direction)
        {
            if (row < 0 || row >= _Rows.Count)
                return;

            ERule rule = _Rows[row].Rule;
            // Pressing Right cycles in this order: Never, Random, Always, then back to Never.
            var states = new[] { ERuleState.Never, ERuleState.Random, ERuleState.Always };
            int index = Array.IndexOf(states, _PartyMode.GameData.RuleStates[rule]);
            // Adding states.Length keeps the sum positive before the modulo. Never (index 0) with
            // direction -1 gives (0 - 1 + 3) % 3 = 2, which is Always. Random (1) with +1 gives 2,
            // also Always.
            index = (index + direction + states.Length) % states.Length;
            _PartyMode.GameData.RuleStates[rule] = states[index];
            _UpdateRows();
        }

        private void _UpdateRows()
        {
            for (var i = 0; i < _Rows.Count; i++)
            {
                CRuleRow row = _Rows[i];
                // Only the selected row shows its highlight, and only while the rows have focus.
                row.Highlight.Visible = i == _SelectedRow && !_OnButtons;
                // Arrows borrow the template colors: the right template's color marks the selected
                // row, and the left template's color is used for all others.
                SColorF arrowColor = i == _SelectedRow && !_OnButtons ? _Statics[_StaticArrowRight].Color : _Statics[_StaticArrowLeft].Color;
                row.ArrowLeft.Color = arrowColor;
                row.ArrowRight.Color = arrowColor;
                CText stateText;
                // The state label copies text and color from the matching hidden template; any
                // state other than Always or Never, which here means Random, uses the Random
                // template.
                switch (_PartyMode.GameData.RuleStates[row.Rule])
                {
                    case ERuleState.Always:
                        stateText = _Texts[_TextStateAlways];
                        break;
                    case ERuleState.Never:
                        stateText = _Texts[_TextStateNever];
                        break;
                    default:
                        stateText = _Texts[_TextStateRandom];
                        break;
                }
                row.State.Text = stateText.Text;
                row.State.Color = stateText.Color;
                SColorF nameColor = _Texts[_TextRuleName].Color;
                // Rules set to Never show their name at 45% of the template's alpha, so an alpha
                // of 1.0 becomes 0.45.
                row.Name.Color = _PartyMode.GameData.RuleStates[row.Rule] == ERuleState.Never ? new SColorF(nameColor.R, nameColor.G, nameColor.B, nameColor.A * 0.45f) : nameColor;
            }
        }
    }
}
