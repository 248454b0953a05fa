/*
 * Holds one rule together with the theme elements of its row: a highlight, three texts and two
 * arrows.
 */
using VocaluxeLib.Menu;

namespace VocaluxeLib.PartyModes.RuleRoulette
{
    internal class CRuleRow
    {
        public ERule Rule;
        public CStatic Highlight;
        public CText Name;
        public CText Description;
        public CText State;
        public CStatic ArrowLeft;
        public CStatic ArrowRight;
    }
}
