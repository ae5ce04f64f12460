/*
 * Enumerations shared across the game for screen states, play and menu modes, multiplayer
 * variants, difficulty, powerups, echo and player states, input items and collectible kinds.
 */
namespace Echoes
{
    public enum GameState
    {
        Splash,
		InitSignIn,
		MemorySelect,
		Title,
		Difficulty,
		LevelSelect,
        Mode,
		NumPlayers,
		Instructions,
        CountDown,
        Playing,
        Replay, 
        GameOver,
        Victory,
        LevelComplete,
        GameComplete,
        Editing,
        NameInputInit,
        NameInput,     
        NameInputCleanup,
        HighScores,
        LevelInfo,
		LockedInfo,
		Achievements,
		Credits,
		Pause,
		AchievementInfo,
		Marketing,
		ViewMarketing,
		Upsell,
    }

    /// <summary>
    /// Covers menu destinations such as Overworld, Credits and Options as well as play modes.
    /// HighScores keeps tables for only six of these.
    /// </summary>
    public enum GameMode
    {
        Normal,
        CandyStore,
        Hippy,
        Survival,
        Cooperative,
        Multiplayer,
        Deathwish,
        ShadowStalker,
        Overworld,
        Credits,
        Options,
    }

    public enum MultiplayerType
    {
        ALL_GROW,
        TUG_O_WAR,
        GAUNTLET,
        GAUNTLET_LITE,
        HALF_LIFE,
        BOUNTY,
    }
    
    public enum GameDifficulty
    {
        Easy,
        Medium,
        Hard,
    }

	public enum PowerupType
	{
		NoPowerup,
		TimeFreeze,
		PlayerGhost,
		ExtraLife,
		PulseRing,
		MultiRing,
		Shrink,
		CrystalMagnet,
		Secret,
		Stench,
		/// <summary>
		/// Last follows the real powerup kinds, so its value, 10, equals their count including
		/// NoPowerup.
		/// </summary>
		Last,
	}
	
	public enum EchoState
	{
		Recording,
		Spawning,
		Playing,
		Poisoned,
		Dead,
	}
	
	public enum PlayerState
	{
		Spawning,
		Playing,
		Poisoned,
	}
	/// <summary>
	/// FlyerType and RiserType share the same three member names and values, but they are separate
	/// types and need an explicit cast to convert.
	/// </summary>
	public enum FlyerType
	{
		Crystal,
		Secret,
		Dropped,
	}

	/// <summary>
	/// TextBox parses these names case-insensitively from &lt;tag&gt; markup in its text, so
	/// renaming a member changes which tags resolve.
	/// </summary>
	public enum ControllerItem
	{
		Ok,
		Cancel,
		Pause,
		Replay,
		Reset,
		Up,
		Down,
		Left,
		Right,
		MoveVert,
		MoveHoriz,
		MoveVert2,
		MoveHoriz2,
		LeftShoulder,
		RightShoulder,
		MoveSlow,
		MovementString,		// Required because of the way it's hyphenated on 360.
		MovementString2,       //For PC version - punctuation/controller keys are mapped differently :/  "-" instead of " "
	}

	public enum RiserType
	{
		Crystal,
		Secret,
		Dropped,
	}

}
