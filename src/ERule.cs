/*
 * Declares the rules offered by the roulette and the three states each rule can be given on the
 * rules screen.
 */
namespace VocaluxeLib.PartyModes.RuleRoulette
{
	public enum ERule {
		ShortSong,
		Medley, 
		DoublePack,
		DuetOnly,
		FreeChoice,
		UnderdogChoice,
		GoldRush,
		PerfectLines,
		TargetScore,
		Reverse,
		Teamwork,
		DoubleWin,
		DoublePoints,
		Blitz,
		AllOrNothing,
		PointSteal,
		LeadCounts,
		Underdog,
		JokerRain,
		NoNet
	}

	public enum ERuleState { Random, Always, Never }
}
