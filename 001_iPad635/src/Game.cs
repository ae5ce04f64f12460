/*
 * This is the central game object, created once through the lazy Instance property. It holds the
 * constants, player slots, content and per-level state that the rest of the game reads. The
 * private constructor subscribes to gamer sign-in and sign-out events, which fill or clear two
 * controller slots and may load a map. It also creates the Player objects and chooses a
 * full-screen resolution. Initialize loads the XACT audio banks and then calls base.Initialize,
 * which runs LoadContent; that in turn sizes the text areas to the screen's aspect ratio and
 * builds the bottom "more" text box. Every assignment to gameState goes through a setter that
 * refreshes the on-screen text.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Ixrero;

namespace Echoes {
    public partial class Game : Ixrero.IxreroGame {
        #region Constants
        /// <summary>
        /// LoadContent copies this value into splashTimer when it enters the Splash state.
        /// </summary>
        private const float SPLASH_TIME = 1.0f;
        private const float SHOW_LOADING_TIME = 0.05f;
        private const float MARKETING_TIME = 1.0f;
        private const float MARKETING_TIME_LONG = 2.0f;
        private const float UPSELL_SHOW_TIME = 420f;
        /// <summary>
        /// These three defaults are the only values passed to UpdateScreenAdjustment in
        /// LoadContent.
        /// </summary>
        public const float DEFAULT_TV_OFFSET_X = 0;
        public const float DEFAULT_TV_OFFSET_Y = 0;
        public const float DEFAULT_TV_SCALE = 0.77f;

        public const float PowerUpMessageTime = 0.5f;
        public const float VICTORY_TIME = 1.5f;
        public const float VICTORY_SCALE_TIME = 1.0f;
        public const float GAME_OVER_TIME = 1.2f;
        public const float GAME_OVER_TIME_JUMP_1 = 0.9f;
        public const float GAME_OVER_TIME_JUMP_2 = 0.6f;
        public const float GAME_OVER_TIME_JUMP_3 = 0.3f;
        public const float PLAYER_SCORE_SCALE = 1.0f;
        public const float PLAYER_SCORE_PULSE = 1.0f;
        public const float PopUpMessageTime = 3.0f;
        public const float PopUpMessageSlideTime = 0.5f;
        public const float ARROW_BOUNCE_INTERVAL = 1.0f;
        public const float ARROW_BOUNCE_HEIGHT = 20f;
        public const float ScoreUpMessageTime = 0.5f;

        /// <summary>
        /// MAX_PLAYERS sets how many Player objects the constructor creates. The sign-in handlers
        /// index player[0] and player[1], so it must stay at least 2.
        /// </summary>
        public const int MAX_CONTROLLERS = 4;
        public const int MAX_PLAYERS = 2;
        public const int MIN_PLAYERS = 2;

        //new modes

        //survival
        public const int SURVIVAL_CRYSTAL_SCORE_BONUS = 5;
        public const int SURVIVAL_KILL_SCORE_BONUS = 10;
        public const int SURVIVAL_CLEAR_SCORE_BONUS = 250;
        /// <summary>
        /// 10 × 60 evaluates to 600.
        /// </summary>
        public const float SURVIVAL_MAX_TIME = 10f * 60f;
        //gauntlet
        public const int GAUNTLET_SCORE_TO_WIN = 8;
        //bounty
        public const int BOUNTY_SCORE_TO_WIN = 13;
        public const int BOUNTY_TOTAL_CRYSTALS = 25;
        //tug o war
        public const int TUG_O_WAR_SCORE_TO_WIN = 6;
        //clockwork echo
        public const float FREEZE_SLOW_DOWN_TIME = 0.5f;

        private const float trophyMaxMoveFrom = 0.02f;
        private const float trophyMaxMoveDelta = 0.15f;
        private const float trophyMinMoveDelta = 0.01f;
        private const float trophyBounceDuration = 0.5f;
        private const float FREEZE_ADJUST = 0.016666668f;
        private const float IMAGE_SCALE = 0.5555556f;
        private const float UI_SCALE = 1.2f;
        public const float BASE_SURVIVAL_TIME = 10f;
        public const float BONUS_SURVIVAL_TIME = 2f;
        public const float PENALTY_SURVIVAL_TIME = 4f;
        public const float BASE_CANDY_STORE_TIME = 60f;
        public const float CANDY_STORE_YELLOW_WARNING = 15f;
        public const float CANDY_STORE_RED_WARNING = 5f;
        public const float BASE_BOUNTY_TIME = 60f;
        public const float BOUNTY_YELLOW_WARNING = 15f;
        public const float BOUNTY_RED_WARNING = 5f;
        #endregion

        #region Annoucements
        public List<Announcement> pendingAnouncement = new List<Announcement>();

        #endregion

        #region New mode properties

        private bool isActive = false;
        public bool active { get { return isActive; } }
        /// <summary>
        /// Multiplayer and Cooperative modes allow a second sign-in wherever the game is. Overworld
        /// allows it only on the two named multiplayer maps, matched by exact CompareTo equality.
        /// Every other mode returns false.
        /// </summary>
        private bool MultiplayerCanSignIn() {
            if (mode == GameMode.Multiplayer || mode == GameMode.Cooperative) { return true; }
            if (mode == GameMode.Overworld) {
                // The level name can be null before any level is loaded, and calling CompareTo on
                // it would throw, so that case returns false first.
                if (currentLevelName == null) {
                    return false;
                }
                if (currentLevelName.CompareTo("MultiplayerSelectMap") == 0) {
                    return true;
                }
                if (currentLevelName.CompareTo("MultiplayerMap") == 0) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 255 marks an empty slot. The sign-in handlers fill and clear these slots and mirror each
        /// value into the matching Player's controllerNum.
        /// </summary>
        public int primaryPlayer = 255;
        public int secondaryPlayer = 255;
        public int GhostedPlayer = 255;

        private bool attemptP2SignIn;

        public GameMode mode = GameMode.Overworld;
        public GameDifficulty difficulty;

        /// <summary>
        /// The first gamer to sign in takes the primary slot and the second takes the secondary
        /// slot. Once both are held, further sign-ins change nothing. For example, if controller 2
        /// signs in first, primaryPlayer becomes 2 and player[0].controllerNum becomes 2.
        /// </summary>
        private void Gamer_SignedIn(object sender, SignedInEventArgs e) {
            int playerIndex = (int)e.Gamer.PlayerIndex;
            if (primaryPlayer == 255) {
                primaryPlayer = playerIndex;
                player[0].controllerNum = primaryPlayer;
                // While the game is in level select, initial sign-in or memory select, only the
                // slot is recorded; in any other state, save data is loaded and the game jumps to
                // ModeMap.
                if (gameState != GameState.LevelSelect && gameState != GameState.InitSignIn && gameState != GameState.MemorySelect) {
                    // Save data is loaded before ModeMap is loaded.
                    LoadPlayerSaveData();
                    LoadLevel("ModeMap", GameMode.Overworld);
                }               
            } else if (secondaryPlayer == 255) {
                secondaryPlayer = playerIndex;
                player[1].controllerNum = secondaryPlayer;
                // A second player joining reloads MultiplayerMap only in Multiplayer mode and only
                // outside the same three states.
                if (gameState != GameState.LevelSelect && gameState != GameState.InitSignIn && gameState != GameState.MemorySelect
                    && mode == GameMode.Multiplayer) {
                    LoadLevel("MultiplayerMap", GameMode.Overworld);
                }
            }
        }

        /// <summary>
        /// Only the slot whose controller index matches the departing gamer is cleared, and its
        /// Player's controllerNum is reset to 255. A gamer in neither slot leaves everything
        /// unchanged. A freed primary slot is not refilled from the secondary slot; the next
        /// sign-in takes it.
        /// </summary>
        private void Gamer_SignedOut(object sender, SignedOutEventArgs e) {
            if (primaryPlayer == (int)e.Gamer.PlayerIndex) {
                primaryPlayer = 255;
                player[0].controllerNum = primaryPlayer;
                attemptP2SignIn = false;
            } else if (secondaryPlayer == (int)e.Gamer.PlayerIndex) {
                secondaryPlayer = 255;
                player[1].controllerNum = secondaryPlayer;
                attemptP2SignIn = false;
            }
        }

        #endregion

        #region particles
        /// <summary>
        /// The first read of Particles creates the system and loads its effects file; later reads
        /// return that same instance.
        /// </summary>
        Particle partSys = null;
        public Particle Particles {
            get {
                if (partSys == null) {
                    partSys = new Particle();
                    partSys.LoadParticleEffects("Content/Particles/particles.xml",
                        base.Content, base.GraphicsDevice,
                        "Particles");
                }
                return partSys;
            }
        }
        
        /// <summary>
        /// This is a second, independent Particle instance loaded from the same file under the same
        /// name, so UI effects and world effects are held in separate systems.
        /// </summary>
        Particle uiPartSys = null;
        public Particle UIParticles {
            get {
                if (uiPartSys == null) {
                    uiPartSys = new Particle();
                    uiPartSys.LoadParticleEffects("Content/Particles/particles.xml",
                        base.Content, base.GraphicsDevice,
                        "Particles");
                }
                return uiPartSys;
            }
        }
        #endregion

        #region Custom Game Volumes
        public ReplayManager replayMan;
        public ScreenEffectManager ScreenEffects;
        public ScreenTransitionEffectManager ScreenTransitionEffects;
        #endregion

        #region XNA audio
        public SpriteBatch spriteBatch;
        public AudioEngine audioEngine;
        public WaveBank waveBank;
        public SoundBank soundBank;
        public WaveBank streamingWaveBank;
        public Cue currentSong = null;
        public GameMode pendingMode;

        #endregion

        #region Echoes
        public List<Crystal> crystalList = new List<Crystal>();
        public List<Crystal> droppedCrystalList = new List<Crystal>();
        public List<Echo> echoList = new List<Echo>(); 
        public List<PulseRing> pulseRingList = new List<PulseRing>();
        public List<Zone> zoneList = new List<Zone>();
        public List<Crack> crackList = new List<Crack>();
        public List<Flyer> flyerList = new List<Flyer>();
        public List<Riser> riserList = new List<Riser>();
        /// <summary>
        /// The constructor fills this list with MAX_PLAYERS entries, indexed by player number.
        /// </summary>
        public List<Player> player = new List<Player>();

        private bool replaySaveAllowed = false;
        private bool replayFastestAllowed = false;
        public bool bloodCurdlingScreams = false;

        public Texture2D lifeTexture;
        public Texture2D uiTimerTexture;
        public Texture2D uiCrystalTexture;
        public Texture2D uiJackpotTexture;
        public Texture2D uiSurvivalTexture;
        public Texture2D uiClockworkTexture;
        public Texture2D separatorTexture;
        public Texture2D splashScreen;

        public Level level = new Level();
        public TrailGroup TrailGroup = new TrailGroup();

        /// <summary>
        /// This is the backing store for gameState. Writing to it directly would skip the
        /// UpdateScreenText refresh that the property performs. Its initial LevelSelect value is
        /// replaced by Splash in the constructor.
        /// </summary>
        private GameState __gameState_HIDDEN = GameState.LevelSelect;

        GameState gameState {
            get {
                return __gameState_HIDDEN;
            }

            // The refresh runs on every assignment, even when the new state equals the old one.
            set {
                __gameState_HIDDEN = value;
                UpdateScreenText();
            }
        }

        private bool haveUpdatedLoadingText = false;
        private float splashTimer = 0.0f;
        private int marketingCounter = 0;
        private float marketingTimer = 0.0f;
        private int viewMarketingIndex = 0;
        private int viewUpsellIndex = 0;
        private bool trialOver = false;
        private bool isInReplay;

        //new textures
        public List<Texture2D> winTexture;
        public List<Texture2D> instructionTexture;
        public List<Texture2D> countdownTexture;
        public List<Texture2D> marketingTexture;
        public List<Texture2D> upsellTexture;
        public Texture2D replayTexture;
        public Texture2D blackTexture;
        public Texture2D gameOverTexture;
        public Texture2D levelCompleteTexture;
        public Texture2D titleTexture;
        public Texture2D arrowTexture;
        public Texture2D trophyTexture;
        public Texture2D ropeTexture;

        private Texture2D HUDbottom;
        private Texture2D HUDtime;
        private Texture2D HUDtop;
        private Texture2D HUDhelp;
        private Texture2D HUDoptions;
        private Texture2D HUDspace;
        private Texture2D HUDspaceLarge;
        private Texture2D HudPopUp;

        // Textboxes
        public TextBox levelNameBox = null;
        public TextBox profileNameBox = null;    
        public TextBox scoreBox = null;
        public TextBox timeBox = null;
        public TextBox screenBox = null;
        public TextBox moreBox = null;
        public TextBox bigMoreBox = null;
        public TextBox lifeBox = null;
        public TextBox winBox = null;
        public Vector2 moreBoxDefaultPos;

        public TimeSpan levelTime = new TimeSpan(0);
        public TimeSpan totalLevelTime = new TimeSpan(0);
        public TimeSpan echoLevelTime = new TimeSpan(0);
        public TimeSpan runTime = new TimeSpan(0);
        
        public float victoryTimer;
        public float gameOverTimer;
        /// <summary>
        /// Each pop-up has a down and an up position at the same X. The down positions have
        /// negative Y, which places them above the top edge.
        /// </summary>
        public Vector2 popUpUnlockMessageDownPos = new Vector2(220, -80);
        public Vector2 popUpUnlockMessageUpPos = new Vector2(220, 80);
        public Vector2 popUpMessageDownPos = new Vector2(280, -50);
        public Vector2 popUpMessageUpPos = new Vector2(280, 50);
        public float PopUpTimer;
        public AchievementType popUpType;
        public AchievementRank popUpRank;
        public GameMode popUpUnlockMode;
        public int popUpUnlockLevel;
        public MultiplayerType popUpUnlockMultiType;

        //new modes stuff
        public int levelIndex = 0;
        string currentLevelName;
        public int currentLevelUnlockNum = 0;
        public int coopRound = 0;  //cooperative mode determines controls based off round number, and swaps them when player dies

        public List<Texture2D> miniTextures;
        public Texture2D lockTexture;
        public Texture2D trialLockTexture;
        public float survivalTimer = 0.0f;
        public float candyStoreTimer = 0.0f;
        public float bountyTimer = 0.0f;

        private bool inClockworkMap;
        private float clockworkMapTime;

        private LevelProgresser progress;
        private int currentLevel;
        private float CountDownTimer;
        private float currentTrophyRatio;
        private float trophyBounceTimer;

        private CreditsScreen m_credits;
        private bool quitFromLinkZone;
        private bool quitConfirm;

        private int totalFrames;
        private double elapsedTime;
        private double frameRate;
        private int totalCrystalCount;

        private int raskullsImage = -1;
        private int fridaysImage = -1;
        private int imageCatgory = -1;

        public string highScoreName = "";
        public int highScorePos = -1;

        /// <summary>
        /// This field holds the single instance handed out by Instance.
        /// </summary>
        static Game instance;
        #endregion

        Vector2 screenPos;
        Vector2 optionsPos;
        Vector2 screenBGPos;
        Vector2 optionsBGPos;

        public float ArrowTimer = 0.0f;

        private bool ScreenTransition = false;

        public SpriteFont font;
        public SpriteFont imgFont;

        string lastOverworldLevel;
        public Vector2 lastOverworldPos;

        public int crystalsCollected = 0;
        public int totalCrystalsCollected = 0;
        public int totalCrystalsSpawned = 0;

        public Matrix SpriteScale;
        public Matrix ParticleScale;

        /// <summary>
        /// This rectangle is laid out for an 800×600 screen. LoadContent derives textArea from it
        /// by widening it to the real aspect ratio.
        /// </summary>
        public Rectangle defaultTextArea = new Rectangle(30, 10, 740, 580);
        public Rectangle textArea;

        public Color txtColour = new Color(214, 197, 169);

        /// <summary>
        /// This full 800×600 background rectangle is widened into textBGArea in the same way.
        /// </summary>
        public Rectangle defaultTextBGArea = new Rectangle(0, 0, 800, 600);
        public Rectangle textBGArea;

        public Color bkgColour = new Color(255, 245, 200);

        int numPlayers = 2;

        public float FreezeTimer = 0.0f;
        public int UnfrozenPlayer;
        private float freezeAmount = 0.5f;

        int levelUnlock;

        public Vector2 TVScreenOffset;
        public float TVScreenScale;

        /// <summary>
        /// The constructor is private, so the object can only be created through Instance. The
        /// handlers are attached to static events, and the Player list is built before any level or
        /// screen state is set.
        /// </summary>
        private Game() {
            Microsoft.Xna.Framework.GamerServices.SignedInGamer.SignedIn += new EventHandler<SignedInEventArgs>(Gamer_SignedIn);
            Microsoft.Xna.Framework.GamerServices.SignedInGamer.SignedOut += new EventHandler<SignedOutEventArgs>(Gamer_SignedOut);

            for (int i = 0; i < MAX_PLAYERS; i++) {
                player.Add(new Player(i));
            }

            // The back buffer format and full-screen flag are set before SetupScreenSize picks the
            // resolution and applies the changes.
            GraphicsManager.PreferredBackBufferFormat = SurfaceFormat.Color;
            GraphicsManager.IsFullScreen = true;

            SetupScreenSize();
            
            Content.RootDirectory = "Content";
            IsMouseVisible = true;

            //level select map or main game
            lastOverworldLevel = "ModeMap";
            lastOverworldPos = new Vector2(400f, 300f);
            levelUnlock = -1;

            // Assigning through the property also runs UpdateScreenText.
            gameState = GameState.Splash;
        }

        /// <summary>
        /// A mode replaces the current best only when its height and width are both at least as
        /// large, so the result depends on enumeration order. For example, 1024×768 followed by
        /// 1280×720 keeps 1024×768, because 720 &lt; 768. If no modes are listed, both values stay
        /// 0 and nothing is applied.
        /// </summary>
        public void SetupScreenSize() {
            int height = 0;
            int width = 0;
            DisplayModeCollection SupportedModes;
            SupportedModes = GraphicsAdapter.DefaultAdapter.SupportedDisplayModes;
            foreach (DisplayMode mode in SupportedModes) {
                if (mode.Height >= height && mode.Width >= width) {
                    height = mode.Height;
                    width = mode.Width;
                }
            }
            if (height != 0 && width != 0) {
                GraphicsManager.PreferredBackBufferHeight = height;
                GraphicsManager.PreferredBackBufferWidth = width;
                GraphicsManager.ApplyChanges();
            }
        }

        private void InitMenus() {
        }

        public List<string> Tips = new List<string>();

        private int m_initButtonPress = -1;

        /// <summary>
        /// The first access constructs the game; every later access returns the same object.
        /// </summary>
        public static Game Instance {
            get {
                if (instance == null) {
                    instance = new Game();
                }
                return instance;
            }
        }

        public List<Controller> controller = Controller.Instance;

        public string pendingLevel = "";

        /// <summary>
        /// The engine has to exist before the wave and sound banks, because both take it as their
        /// first argument.
        /// </summary>
        protected override void Initialize() {

            // Loading XACT3
            audioEngine = new AudioEngine("Content\\Audio\\GameAudio.xgs");
            waveBank = new WaveBank(audioEngine, "Content\\Audio\\Wave Bank.xwb");
            soundBank = new SoundBank(audioEngine, "Content\\Audio\\Sound Bank.xsb");
            // The streaming bank is opened at offset 0 with a packet size of 256.
            streamingWaveBank = new WaveBank(audioEngine, "Content\\Audio\\Streaming Bank.xwb", 0, 256);

            audioEngine.Update();

            // XNA's base.Initialize calls LoadContent, so content is loaded before InitMenus runs
            // and before the Splash state is set again below.
            base.Initialize();

            InitMenus();

            gameState = GameState.Splash;
        }

        // Color of players based off of their ID
        public readonly Color[] playerTint = new Color[] { new Color(180, 255, 120), Color.Khaki, Color.Pink, new Color(180, 120, 255) };

        protected override void LoadContent() {
            spriteBatch = new SpriteBatch(GraphicsDevice);

            // Splash Screen
            splashScreen = Content.Load<Texture2D>("Levels\\Splash");

            // We update in case they're using widescreen
            float ratio = GraphicsDevice.Viewport.AspectRatio * 600.0f;
            int textOffset = (int)((ratio - 800) / 2.0f);

            textArea = new Rectangle(defaultTextArea.X - textOffset, defaultTextArea.Y,
                defaultTextArea.Width + textOffset * 2, defaultTextArea.Height);
            textBGArea = new Rectangle(defaultTextBGArea.X - textOffset, defaultTextBGArea.Y,
                defaultTextBGArea.Width + textOffset * 2, defaultTextBGArea.Height);

            // The default TV offset and scale are applied here, before any text box is positioned.
            UpdateScreenAdjustment(new Vector2(DEFAULT_TV_OFFSET_X, DEFAULT_TV_OFFSET_Y), DEFAULT_TV_SCALE);
            
            font = Content.Load<SpriteFont>("Font//HughBrush");
            imgFont = Content.Load<SpriteFont>("Font//xboxControllerSpriteFont");

            HUDspace = Content.Load<Texture2D>("Textures\\HUD_Spacebar");

            moreBox = new TextBox();
            moreBox.font = font;
            moreBox.imgFont = imgFont;
            moreBox.minSize.X = 400.0f;
            moreBox.minSize.Y = 35.0f;
            moreBox.alignment = TextBox.Alignment.CenterH | TextBox.Alignment.CenterV | TextBox.Alignment.Bottom;
            // This is the horizontal centre of textArea at its bottom edge. In the 16:9 example it
            // is -103 + 1006 / 2 = 400, so the box stays centred on 400 at any aspect ratio.
            moreBoxDefaultPos = new Vector2(textArea.Left + (textArea.Right - textArea.Left) / 2, textArea.Bottom);
            moreBox.position = moreBoxDefaultPos;
            // The background is centred on textBGArea (-133 + 1066 / 2 = 400 at 16:9) but uses
            // textArea's bottom for Y.
            moreBox.bgPosition = new Vector2((textBGArea.Left + (textBGArea.Right - textBGArea.Left) / 2), textArea.Bottom);
            moreBox.txtColour = txtColour;
            moreBox.bkgColour = bkgColour;
            moreBox.bgTexture = HUDspace;

            // The splash state and its timer are set here; after base.Initialize returns,
            // Initialize assigns Splash once more.
            gameState = GameState.Splash;
            splashTimer = SPLASH_TIME;

            base.LoadContent();
        }
    }
}
