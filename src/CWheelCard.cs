using VocaluxeLib.Menu;

namespace VocaluxeLib.PartyModes.RuleRoulette
{
    /// <summary>
    /// Display elements for one card of the wheel: the frame of the highlighted card, the box and
    /// the rule's name.
    /// </summary>
    internal class CWheelCard
    {
        public CStatic Active;
        public CStatic Box;
        public CText Name;
    }
}
