using VocaluxeLib.Menu;

namespace VocaluxeLib.PartyModes.RuleRoulette
{
    /// <summary>
    /// Display elements for one row of the table: highlight, avatar, rank, name and table points.
    /// </summary>
    internal class CTableRow
    {
        public CStatic Highlight;
        public CStatic Avatar;
        public CText Pos;
        public CText Name;
        public CText Points;
    }
}
