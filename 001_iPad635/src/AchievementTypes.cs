/*
 * Enumerations for achievement ranks and achievement kinds; the final member of each equals the
 * number of members before it, leaving out NA.
 */
using Microsoft.Xna.Framework.GamerServices;

namespace Echoes
{
	public enum AchievementRank
	{
		None,
		Bronze,
		Silver,
		Gold,
		JewelEncrusted,
		NUM_RANKS,
	};

	public enum AchievementType
	{
		NA				= -1,
		CoolCat 		= 0,
		SpeedDemon		= 1,
		DareDevil		= 2,
		TreasureSeeker	= 3,
		EchoCenturion	= 4,
		GhostHunter		= 5,
		PulseKing		= 6,
		CandyWizard		= 7,
		Veteran			= 8,
		Champion		= 9,
		NUM_TROPHIES	= 10,
	}
}
