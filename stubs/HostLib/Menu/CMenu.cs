// Stand-in of the host's library: a screen, its theme and its selection.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace VocaluxeLib.Menu
{
    public interface IMenu
    {
        void OnShow();
        bool UpdateGame();
        bool HandleInput(SKeyEvent keyEvent);
        bool HandleMouse(SMouseEvent mouseEvent);
    }

    public abstract class CMenu : IMenu
    {
        protected string[] _ThemeTexts = new string[0];
        protected string[] _ThemeStatics = new string[0];
        protected string[] _ThemeSelectSlides = new string[0];
        protected string[] _ThemeButtons = new string[0];
        protected string[] _ThemeParticleEffects = new string[0];

        protected readonly Dictionary<string, CText> _Texts = new Dictionary<string, CText>();
        protected readonly Dictionary<string, CStatic> _Statics = new Dictionary<string, CStatic>();
        protected readonly Dictionary<string, CSelectSlide> _SelectSlides = new Dictionary<string, CSelectSlide>();
        protected readonly Dictionary<string, CButton> _Buttons = new Dictionary<string, CButton>();
        protected readonly Dictionary<string, CParticleEffect> _ParticleEffects = new Dictionary<string, CParticleEffect>();

        private readonly List<object> _Elements = new List<object>();
        private readonly List<CText> _Lines = new List<CText>();

        public int PartyModeId { get; protected set; } = -1;

        protected abstract int _ScreenVersion { get; }

        /// <summary>
        /// Every element in the order it was made: the theme's texts, statics, select slides,
        /// buttons and particle effects, then those added in code. The host prints them.
        /// </summary>
        public IReadOnlyList<object> Elements
        {
            get { return _Elements; }
        }

        public virtual void Init() { }

        /// <summary>
        /// Reads xmlPath/&lt;class name less its leading C&gt;.xml: a root element holding one element
        /// for each name of the _Theme* arrays, with the attributes X, Y, W, H, Z, Text and Color
        /// ("R G B A" from 0 to 1) as the element needs them; a text's H is its font height.
        /// </summary>
        public virtual void LoadTheme(string xmlPath)
        {
            XElement theme = XElement.Load(Path.Combine(xmlPath, GetType().Name.Substring(1) + ".xml"));
            _Load(theme, _ThemeTexts, _Texts, element => new CText
            {
                X = _Number(element, "X"),
                Y = _Number(element, "Y"),
                H = _Number(element, "H"),
                Text = (string)element.Attribute("Text") ?? string.Empty,
                Color = _Color(element)
            });
            _Load(theme, _ThemeStatics, _Statics, element => new CStatic { Rect = _Rect(element), Color = _Color(element) });
            _Load(theme, _ThemeSelectSlides, _SelectSlides, element => new CSelectSlide { Rect = _Rect(element) });
            _Load(theme, _ThemeButtons, _Buttons, element =>
            {
                var button = new CButton { Rect = _Rect(element) };
                button.Text.X = button.Rect.X;
                button.Text.Y = button.Rect.Y;
                button.Text.H = button.Rect.H;
                button.Text.Text = (string)element.Attribute("Text") ?? string.Empty;
                return button;
            });
            _Load(theme, _ThemeParticleEffects, _ParticleEffects, element => new CParticleEffect());
        }

        /// <summary>
        /// Selects the first visible button or slide unless one is selected already.
        /// </summary>
        public virtual void OnShow()
        {
            if (_GetSelection() == null)
                _MoveSelection(1);
        }

        public virtual bool UpdateGame()
        {
            return true;
        }

        public virtual bool HandleInput(SKeyEvent keyEvent)
        {
            switch (keyEvent.Key)
            {
                case Keys.Up:
                    _MoveSelection(-1);
                    break;
                case Keys.Down:
                    _MoveSelection(1);
                    break;
                case Keys.Left:
                case Keys.Right:
                    int direction = keyEvent.Key == Keys.Left ? -1 : 1;
                    var slide = _GetSelection() as CSelectSlide;
                    if (slide != null)
                        slide.Selection = Math.Max(0, Math.Min(slide.Values.Count - 1, slide.Selection + direction));
                    else
                        _MoveSelection(direction);
                    break;
            }
            return true;
        }

        /// <summary>
        /// Selects the button or slide under the mouse.
        /// </summary>
        public virtual bool HandleMouse(SMouseEvent mouseEvent)
        {
            CSelectable under = _GetSelectables().LastOrDefault(element => CHelper.IsInBounds(element.Rect, mouseEvent));
            if (under != null)
                _SelectElement(under);
            return true;
        }

        public static CText GetNewText(CText text)
        {
            return text.Copy();
        }

        public static CStatic GetNewStatic(CStatic staticElement)
        {
            return staticElement.Copy();
        }

        protected void _AddText(CText text)
        {
            _Elements.Add(text);
        }

        protected void _AddStatic(CStatic staticElement)
        {
            _Elements.Add(staticElement);
        }

        protected void _SelectElement(CSelectable element)
        {
            foreach (CSelectable selectable in _Elements.OfType<CSelectable>())
                selectable.Selected = selectable == element;
        }

        protected bool _IsMouseOverCurSelection(SMouseEvent mouseEvent)
        {
            CSelectable selection = _GetSelection();
            return selection != null && CHelper.IsInBounds(selection.Rect, mouseEvent);
        }

        /// <summary>
        /// For the host's screens and the party bases, which have no theme file: one text a line,
        /// top to bottom.
        /// </summary>
        protected void _ShowLines(IList<string> lines)
        {
            while (_Lines.Count < lines.Count)
            {
                var text = new CText { X = 100f, Y = 100f + _Lines.Count * 50f, H = 40f };
                _Lines.Add(text);
                _AddText(text);
            }
            for (var i = 0; i < _Lines.Count; i++)
            {
                _Lines[i].Visible = i < lines.Count;
                _Lines[i].Text = i < lines.Count ? lines[i] : string.Empty;
            }
        }

        private List<CSelectable> _GetSelectables()
        {
            return _Elements.OfType<CSelectable>().Where(element => element.Visible).ToList();
        }

        private CSelectable _GetSelection()
        {
            return _GetSelectables().FirstOrDefault(element => element.Selected);
        }

        private void _MoveSelection(int direction)
        {
            List<CSelectable> selectables = _GetSelectables();
            if (selectables.Count == 0)
                return;
            int index = selectables.IndexOf(_GetSelection());
            _SelectElement(index < 0 ? selectables[0] : selectables[Math.Max(0, Math.Min(selectables.Count - 1, index + direction))]);
        }

        private void _Load<T>(XElement theme, string[] names, Dictionary<string, T> elements, Func<XElement, T> make)
        {
            foreach (string name in names)
            {
                XElement element = theme.Element(name);
                if (element == null)
                    throw new InvalidDataException(GetType().Name + ": the theme file has no element " + name);
                elements[name] = make(element);
                _Elements.Add(elements[name]);
            }
        }

        private static float _Number(XElement element, string name)
        {
            XAttribute attribute = element.Attribute(name);
            return attribute == null ? 0f : float.Parse(attribute.Value, CultureInfo.InvariantCulture);
        }

        private static SRectF _Rect(XElement element)
        {
            return new SRectF(_Number(element, "X"), _Number(element, "Y"), _Number(element, "W"), _Number(element, "H"), _Number(element, "Z"));
        }

        private static SColorF _Color(XElement element)
        {
            XAttribute attribute = element.Attribute("Color");
            return attribute == null ? new SColorF(1f, 1f, 1f, 1f) : CThemes.ParseColor(attribute.Value);
        }
    }
}
