// Stand-in of the host program's own party and song screens: the party mode ends by fading to one
// of them, so the stand-in says so and stops.
using VocaluxeLib.Menu;

namespace Host
{
    public class CScreenEnd : CMenu
    {
        protected override int _ScreenVersion
        {
            get { return 1; }
        }

        public override void OnShow()
        {
            base.OnShow();
            _ShowLines(new[] { "The party mode has handed control back to the host." });
        }
    }
}
