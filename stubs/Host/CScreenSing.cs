// Stand-in of the host program's singing screen: nobody sings here, so the points of each round are
// typed in, as "P1 P2 [G1 G2 [L1 L2]]": points, golden-note points and line-bonus points.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using VocaluxeLib;
using VocaluxeLib.Game;
using VocaluxeLib.Menu;
using VocaluxeLib.PartyModes;
using VocaluxeLib.Songs;

namespace Host
{
    public class CScreenSing : CMenu
    {
        private readonly CPartyMode _PartyMode;
        private int _Round;
        private string _Input = string.Empty;
        private string _Message = string.Empty;

        public CScreenSing(CPartyMode partyMode)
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
            _Round = 0;
            _Input = string.Empty;
            _Message = string.Empty;
            _Update();
        }

        public override bool HandleInput(SKeyEvent keyEvent)
        {
            if (keyEvent.KeyPressed && keyEvent.Unicode != '\0')
                _Input += keyEvent.Unicode;
            else if (keyEvent.Key == Keys.Back && _Input.Length > 0)
                _Input = _Input.Substring(0, _Input.Length - 1);
            else if (keyEvent.Key == Keys.Enter && _EndRound())
                return true;
            _Update();
            return true;
        }

        /// <summary>
        /// True once the last round is over and the party mode has the game back.
        /// </summary>
        private bool _EndRound()
        {
            var numbers = new List<double>();
            foreach (string word in _Input.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                double number;
                numbers.Add(double.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? number : double.NaN);
            }
            if ((numbers.Count != 2 && numbers.Count != 4 && numbers.Count != 6) || numbers.Any(double.IsNaN))
            {
                _Message = "Refused: type two, four or six numbers: P1 P2 [G1 G2 [L1 L2]]";
                return false;
            }

            var players = (SPlayer[])CBase.Game.GetPlayers().Clone();
            // Only the first two players get points here, whatever the number of players; the
            // host's singing screen scores each singing player from the microphones.
            for (var j = 0; j < 2; j++)
            {
                players[j].Points = numbers[j];
                players[j].PointsGoldenNotes = numbers.Count >= 4 ? numbers[2 + j] : 0;
                players[j].PointsLineBonus = numbers.Count == 6 ? numbers[4 + j] : 0;
            }
            CBase.Game.GetPoints().AddRound(players);
            _Round++;
            _Input = string.Empty;
            _Message = string.Empty;
            if (_Round < CBase.Game.GetNumSongs())
                return false;
            // LeavingHighscore is called straight after the last round, where the host first shows
            // its score and highscore screens.
            _PartyMode.LeavingHighscore();
            return true;
        }

        private void _Update()
        {
            var lines = new List<string>();
            if (_Round < CBase.Game.GetNumSongs())
            {
                CSong song = CBase.Game.GetSong(_Round);
                SPlayer[] players = CBase.Game.GetPlayers();
                lines.Add("Round " + (_Round + 1) + " / " + CBase.Game.GetNumSongs() + ": " + song.Artist + " - " + song.Title + " (" +
                          CBase.Language.Translate(CBase.Game.GetGameMode(_Round).ToString(), PartyModeId) + ")");
                lines.Add(string.Join(" vs ", players.Select(player => CBase.Profiles.GetPlayerName(player.ProfileId, player.VoiceNr))));
            }
            lines.Add("Points: " + _Input);
            lines.Add(_Message);
            _ShowLines(lines);
        }
    }
}
