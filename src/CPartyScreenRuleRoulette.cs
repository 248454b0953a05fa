/*
 * Holds player and duel records for a rule-roulette party mode, plus a base screen whose Init
 * casts the inherited party mode to the roulette type for subclasses.
 */
using System;
using VocaluxeLib.Menu;

namespace VocaluxeLib.PartyModes.RuleRoulette
{
    public class CRoulettePlayer
    {
        public Guid ProfileId;
        public int TablePoints;
        public int SingPoints;
        public int Duels;
        public int Wins;
        public int Jokers;
    }

    public class CRouletteDuel
    {
        public ERule Rule;
        public int TargetScore;
        public CRoulettePlayer Chooser;
        public bool Decided;
        /// <summary>
        /// Players, Scores and Awarded are parallel arrays, each sized by PlayersPerDuel, so one
        /// index refers to one participant.
        /// </summary>
        public CRoulettePlayer[] Players = new CRoulettePlayer[CPartyModeRuleRoulette.PlayersPerDuel];
        public int[] Scores = new int[CPartyModeRuleRoulette.PlayersPerDuel];
        public int[] Awarded = new int[CPartyModeRuleRoulette.PlayersPerDuel];
    }

    public abstract class CPartyScreenRuleRoulette : CMenuParty
    {
        protected new CPartyModeRuleRoulette _PartyMode;

        public override void Init()
        {
            base.Init();
            // The cast runs after base.Init and throws InvalidCastException if the screen's party
            // mode is another type.
            _PartyMode = (CPartyModeRuleRoulette)base._PartyMode;
        }
    }
}
