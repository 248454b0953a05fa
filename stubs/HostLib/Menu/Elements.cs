// Stand-in of the host's library: the elements that a screen is made of. The host draws them; the
// stand-in keeps only what the party mode and the host's print read and write.
using System.Collections.Generic;
using VocaluxeLib.Draw;

namespace VocaluxeLib.Menu
{
    public struct SFont
    {
        public float Height;
    }

    public class CText
    {
        public float X;
        public float Y;
        public SFont Font;
        /// <summary>
        /// A text's own translation key, or text that is shown as it is.
        /// </summary>
        public string Text = string.Empty;
        public SColorF Color = new SColorF(1f, 1f, 1f, 1f);
        public bool Visible = true;

        public float H
        {
            get { return Font.Height; }
            set { Font.Height = value; }
        }

        internal CText Copy()
        {
            return (CText)MemberwiseClone();
        }
    }

    public class CStatic
    {
        public SRectF Rect;
        public SColorF Color = new SColorF(1f, 1f, 1f, 1f);
        public bool Visible = true;
        public CTextureRef Texture;
        public EAspect Aspect;

        /// <summary>
        /// The stand-in fits no texture into its bounds, so the static fills them whole.
        /// </summary>
        public SRectF MaxRect
        {
            get { return Rect; }
            set { Rect = value; }
        }

        public float X
        {
            get { return Rect.X; }
            set { Rect.X = value; }
        }

        public float Y
        {
            get { return Rect.Y; }
            set { Rect.Y = value; }
        }

        public float W
        {
            get { return Rect.W; }
            set { Rect.W = value; }
        }

        public float H
        {
            get { return Rect.H; }
            set { Rect.H = value; }
        }

        internal CStatic Copy()
        {
            return (CStatic)MemberwiseClone();
        }
    }

    /// <summary>
    /// What buttons and select slides share, so that the selection moves through both.
    /// </summary>
    public abstract class CSelectable
    {
        public SRectF Rect;
        public bool Visible = true;
        public bool Selected;
    }

    public class CButton : CSelectable
    {
        public readonly CText Text = new CText();
    }

    public class CSelectSlide : CSelectable
    {
        public readonly List<string> Values = new List<string>();
        public int Selection;
    }

    public class CParticleEffect
    {
        public bool Visible = true;
    }
}
