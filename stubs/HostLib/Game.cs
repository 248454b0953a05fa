// Stand-in of the host's library: the game that the singing screen plays, its players and points.
using System;
using System.Collections.Generic;
using VocaluxeLib.Songs;

namespace VocaluxeLib.Game
{
    public struct SPlayer
    {
        public Guid ProfileId;
        public int VoiceNr;
        public double Points;
        public double PointsGoldenNotes;
        public double PointsLineBonus;
    }

    /// <summary>
    /// The points of the rounds sung so far, one round per song.
    /// </summary>
    public class CPoints
    {
        private readonly List<SPlayer[]> _Rounds = new List<SPlayer[]>();

        public int NumRounds
        {
            get { return _Rounds.Count; }
        }

        public SPlayer[] GetPlayer(int round, int numPlayers)
        {
            if (round < 0 || round >= _Rounds.Count || numPlayers > _Rounds[round].Length)
                return null;
            return _Rounds[round][..numPlayers];
        }

        /// <summary>
        /// Called by the host's singing screen when a round is over.
        /// </summary>
        public void AddRound(SPlayer[] players)
        {
            _Rounds.Add(players);
        }
    }

    public class CGame
    {
        private Random _Random = new Random();
        private SPlayer[] _Players = new SPlayer[0];
        private readonly List<int> _SongIds = new List<int>();
        private readonly List<EGameMode> _GameModes = new List<EGameMode>();
        private CPoints _Points = new CPoints();

        /// <summary>
        /// Lets a test draw the same numbers on every run.
        /// </summary>
        public void Seed(int seed)
        {
            _Random = new Random(seed);
        }

        public int GetRandom(int max)
        {
            return _Random.Next(max);
        }

        public void Reset()
        {
            _Points = new CPoints();
        }

        public void ClearSongs()
        {
            _SongIds.Clear();
            _GameModes.Clear();
        }

        public void SetNumPlayer(int numPlayer)
        {
            _Players = new SPlayer[numPlayer];
        }

        public SPlayer[] GetPlayers()
        {
            return _Players;
        }

        public void AddSong(int songId, EGameMode gameMode)
        {
            _SongIds.Add(songId);
            _GameModes.Add(gameMode);
        }

        public int GetNumSongs()
        {
            return _SongIds.Count;
        }

        public CSong GetSong(int round)
        {
            return CBase.Songs.GetSongById(_SongIds[round]);
        }

        public EGameMode GetGameMode(int round)
        {
            return _GameModes[round];
        }

        public CPoints GetPoints()
        {
            return _Points;
        }
    }
}
