/*
 * Adds a Tell a Friend action to the Game partial class, along with static state for the
 * multiplayer type, a keyboard string, a debug tip index and a shared Random. It also declares the
 * types for tips and announcements.
 */
using System;
using Ixrero;
using Ixrero.GamerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace Echoes
{
	public partial class Game : IxreroGame
	{
		public void TellAFriend()
		{
			// Any exception from the compose call ends in the same sign-in message box, whatever
			// caused it.
			try
			{
				Guide.ShowComposeMessage((PlayerIndex)primaryPlayer, "Check out Ixrero Echoes on Community Games.  It's awesome!", null);
			}
			catch
			{
				GuideHelper.BeginShowMessageBox((PlayerIndex)primaryPlayer, "Unable to Tell a Friend", "You must be signed into Live to use this feature.", new string[] { "OK" }, 0, MessageBoxIcon.None, null, null);
			}
		}
		
		public static MultiplayerType multiplayerType = MultiplayerType.BOUNTY;
		static string keyboardString = "";
		static int debugTipIndex = 0;

		/// <summary>
		/// A single static instance shared by every caller of Game.random.
		/// </summary>
		public static Random random = new Random();

		
		private struct TipPair
		{
			public TipIndex index;
			public int chance;
			public TipPair(TipIndex index, int chance)
			{
				this.index = index;
				this.chance = chance;
			}
		}

		private enum TipIndex
		{
			GENERAL_MOVE_SLOWLY,
			GENERAL_GO_FAST,
			GENERAL_FAST_COLLISION,
			GENERAL_BLOCK_CORRIDOR,

			ARCADE_SACRIFICE_LIFE, 
			ARCADE_REPLAY_RUN,
			ARCADE_REPLAY_FASTEST,
			ARCADE_SLOW_DOWN,

			JACKPOT_DECISIVE,
			JACKPOT_CUT_LOSES,
			JACKPOT_STRATEGIZE,

			SURVIVAL_LOW_TIME,
			SURVIVAL_LONG_CHAIN,
			SURVIVAL_CLEAR,
			SURVIVAL_GRAB_CRYSTALS,

			CLOCKWORK_RELAX,
			CLOCKWORK_TAKE_TIME,
			CLOCKWORK_ANALOGUE,

			DUEL_GAUNTLET,
			DUEL_TUG_O_WAR,
			DUEL_BOUNTY,
			DUEL_PUSH,
			DUEL_POWER_UPS,

			MENU_BONUS_MODES,
			MENU_TROPHY_RANKS,
			MENU_TROPHY_SCREEN,

			AD_LIKE,
			AD_LOVE,
			AD_RASKULLS,

			HUMOUR_SLOUCHING,
			HUMOUR_REAL_LIFE,
			HUMOUR_BACKSTORY,
			/// <summary>
			/// MAX_TIP follows the last real tip, so its value equals the number of tips, 32.
			/// </summary>
			MAX_TIP
		}

		public struct Announcement
		{
			public AchievementType type;
			public AchievementRank rank;
			public GameMode mode;
			public int level;
			public MultiplayerType multi;
		}

	}
}
