// Stand-in of the host's library: the enums, structs and helpers that the party mode names.
using System.Collections.Generic;

namespace VocaluxeLib
{
    public enum EScreen
    {
        Song,
        Sing,
        Party,
        Songs
    }

    public enum EOffOn
    {
        TR_CONFIG_OFF,
        TR_CONFIG_ON
    }

    public enum ESongSorting
    {
        TR_CONFIG_NONE,
        TR_CONFIG_ARTIST,
        TR_CONFIG_GENRE
    }

    public enum ESongSource
    {
        TR_SONGSOURCE_ALLSONGS,
        TR_SONGSOURCE_CATEGORY,
        TR_SONGSOURCE_PLAYLIST
    }

    public enum EGameMode
    {
        TR_GAMEMODE_NORMAL,
        TR_GAMEMODE_DUET,
        TR_GAMEMODE_MEDLEY,
        TR_GAMEMODE_SHORTSONG
    }

    public enum EDuetOptions
    {
        All,
        Duets
    }

    public enum EAspect
    {
        LetterBox
    }

    public enum Keys
    {
        None,
        Back,
        Tab,
        Enter,
        Escape,
        Left,
        Up,
        Right,
        Down,
        D1,
        D2
    }

    public struct SKeyEvent
    {
        public Keys Key;
        /// <summary>
        /// True while a key goes down, false when it is released; typed characters come pressed.
        /// </summary>
        public bool KeyPressed;
        public char Unicode;
    }

    public struct SMouseEvent
    {
        public int X;
        public int Y;
        public bool LB;
        public bool RB;
    }

    public struct SRectF
    {
        public float X;
        public float Y;
        public float W;
        public float H;
        public float Z;

        public SRectF(float x, float y, float w, float h, float z)
        {
            X = x;
            Y = y;
            W = w;
            H = h;
            Z = z;
        }
    }

    public struct SColorF
    {
        public float R;
        public float G;
        public float B;
        public float A;

        public SColorF(float r, float g, float b, float a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }
    }

    public static class CHelper
    {
        public static bool IsInBounds(SRectF rect, SMouseEvent mouseEvent)
        {
            return mouseEvent.X >= rect.X && mouseEvent.X <= rect.X + rect.W &&
                   mouseEvent.Y >= rect.Y && mouseEvent.Y <= rect.Y + rect.H;
        }

        /// <summary>
        /// Shuffles in place from the game's random source, so that a seeded game shuffles alike.
        /// </summary>
        public static void Shuffle<T>(this List<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = CBase.Game.GetRandom(i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }
        }
    }
}
