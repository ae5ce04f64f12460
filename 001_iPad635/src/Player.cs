/*
 * Runs one player character: it reads that player's controller stick into a damped velocity, turns
 * the sprite toward its motion, records replay snapshots and the echo trail, and settles
 * collisions with the level, the other players, pulse rings and zones. The player moves between
 * three states: Spawning (a timed swirl, always safe), Playing, and Poisoned (frozen until the
 * ring that poisoned it is ready to clear). Powerups are countdown timers that Update lowers each
 * frame and that Draw and the scale getters read. LoadContent fills static textures that Init and
 * Draw index, so it must run before them. The game mode and multiplayer type decide how
 * collecting, scoring and being hit turn out.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Ixrero;

namespace Echoes {
	public class Player : CollidableObject {
		/// <summary>
		/// Hat scale for each hatSize index: 11 entries, from 1 to 2.25 in 0.125 steps.
		/// ChangeHatSize clamps hatSize to 0..10, and the GAUNTLET cap INIT_HAT_SCALE + 10 equals
		/// the last index.
		/// </summary>
		private static readonly float[] hatScales = { 1f, 1.125f, 1.25f, 1.375f, 1.5f, 1.625f, 1.75f, 1.875f, 2f, 2.125f, 2.25f };
		private const int INIT_HAT_SCALE = 0;
		private const float HAT_DELTA = 0.125f;
		private const float MIN_SUCK_SCALE = 0.5f;
		private const float MAX_SUCK_SCALE = 5f;

		private const float MAX_ROTATION = (float) Math.PI / 2f;
		/// <summary>
		/// Roughly 0.556; it maps the source textures down to on-screen size.
		/// </summary>
		private const float IMAGE_SCALE = 250f / 450f;
		private const int NUM_SUCK_WAVES = 6;
		private const float SUCK_WAVE_OVERLAP = 0.5f;
		/// <summary>
		/// Seconds Update waits after the last rise in the pending close-shave count before it
		/// grants the DareDevil rank.
		/// </summary>
		private const float CLOSE_SHAVE_PENDING_TIME = 1f;
		
		public const float STILL_SAFE_TIME = 0.1f;
		public const float STILL_SAFE_AFTER_HIT_TIME = 0.25f;
		public const float SAFE_ZONE_BUFFER = 5f;

		private const float GHOST_SPIN_UP_TIME = 1f;
		private const float GHOST_SPIN_RATE = -6f * (float)Math.PI / 180f;

		public const float MIN_SCALE = 1f;
		public const float MAX_SCALE = 5f;
		public const float MAX_ROT = 360f;
		public const int MAX_ALPHA = 255;
		public const float SPAWN_TIME = 1f;
		public const float CRYSTAL_FLYER_SPEED = 25f;
		public const float BIG_SCALE = 2f;

		public static readonly float SUCK_STRENGTH = 1.5f;
		public static readonly float BLOW_STRENGTH = 1.5f;
		public static readonly float SLOW_SPEED = 0.25f;
		public const float minTravelSnap = 3f;
		public const float SnapshotFrequency = 0.05f;
		public const float radius = 21f;
		public const float moveSpeed = 7.5f;
		/// <summary>
		/// Each moving frame sets vel = 0.7 * vel + 0.3 * stick. While the stick is held steady,
		/// vel tends toward the stick value, because 0.3 / (1 - 0.7) = 1.
		/// </summary>
		public const float moveDampen = 0.7f;
		/// <summary>
		/// The rotation blend factor runs from this value at rest up to maxRotDampen at full speed
		/// (animSpeed 1).
		/// </summary>
		public const float minRotDampen = 0.05f;
		public const float maxRotDampen = 0.3f;
		/// <summary>
		/// Milliseconds of animTime per shoe frame in Draw.
		/// </summary>
		const int animTicksPerFrame = 30;

		public const float timeFreezeLength = 3f;
		public const float ghostLength = 4f;
		public const float extraLifeLength = 0.5f;
		public const float pulseRingLength = 0.5f;
		public const float crystalSuckLength = 5f;
		public const float playerBlowLength = 5f;
		public const float hurtFlashLength = 0.1f;
		public const float collectedFlashLength = 0.5f;
		public const float shrinkLength = 8f;

		/// <summary>
		/// During shrink mode the player drops to 0.4 scale in the first 0.25 s of the 8 s timer
		/// and eases back to full size over its last 1.5 s.
		/// </summary>
		const float shrinkSize = 0.4f;
		const float shrinkDown = 0.25f;
		const float shrinkUp = 1.5f;

		public Vector2 pos;
		public Vector2 lastPos;
		public Vector2 startPos;
		public float rot;
		public Vector2 rotVec;
		public Vector2 vel;

		static List<Texture2D> textureList = null;
		public static List<Texture2D> colourHatTexture;
		static List<Texture2D> swirlTexture;

		public static Texture2D defaultHatTexture;
		public static Texture2D invincibleHatTexture;
		public Texture2D hatTexture;
		public static Texture2D suckTexture;
		public static Texture2D blowTexture;
		public static Texture2D bladesTexture;

		public static Texture2D painTexture;
		public static Texture2D hatGlowTexture;

		/// <summary>
		/// Advances by real time scaled by speed, so the shoe animation steps faster when the
		/// player moves faster.
		/// </summary>
		TimeSpan animTime;

		ColSphere col;
		int score;
		int lives;

		float travelled;
		float justHurt;
		float justCollected;
		int playerNum;
		public int controllerNum;

		int killsThisFrame;
		int crystalsInRow;
		int maxCrystalsInRow;
		int closeShavesThisFrame;
		int closeShavesPendingAward;
		float closeShavePendingTimer;

		float stillSafeTimer;
		float stillSafeMax;

		int echoesKilledInRow;
		int magnetYield;
		bool inSafeZone;
		/// <summary>
		/// Counts nested OnCollide re-checks within one frame; Update resets it before each level
		/// collision pass.
		/// </summary>
		int collisionDepth;
		/// <summary>
		/// Floor for the hat size in GAUNTLET_LITE; it can rise by one per respawn and ResetHatSize
		/// adds it back.
		/// </summary>
		int minGauntletHatSize;

		PlayerState state;
		public float spawnTimer;

		Cue sawSound;

		int hatSize;
		/// <summary>
		/// Hat size saved by ResetHatSize just before a reset; Update sizes the respawn pulse ring
		/// from it.
		/// </summary>
		int prevHatSize;
		
		ParticleEmitter dustEmitter;

		Echo currentEcho;
		TimeSpan m_timeSinceLastSnap;
		float travelledSinceLastSnap;

		public float ExtraLifeTimer;
		public float ShrinkModeTimer;
		public float SuckTimer;
		public float BlowTimer;
		public Vector2 ExtraLifePos;
		public float PlayerGhostModeTimer;
		public float PlayerGhostRotAdd;

		PulseRing poisonFromRing;

		public int multiplayerWins;

		/// <summary>
		/// Sets only the index and hat size. Init must run before Update or Draw, because it
		/// creates col, currentEcho and dustEmitter.
		/// </summary>
		public Player(int num) {
			playerNum = num;
			prevHatSize = hatSize = INIT_HAT_SCALE;
		}

		public void Init(float x, float y, bool resetScore, int controller) {
			Init(new Vector2(x, y), resetScore, controller);
		}
		
		/// <summary>
		/// Places the player and starts the spawn swirl. With resetScore true, score, hat and
		/// powerups are zeroed. With false, this is a respawn, and the multiplayer type decides how
		/// much score and hat survive the death.
		/// </summary>
		public void Init(Vector2 position, bool resetScore, int controller) {
			ResetSounds();
			controllerNum = controller;
			pos = new Vector2(position.X, position.Y);
			lastPos = pos;
			startPos = pos;
			rot = 0f;
			col = new ColSphere(new Vector3(pos, 0f), radius);
			vel = Vector2.Zero;
			rotVec = -Vector2.UnitY;
			if (resetScore) {
				ResetHatSize();
				score = 0;
				ExtraLifeTimer = 0;
				ShrinkModeTimer = 0;
				SuckTimer = 0;
				BlowTimer = 0;
				minGauntletHatSize = 0;
				PlayerGhostModeTimer = 0;
				PlayerGhostRotAdd = 0;
				justHurt = 0;
			} else {
				switch(Game.multiplayerType) {
					// Each death costs one hat step and one point, e.g. score 3 with hat 3 becomes
					// score 2 with hat 2. At score 0 nothing changes.
					case MultiplayerType.ALL_GROW:
						if (score > 0) {
							ChangeHatSize(-1);
							score--;
						}
						break;
					case MultiplayerType.GAUNTLET:
						ResetHatSize();
						score = 0;
						break;
					// The floor rises by one only if the hat had grown past it, then ResetHatSize
					// puts the hat back at that floor. Example: floor 0, hat 3 becomes floor 1,
					// hat 1, score 1.
					case MultiplayerType.GAUNTLET_LITE:
						if(hatSize > minGauntletHatSize) {
							minGauntletHatSize++;
						}
						ResetHatSize();
						score = minGauntletHatSize;
						break;
					// Reset first so the halved score regrows the hat from its base, e.g. score 7
					// becomes 3 (integer division) with hat 3.
					case MultiplayerType.HALF_LIFE:
						ResetHatSize();
						score = score / 2;
						ChangeHatSize(score);
						break;
				}

			}

			// IsOutOfGame tests lives < 0, so the player takes one more hit than this count, e.g.
			// Hard survives its first hit at 0 lives and is out on the second.
			switch (Game.Instance.difficulty) {
				case GameDifficulty.Easy:
				default:
					lives = 3;
					break;
				case GameDifficulty.Medium:
					lives = 2;
					break;
				case GameDifficulty.Hard:
					lives = 1;
					break;
			}
			animTime = TimeSpan.Zero;
			travelled = 0f;
			justCollected = 0f;

			// A fresh echo for the new life; the old one only reaches the game through
			// OnCrystalCollected.
			currentEcho = new Echo();
			m_timeSinceLastSnap = new TimeSpan(0);
			travelledSinceLastSnap = 0f;
			// AddEmitter creates the emitter only once, so repeated respawns reuse it instead of
			// piling up trails.
			AddEmitter();
			dustEmitter.paused = true;

			killsThisFrame = 0;
			crystalsInRow = 0;
			maxCrystalsInRow = 0;
			closeShavesThisFrame = 0;
			closeShavesPendingAward = 0;
			closeShavePendingTimer = 0f;
			stillSafeTimer = 0f;
			stillSafeMax = 0f;
			echoesKilledInRow = 0;
			magnetYield = 0;
			inSafeZone = false;
			// Update keeps the player safe and skips movement until spawnTimer runs out.
			state = PlayerState.Spawning;
			spawnTimer = SPAWN_TIME;

			//multiplayer hats!
			if(Game.Instance.GetMode() == GameMode.Multiplayer || Game.Instance.GetMode() == GameMode.Cooperative || Game.Instance.GetMode() == GameMode.Overworld) {
				// Needs colourHatTexture from LoadContent. Player numbers beyond its four entries
				// fall back to the default hat.
				if(playerNum < colourHatTexture.Count) {
					hatTexture = colourHatTexture[playerNum];
				} else {
					hatTexture = defaultHatTexture;
				}
			}
		}

		/// <summary>
		/// Stops and releases the saw cue only while it is playing; a cue that is not playing stays
		/// referenced.
		/// </summary>
		public void ResetSounds() {
			if(sawSound != null && sawSound.IsPlaying) {
				sawSound.Stop(AudioStopOptions.AsAuthored);
				sawSound = null;
			}
		}

		/// <summary>
		/// Clears the same per-life and per-game state as Init with resetScore true, but leaves
		/// position and collision sphere alone and goes straight to Playing with no spawn swirl.
		/// </summary>
		public void Reset() {
			ResetSounds();
			ResetHatSize();
			vel = Vector2.Zero;
			rotVec = -Vector2.UnitY;
			score = 0;
			ExtraLifeTimer = 0;
			ShrinkModeTimer = 0;
			PlayerGhostModeTimer = 0;
			PlayerGhostRotAdd = 0;
			SuckTimer = 0;
			BlowTimer = 0;
			minGauntletHatSize = 0;
			switch(Game.Instance.difficulty) {
				case GameDifficulty.Easy:
					lives = 3;
					break;
				case GameDifficulty.Medium:
					lives = 2;
					break;
				case GameDifficulty.Hard:
					lives = 1;
					break;
				default:
					lives = 3;
					break;
			}
			
			animTime = TimeSpan.Zero;
			travelled = 0f;
			justHurt = 0f;
			justCollected = 0f;

			currentEcho = new Echo();
			m_timeSinceLastSnap = new TimeSpan(0);
			travelledSinceLastSnap = 0f;
			AddEmitter();
			dustEmitter.paused = true;

			killsThisFrame = 0;
			crystalsInRow = 0;
			maxCrystalsInRow = 0;
			closeShavesThisFrame = 0;
			closeShavesPendingAward = 0;
			closeShavePendingTimer = 0f;
			stillSafeTimer = 0f;
			stillSafeMax = 0f;
			echoesKilledInRow = 0;
			magnetYield = 0;
			inSafeZone = false;
			state = PlayerState.Playing;
			if(Game.Instance.GetMode() == GameMode.Multiplayer || Game.Instance.GetMode() == GameMode.Cooperative || Game.Instance.GetMode() == GameMode.Overworld) {
				if(playerNum < colourHatTexture.Count) {
					hatTexture = colourHatTexture[playerNum];
				} else {
					hatTexture = defaultHatTexture;
				}
			}
		}
		
		/// <summary>
		/// Creates the dust emitter lazily on first use.
		/// </summary>
		public void AddEmitter() {
			if(dustEmitter == null) {
				dustEmitter = Game.Instance.Particles.AddEmitter("MPDustTrail");
			}
		}

		/// <summary>
		/// The 15 shoe frames are cycled by Draw modulo their count. The four colour hat and swirl
		/// lists are indexed by player number. The instance hatTexture also starts as the default
		/// hat.
		/// </summary>
		public void LoadContent() {
			textureList = new List<Texture2D>();
			textureList.Add(Game.Instance.Content.Load<Texture2D>("Textures\\Shoes0"));
			textureList.Add(Game.Instance.Content.Load<Texture2D>("Textures\\Shoes1"));
			textureList.Add(Game.Instance.Content.Load<Texture2D>("Textures\\Shoes2"));
			textureList.Add(Game.Instance.Content.Load<Texture2D>("Textures\\Shoes3"));
			textureList.Add(Game.Instance.Content.Load<Texture2D>("Textures\\Shoes4"));
			textureList.Add(Game.Instance.Content.Load<Texture2D>("Textures\\Shoes5"));
			textureList.Add(Game.Instance.Content.Load<Texture2D>("Textures\\Shoes6"));
			textureList.Add(Game.Instance.Content.Load<Texture2D>("Textures\\Shoes7"));
			textureList.Add(Game.Instance.Content.Load<Texture2D>("Textures\\Shoes8"));
			textureList.Add(Game.Instance.Content.Load<Texture2D>("Textures\\Shoes9"));
			textureList.Add(Game.Instance.Content.Load<Texture2D>("Textures\\Shoes10"));
			textureList.Add(Game.Instance.Content.Load<Texture2D>("Textures\\Shoes11"));
			textureList.Add(Game.Instance.Content.Load<Texture2D>("Textures\\Shoes12"));
			textureList.Add(Game.Instance.Content.Load<Texture2D>("Textures\\Shoes13"));
			textureList.Add(Game.Instance.Content.Load<Texture2D>("Textures\\Shoes14"));
				
			defaultHatTexture = hatTexture = Game.Instance.Content.Load<Texture2D>("Textures\\PlayerHat");
			invincibleHatTexture = Game.Instance.Content.Load<Texture2D>("Textures\\PlayerHatInvincible");

			colourHatTexture = new List<Texture2D>();
			colourHatTexture.Add(Game.Instance.Content.Load<Texture2D>("Textures\\PlayerHatYellow"));
			colourHatTexture.Add(Game.Instance.Content.Load<Texture2D>("Textures\\PlayerHatRed"));
			colourHatTexture.Add(Game.Instance.Content.Load<Texture2D>("Textures\\PlayerHatGreen"));
			colourHatTexture.Add(Game.Instance.Content.Load<Texture2D>("Textures\\PlayerHatPurple"));

			swirlTexture = new List<Texture2D>();
			swirlTexture.Add(Game.Instance.Content.Load<Texture2D>("Textures\\Swirl_Yellow"));
			swirlTexture.Add(Game.Instance.Content.Load<Texture2D>("Textures\\Swirl_Red"));
			swirlTexture.Add(Game.Instance.Content.Load<Texture2D>("Textures\\Swirl_Green"));
			swirlTexture.Add(Game.Instance.Content.Load<Texture2D>("Textures\\Swirl_Purple"));

			suckTexture = Game.Instance.Content.Load<Texture2D>("Textures\\Suck");

			blowTexture = Game.Instance.Content.Load<Texture2D>("Textures\\Blow");
			bladesTexture = Game.Instance.Content.Load<Texture2D>("Textures\\Blades");
			
			painTexture = Game.Instance.Content.Load<Texture2D>("Textures\\Pain");
			hatGlowTexture = Game.Instance.Content.Load<Texture2D>("Textures\\HatGlow");
		}

		public void UnloadContent() {

		}

		/// <summary>
		/// Counts the hurt flash down; DrawPain fades with the remaining time.
		/// </summary>
		public void UpdatePain(GameTime gameTime) {
			if(justHurt > 0f) {
				justHurt -= (float) gameTime.ElapsedGameTime.TotalSeconds;
			}
		}

		/// <summary>
		/// Used during the countdown. It pulls the player back toward startPos by 5% of the offset,
		/// e.g. 5 units when 100 away before MakePunchy reshapes that speed, and adds the raw stick
		/// on top.
		/// </summary>
		public void UpdateWaitingForStart(GameTime gameTime) {
			Vector2 stick = Vector2.Zero;
			if(controllerNum < Game.MAX_CONTROLLERS) {
				stick.X = Game.Instance.controller[controllerNum].GetKeyValue(ControllerItem.MoveHoriz);
				stick.Y = -Game.Instance.controller[controllerNum].GetKeyValue(ControllerItem.MoveVert);
			}
			Vector2 startvel = (startPos - pos) * 0.05f;
			float spd = startvel.Length();
			if(spd > 0) {
				spd = 1f * Game.MakePunchy(spd / 1f);
				startvel = Vector2.Normalize(startvel) * spd;
			}
			pos += stick + startvel;
		}

		public void Update(GameTime gameTime, bool frozen) {
			if(IsOutOfGame())
				return;
			if(Game.Instance.GetMode() == GameMode.Multiplayer && Game.Instance.GetMultiplayerMode() == MultiplayerType.GAUNTLET) {
				// In GAUNTLET the hat catches up to the score but never past 10, the last
				// hatScales index.
				if(hatSize < score && score <= INIT_HAT_SCALE + 10) {
					hatSize = score;
				}
			}

			// While spawning, the player is held safe and the method returns before any movement
			// or collision. When the timer expires in Multiplayer, a pulse ring sized 2 *
			// hatScales[prevHatSize] is emitted, so a bigger hat at death gives a bigger ring.
			if(state == PlayerState.Spawning) {
				inSafeZone = true;
				stillSafeTimer = STILL_SAFE_TIME;
				stillSafeMax = STILL_SAFE_TIME;
				spawnTimer -= (float) gameTime.ElapsedGameTime.TotalSeconds;
				if(spawnTimer <= 0) {
					state = PlayerState.Playing;
					if(Game.Instance.GetMode() == GameMode.Multiplayer) {
						Game.Instance.AddPulseRing(new PulseRing(pos, false, false, playerNum, 2f * hatScales[prevHatSize]));
					}
				}
				return;
			}

			// This nudge adds to the normal movement below in the same frame rather than replacing
			// it.
			if(Game.Instance.GetState() == GameState.CountDown) {
				UpdateWaitingForStart(gameTime);
			}

			// A poisoned player does nothing until its ring is ready to clear. OnHurtByOpponent
			// then respawns it through Init, which returns it to Spawning. No timers tick while
			// poisoned.
			if(state == PlayerState.Poisoned) {
				if (poisonFromRing.ReadyToClear()) {
					OnHurtByOpponent();
				}
				return;
			}

			killsThisFrame = 0;
			// When the pending window runs out with no new rise, one rank is granted for a count
			// of 1 to 4 and the count is stored as the stat. A count above 4 updates the stat but
			// grants no rank.
			if(closeShavePendingTimer > 0) {
				closeShavePendingTimer -= (float) gameTime.ElapsedGameTime.TotalSeconds;
				if(closeShavePendingTimer <= 0f) {
					if(closeShavesPendingAward == 4) {
						Achievements.Instance.AddAchievement(AchievementType.DareDevil, AchievementRank.JewelEncrusted);
					} else if(closeShavesPendingAward == 3) {
						Achievements.Instance.AddAchievement(AchievementType.DareDevil, AchievementRank.Gold);
					} else if(closeShavesPendingAward == 2) {
						Achievements.Instance.AddAchievement(AchievementType.DareDevil, AchievementRank.Silver);
					} else if(closeShavesPendingAward == 1) {
						Achievements.Instance.AddAchievement(AchievementType.DareDevil, AchievementRank.Bronze);
					}
					ProgressRecord prog = Progress.Instance.GetProgress();
					prog.SetAchievementStat(AchievementType.DareDevil, closeShavesPendingAward);
					Progress.Instance.SubmitProgress(prog);
					closeShavesPendingAward = 0;
				}
			}
			if(stillSafeTimer > 0) {
				stillSafeTimer -= (float) gameTime.ElapsedGameTime.TotalSeconds;
			}

			// closeShavesThisFrame holds the AddCloseShave calls since the last Update. A new high
			// restarts the one-second wait.
			if(closeShavesThisFrame > closeShavesPendingAward) {
				closeShavesPendingAward = closeShavesThisFrame;
				closeShavePendingTimer = CLOSE_SHAVE_PENDING_TIME;
			}
			closeShavesThisFrame = 0;
			if(justCollected > 0f) {
				justCollected -= (float) gameTime.ElapsedGameTime.TotalSeconds;
			}
			float animSpeed = 0f;
			if(Game.Instance.GetState() != GameState.Replay) {
				Vector2 stick = Vector2.Zero;
				//Player Movement
				if(!frozen) {
					// Scales movement to a 60 fps baseline, e.g. at 30 fps updateRate is 2 and the
					// stick is worth twice as much per frame.
					float updateRate = (float)(gameTime.ElapsedGameTime.TotalSeconds / (1.0 / 60.0));
					float speed = moveSpeed * updateRate;
					//Get Stick
					if(controllerNum < Game.MAX_CONTROLLERS) {
						stick.X = Game.Instance.controller[controllerNum].GetKeyValue(ControllerItem.MoveHoriz);
						stick.Y = -Game.Instance.controller[controllerNum].GetKeyValue(ControllerItem.MoveVert);
					}
					if(controllerNum < Game.MAX_CONTROLLERS && Game.Instance.controller[controllerNum].IsKeyDown(ControllerItem.MoveSlow)) {
						stick.X *= SLOW_SPEED;
						stick.Y *= SLOW_SPEED;
					}
					stick.X *= speed; //max speed
					stick.Y *= speed; //max speed

					// The 0.3 blend weight applies to the speed-scaled stick, so the top speed per
					// frame equals speed.
					vel = (moveDampen * vel) + (0.3f * stick);
					pos += vel;

					//Player Animation
					animSpeed = vel.Length() / moveSpeed;
					animTime += new TimeSpan((long)((float)gameTime.ElapsedGameTime.Ticks * animSpeed));

	//Player Rotation
				   
					if(vel.LengthSquared() > 0.01f) {
					   if(!IsGhosted()) {//Only rotate if not ghosting 
						Vector2 rotationDir = Vector2.Normalize(vel);
						Vector2 currentRotVec = Vector2.Normalize(rotVec);
						//convert to non-cartesian co-ordinates
						rotationDir.Y = -rotationDir.Y;
						currentRotVec.Y = -currentRotVec.Y;

						// The current facing and the movement direction are blended with weights
						// cos and sin of spin * 90 degrees. At full speed spin is 0.3, giving
						// weights of about 0.89 and 0.45, so the turn is quick; near rest it is
						// slow.
						float spin = minRotDampen + ((maxRotDampen - minRotDampen) * animSpeed);
						Vector2 newRotationDir = (float)Math.Cos(spin * Math.PI / 2.0) * currentRotVec + (float)Math.Sin(spin * Math.PI / 2.0) * rotationDir;
						newRotationDir.Normalize();
						rot = (float)Math.Atan2(newRotationDir.X, newRotationDir.Y);

						rotVec = newRotationDir;
						rotVec.Y = -rotVec.Y;
					   }
					}

					// In ShadowStalker a waiting echo activates once the player is more than 50
					// units (2500 squared) from the echo's first snapshot.
					if(Game.Instance.GetMode() == GameMode.ShadowStalker && !currentEcho.IsActive() && currentEcho.GetNumSnapshots() > 0 && currentEcho.GetState() != EchoState.Dead) {
						Vector2 offset = pos - currentEcho.GetInitialPos();
						float distSquared = offset.LengthSquared();
						if(distSquared > 2500f) {
							currentEcho.Activate(Game.Instance.levelTime);
						}
					}
					// A replay snapshot is stored on every unfrozen, non-replay frame, keyed by
					// total level time.
					Game.Instance.replayMan.AddSnapshot(new ReplayManager.Snapshot(pos, rot), Game.Instance.totalLevelTime);
				}
			} else {
				// Get player position from replay
				ReplayManager.Snapshot snap = Game.Instance.replayMan.GetSnapshot(Game.Instance.totalLevelTime);
				// In a replay, velocity is the step to the recorded position, so the shoe
				// animation speed matches the recording.
				vel = (snap.pos - pos);

				animSpeed = vel.Length() / moveSpeed;
				animTime += new TimeSpan((long)((float)gameTime.ElapsedGameTime.Ticks * animSpeed));

				pos = snap.pos;
				rot = snap.rot;
			}
			// Each other player that is blowing pushes this one straight away by a fixed 1.5 per
			// frame, whatever the distance.
			for(int other = 0; other < Game.Instance.GetNumPlayers(); other++) {
				if(other != playerNum) {
					if(Game.Instance.player[other].IsBlowing()) {
						Vector2 enemyPos = Game.Instance.player[other].pos;
						vel += Vector2.Normalize(pos - enemyPos) * BLOW_STRENGTH;
					}
				}
			}


			// The sphere is moved before the level collision pass so OnCollide starts from the
			// current position. Its radius follows shrink mode but not the hat.
			col.centre = new Vector3(pos, 0);
			col.radius = radius * GetPlayerScale();

			collisionDepth = 0;
			Game.Instance.level.Collision(this);

			// Contact size between players and with rings and zones includes the hat scale, so
			// bigger hats reach further.
			float myCSize = radius * GetPlayerScale() * GetHatScale();
			// Starting at playerNum + 1 handles each pair once per frame; the lower-numbered
			// player moves both.
			for(int other = playerNum + 1; other < Game.Instance.GetNumPlayers(); other++) {
				if(Game.Instance.player[other].IsOutOfGame() == false) {
					float otherCSize = radius * Game.Instance.player[other].GetPlayerScale() * Game.Instance.player[other].GetHatScale();
					if(Game.TestCollision(pos, myCSize, Game.Instance.player[other].pos, otherCSize)) {
						// A ghost kills a non-safe opponent, and a non-safe player dies to a
						// ghosted opponent. Anything else is a push-apart.
						if(IsGhosted() && Game.Instance.player[other].IsSafe() == false) {
							//Ghost kills opponent
							Game.Instance.player[other].OnHurtByOpponent();
						} else if(!IsSafe() && Game.Instance.player[other].IsGhosted()) {
							//This player dies to ghost
							OnHurtByOpponent();
						} else {
							//Normal player - player collision (play nicely together)
							float tspeed = vel.Length();
							float ospeed = Game.Instance.player[other].vel.Length();

							// tmass is the share of the overlap this player moves: other hat /
							// (both hats). With hats 1 and 2 this player moves 2/3 and the bigger
							// hat 1/3. When both are still, the split stays 0.5.
							float tmass = 0.5f;
							float tcsize = GetHatScale(), ocsize = Game.Instance.player[other].GetHatScale();
							if(tspeed + ospeed > 0)
								tmass = ocsize / (tcsize + ocsize);

							Vector2 poffset = pos - Game.Instance.player[other].pos;
							float dist = poffset.Length();
							// For players at exactly the same point, the X axis is used so
							// Normalize has a nonzero vector.
							if(dist == 0)
								poffset.X = 1f;
							float overlap = myCSize + otherCSize - dist;
							poffset.Normalize();
							poffset *= overlap;
							pos += (poffset * tmass);
							Game.Instance.player[other].pos += -poffset * (1f - tmass);
						}
					}
				}
			}
			// Rings set off by other players poison on contact unless they are big. A hit on a
			// multi ring spawns a child ring at this player, attached to the last such ring found
			// in the loop.
			if(Game.Instance.GetMode() == GameMode.Multiplayer && !IsSafe()) {
				bool multiRingHit = false;
				PulseRing parent = null;
				Vector2 ringPos = Vector2.Zero;
				foreach(var pulseRing in Game.Instance.pulseRingList) {
					if(pulseRing.triggerPlayer != playerNum) {
						if(Game.TestCollision(pos, myCSize, pulseRing.pos, pulseRing.radius) && !pulseRing.IsBig()) {
						   PoisonedBy(pulseRing);
						   if (pulseRing.isMulti) {
								multiRingHit = true;
								parent = pulseRing;
								ringPos = pos;
						   }
						}
					}
				}
				if(multiRingHit) {
					PulseRing newRing = new PulseRing(ringPos, true, true, parent.triggerPlayer, 1f);
					parent.AddChild(newRing);
					Game.Instance.AddPulseRing(newRing);
				}
			}

			// Cleared every frame, so it stays true only if something sets it again this frame,
			// such as MakeSafe.
			inSafeZone = false;
			for(int i = 0; i < Game.Instance.GetNumZones(); i++) {
				float zoneRadius = Game.Instance.zoneList[i].GetRadius();
				if(Game.TestCollision(pos, myCSize, Game.Instance.zoneList[i].GetPos(), zoneRadius)) {
					Game.Instance.zoneList[i].OnPlayerCollide(this);
				} else {
					Game.Instance.zoneList[i].OnPlayerNotCollide(this);
				}
			}
			//Snapshots
			if(currentEcho != null && state != PlayerState.Spawning) {
				// Distance and echo snapshots are recorded every frame after the countdown, keyed
				// by echo level time, along with the running distance since the last crystal.
				if(Game.Instance.GetState() != GameState.CountDown) { //dont track distances before countdown ends
					Vector2 diff = pos - lastPos;
					float delta = diff.Length();
					travelled += delta;
					travelledSinceLastSnap += delta;

					m_timeSinceLastSnap += new TimeSpan(gameTime.ElapsedGameTime.Ticks);
					currentEcho.AddSnapshot(TimeSpan.FromSeconds(Game.Instance.echoLevelTime.TotalSeconds), pos, rot, travelled);
					m_timeSinceLastSnap = new TimeSpan(0);
					travelledSinceLastSnap = 0f;
					if(currentEcho.IsActive()) {
						currentEcho.Update(gameTime);
					}
				}
			}
			//Dust Trail
			lastPos = pos;
			// Dust shows above 10% of top speed. Particle positions in this class are always given
			// negated.
			if(animSpeed > 0.1f) {
				dustEmitter.paused = false;
				dustEmitter.SetPos(new Vector3(-pos, 10));
			} else {
				dustEmitter.paused = true;
			}
			if(ExtraLifeTimer > 0f) {
				ExtraLifeTimer -= (float) gameTime.ElapsedGameTime.TotalSeconds;
			}
			if(ShrinkModeTimer > 0f) {
				ShrinkModeTimer -= (float) gameTime.ElapsedGameTime.TotalSeconds;
			}
			if(SuckTimer > 0f) {
				SuckTimer -= (float) gameTime.ElapsedGameTime.TotalSeconds;
				// The magnet count for a suck powerup is dropped when the magnet ends.
				if(SuckTimer <= 0) {
					magnetYield = 0;
				}
			}
			if(BlowTimer > 0f) {
				BlowTimer -= (float) gameTime.ElapsedGameTime.TotalSeconds;
			}
			if(PlayerGhostModeTimer > 0f) {
				PlayerGhostModeTimer -= (float) gameTime.ElapsedGameTime.TotalSeconds;
				// The saw sound stops once the ghost timer enters its last second, the spin-down
				// window.
				if(PlayerGhostModeTimer <= GHOST_SPIN_UP_TIME && sawSound != null && sawSound.IsPlaying) {
					sawSound.Stop(AudioStopOptions.AsAuthored);
					sawSound = null;
				}
			}
		}

		public override Col CollisionObj {
			get {
				return col;
			}
		}

		/// <summary>
		/// Takes half the push-out, then runs the level collision again while the push is still
		/// larger than about 0.71 (squared 0.5). The post-increment allows at most five nested
		/// re-checks per frame.
		/// </summary>
		public override void OnCollide(Vector2 projection) {
			pos += projection * 0.5f;
			col.centre = new Vector3(pos, 0f);
			if(collisionDepth++ < 5 && projection.LengthSquared() > 0.5f) {
				Game.Instance.level.Collision(this);
			}
		}

		public void DrawCurrentEcho() {
			currentEcho.DrawTrail();
			currentEcho.Draw();
		}

		/// <summary>
		/// With overlap = 4/6, wave w is shown while SuckTimer is in [w * 0.667, (w + 1) * 0.667 +
		/// 1]; pct goes from 0 at the window start to 1 at its end. As the timer counts down, each
		/// wave shrinks toward the player and grows more opaque. At pct 1 the scale is (0.5 + 4.5 *
		/// 0.556) / 2, about 1.5, with alpha 0.
		/// </summary>
		public void DrawSuckEffect() {
			float overlap = (crystalSuckLength - 1f) / NUM_SUCK_WAVES;
			for(int wave = 0; wave < NUM_SUCK_WAVES; ++wave) {
				float timerBegin = wave * overlap;
				float timerEnd = (wave + 1) * overlap + 1f;
				if(SuckTimer >= timerBegin && SuckTimer <= timerEnd) {
					float pct = (SuckTimer - timerBegin) / (overlap + 1f);
					float scale = MIN_SUCK_SCALE + (MAX_SUCK_SCALE - MIN_SUCK_SCALE) * pct * IMAGE_SCALE;
					scale *= 0.5f;

					float rot = MAX_ROTATION * pct;
					// Odd waves turn the other way.
					if(wave % 2 == 1) {
						rot = -rot;
					}

					int alpha = (int) (MAX_ALPHA * (1f - pct));

					Color col = new Color((byte) MAX_ALPHA, (byte) MAX_ALPHA, (byte) MAX_ALPHA, (byte) alpha);

					Vector2 offset = new Vector2(suckTexture.Width / 2, suckTexture.Height / 2);

					// Each wave opens and closes its own sprite batch, so this must be called
					// outside any open batch.
					Game.Instance.spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, null, null, null, null, Game.Instance.SpriteScale);
					Game.Instance.spriteBatch.Draw(suckTexture, pos, null, col, rot, offset, scale, SpriteEffects.None, 0f);
					Game.Instance.spriteBatch.End();
				}
			}
		}

		/// <summary>
		/// Uses the same windows as the suck effect, but pct is inverted, so waves start small and
		/// swell outward while fading out as BlowTimer drops.
		/// </summary>
		public void DrawBlowEffect() {
			float overlap = (playerBlowLength - 1f) / NUM_SUCK_WAVES;
			for(int wave = 0; wave < NUM_SUCK_WAVES; ++wave) {
				float timerBegin = wave * overlap;
				float timerEnd = (wave + 1) * overlap + 1f;
				if(BlowTimer >= timerBegin && BlowTimer <= timerEnd) {
					float pct = 1f - (BlowTimer - timerBegin) / (overlap + 1f);
					float scale = MIN_SUCK_SCALE + (MAX_SUCK_SCALE - MIN_SUCK_SCALE) * pct * IMAGE_SCALE;

					//ACTIVE ROTATION, not wave offset
					float rot = -MAX_ROTATION * pct;
					if(wave % 2 == 1) {
						rot = -rot;
					}

					int alpha = (int) (MAX_ALPHA * (1f - pct));

					Color col = new Color((byte) MAX_ALPHA, (byte) MAX_ALPHA, (byte) MAX_ALPHA, (byte) alpha);

					Vector2 offset = new Vector2(blowTexture.Width / 2, blowTexture.Height / 2);

					Game.Instance.spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, null, null, null, null, Game.Instance.SpriteScale);
					Game.Instance.spriteBatch.Draw(blowTexture, pos, null, col, rot, offset, scale, SpriteEffects.None, 0f);
					Game.Instance.spriteBatch.End();
				}
			}
		}

		/// <summary>
		/// ghostScale rises from 0 to 1 over the first second of ghost mode (timer 4 to 3) and
		/// falls back over the last second, then MakePunchy reshapes it. The blades span 0.8 to 1.3
		/// times the player and hat scale. It changes rot and PlayerGhostRotAdd on every call, so
		/// the spin follows the draw rate and the turned rot is kept. It must run inside an open
		/// sprite batch and always returns white.
		/// </summary>
		public Color DrawBladesEffect() {
			float ghostScale = 1f;
			if(PlayerGhostModeTimer < GHOST_SPIN_UP_TIME) {
				ghostScale = PlayerGhostModeTimer / GHOST_SPIN_UP_TIME;
			} else if (PlayerGhostModeTimer >= ghostLength - GHOST_SPIN_UP_TIME) {
				ghostScale = (ghostLength - PlayerGhostModeTimer) / GHOST_SPIN_UP_TIME;
			}
			ghostScale = Game.MakePunchy(ghostScale);
			float playerScale = 0.8f + 0.5f * ghostScale;

			playerScale *= GetPlayerScale() * GetHatScale();
			PlayerGhostRotAdd += 2f * ghostScale * GHOST_SPIN_RATE;
			rot -= ghostScale * GHOST_SPIN_RATE;
			float ghostRot = rot + PlayerGhostRotAdd;
			Vector2 bladesOffset = new Vector2(bladesTexture.Width / 2, bladesTexture.Height / 2);

			Game.Instance.spriteBatch.Draw(bladesTexture, pos, null, Color.White, ghostRot, bladesOffset, IMAGE_SCALE * playerScale, SpriteEffects.None, 0f);
			return Color.White;
		}

		/// <summary>
		/// Draws nothing for players who are out; in the Poisoned state nothing is drawn here.
		/// </summary>
		public void Draw() {
			if(IsOutOfGame())
				return;
			switch(state) {
				case PlayerState.Spawning: 
					// t goes from 1 to 0 over the spawn. The swirl shrinks from about 3.22 to 1,
					// turns by 360 * t and fades in from alpha 0 to 255.
					float t = spawnTimer / SPAWN_TIME;
					float playerScale = 1f + ((MAX_SCALE - 1f) * t * IMAGE_SCALE);
					float swirlRot = MAX_ROT * t;
					Color col = new Color((byte) MAX_ALPHA, (byte) MAX_ALPHA, (byte) MAX_ALPHA, (byte)(255f * (1f - t)));

					Vector2 offset = new Vector2(swirlTexture[playerNum].Width / 2, swirlTexture[playerNum].Height / 2);

					Game.Instance.spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, null, null, null, null, Game.Instance.SpriteScale);
					Game.Instance.spriteBatch.Draw(swirlTexture[playerNum], pos, null, col, swirlRot, offset, playerScale, SpriteEffects.None, 0f);
					Game.Instance.spriteBatch.End();
					break;
				case PlayerState.Playing:
					// Frame index from elapsed animation time, e.g. 95 ms gives frame 3.
					int tex = ((int) animTime.TotalMilliseconds / animTicksPerFrame) % textureList.Count;
					Texture2D player = textureList[tex];
					float scale = GetPlayerScale() * IMAGE_SCALE;
					// The suck and blow waves run their own batches, so they are drawn before this
					// batch opens and sit underneath the player.
					if(SuckTimer > 0) {
						DrawSuckEffect();
					}

					if(BlowTimer > 0) {
						DrawBlowEffect();
					}
					
					Vector2 center = new Vector2(player.Width / 2, player.Height / 2);

					Game.Instance.spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, null, null, null, null, Game.Instance.SpriteScale);
					Game.Instance.spriteBatch.Draw(player, pos, null, Color.White, rot, center, scale, SpriteEffects.None, 0f);
					
					//Draw Hat
					float hatScale = hatScales[hatSize] * scale;
					Color hatColor = Color.White;
					if(IsGhosted()) {
						hatColor = DrawBladesEffect();
					}
					Game.Instance.spriteBatch.Draw(hatTexture, pos, null, hatColor, rot, center, hatScale, SpriteEffects.None, 0f);
					//hat glow
					if(IsSafe())
						DrawHatGlow();

					Game.Instance.spriteBatch.End();
					break;
			}
		}

		public ColSphere GetColSphere() {
			return col;
		}

		public int GetScore() {
			return score;
		}

		/// <summary>
		/// Every call, even a negative one, restarts the collected flash.
		/// </summary>
		public void AddScore(int add) {
			justCollected = collectedFlashLength;
			// Survival multiplies the score when time is low, checking very low (x4) first.
			// Otherwise the pop-up grows with the amount, e.g. 5 gives 1.0 and 55 gives 1.1.
			if(Game.Instance.GetMode() == GameMode.Survival) {
				if(Game.Instance.IsTimeVeryLow()) {
					Game.Instance.OnScoreCollected((add.ToString() + "x4"), pos, 1.5f, GetColor());
					score += add * 4;
				} else if(Game.Instance.IsTimeLow()) {
					Game.Instance.OnScoreCollected((add.ToString() + "x2"), pos, 1.25f, GetColor());
					score += add * 2;
				} else {
					float add_scale = 1.0f + ((add - 5) / 500f);
					Game.Instance.OnScoreCollected(add.ToString(), pos, add_scale, GetColor());
					score += add;
				}
			} else if(Game.Instance.GetMode() == GameMode.CandyStore) {
				Game.Instance.OnScoreCollected(add.ToString(), pos, GetCandyScale(), GetColor());
				score += add;
			} else if(Game.Instance.GetMode() == GameMode.Multiplayer) {
				score += add;
				if(score < 0 && Game.Instance.GetMultiplayerMode() != MultiplayerType.TUG_O_WAR) {
					score = 0;
				} else if(score > INIT_HAT_SCALE + 10 && Game.Instance.GetMultiplayerMode() == MultiplayerType.GAUNTLET) {
					score = INIT_HAT_SCALE + 10;
				}
				// In TUG_O_WAR each gain takes one point from every other player. That inner call
				// passes -1, so it does not cascade further.
				if (add > 0 && Game.Instance.GetMultiplayerMode() == MultiplayerType.TUG_O_WAR) {
					//Reduce the Score of the other player also (but not bountymeter for every new collection)
					for(int other = 0; other < Game.Instance.GetNumPlayers(); other++) {
						if(other != playerNum) {
							Game.Instance.player[other].AddScore(-1);
						}
					}
					//bounty for all levels
					Game.Instance.StartTrophyBounce();
				}
			} else {
				score += add;
			}
		}

		public int GetLives() {
			return lives;
		}

		/// <summary>
		/// Hands the finished echo to the game and starts a new one, counts the crystal streak,
		/// applies the crystal's powerup, then scores it through SpawnFlyer.
		/// </summary>
		public void OnCrystalCollected(Crystal crystal) {
			//Echo
			if(Game.Instance.GetMode() != GameMode.ShadowStalker) {
				currentEcho.Activate(Game.Instance.levelTime);
			} else {
				if(!currentEcho.IsActive()) {
					currentEcho.Activate(Game.Instance.levelTime);
				}
				if(currentEcho.GetState() != EchoState.Dead) {
					currentEcho.MakeReversable();
				}
			}

			Game.Instance.soundBank.PlayCue("Echo Spawn");
			Game.Instance.soundBank.PlayCue("Collect Crystal");
			
			Game.Instance.AddEcho(currentEcho);
			currentEcho = new Echo();
			m_timeSinceLastSnap = new TimeSpan(0);
			travelledSinceLastSnap = 0f;

			crystalsInRow++;
			if(crystalsInRow > maxCrystalsInRow) {
				maxCrystalsInRow = crystalsInRow;
			}
			if(SuckTimer > 0) {
				magnetYield++;
			}
			if(Game.Instance.GetMode() == GameMode.CandyStore) {
				// Ranks are granted on reaching exactly 10, 15, 20 and 30 in a row. The streak
				// stat is stored on every candy crystal.
				if(crystalsInRow == 30) {
					Achievements.Instance.AddAchievement(AchievementType.CandyWizard, AchievementRank.JewelEncrusted);
				} else if(crystalsInRow == 20) {
					Achievements.Instance.AddAchievement(AchievementType.CandyWizard, AchievementRank.Gold);
				} else if(crystalsInRow == 15) {
					Achievements.Instance.AddAchievement(AchievementType.CandyWizard, AchievementRank.Silver);
				} else if(crystalsInRow == 10) {
					Achievements.Instance.AddAchievement(AchievementType.CandyWizard, AchievementRank.Bronze);
				}
				ProgressRecord prog = Progress.Instance.GetProgress();
				prog.SetAchievementStat(AchievementType.CandyWizard, crystalsInRow);
				Progress.Instance.SubmitProgress(prog);
			}
			// The next echo measures its distance from this crystal.
			travelled = 0f;
			//Player grows in gauntlet mode
			if(Game.Instance.GetMode() == GameMode.Multiplayer && Game.multiplayerType == MultiplayerType.GAUNTLET) {
				ChangeHatSize(1);
			}

			//Powerup
			switch(crystal.GetPowerupType()) {
				case PowerupType.TimeFreeze:
					Game.Instance.FreezeTimer = timeFreezeLength;
					Game.Instance.UnfrozenPlayer = playerNum;
					break;
				case PowerupType.ExtraLife:
					ExtraLifeTimer = extraLifeLength;
					ExtraLifePos = crystal.GetPos();
					lives++;
					break;
				case PowerupType.CrystalMagnet:
					SuckTimer = crystalSuckLength;
					break;
				case PowerupType.PlayerGhost:
					PlayerGhostModeTimer = ghostLength;
					PlayerGhostRotAdd = 0;
					// Reuses a saw cue that is still playing from an earlier ghost. It is only
					// started when prepared.
					if(sawSound == null || !sawSound.IsPlaying) {
						sawSound = Game.Instance.soundBank.GetCue("Saw");
					}
					if(sawSound.IsPrepared) sawSound.Play();
					break;
				case PowerupType.PulseRing:
					Game.Instance.AddPulseRing(new PulseRing(crystal.GetPos(), false, false, playerNum, 1f));
					break;
				case PowerupType.MultiRing:
					Game.Instance.AddPulseRing(new PulseRing(crystal.GetPos(), true, false, playerNum, 1f));
					break;
				case PowerupType.Shrink:
					ShrinkModeTimer = shrinkLength;
					break;
				case PowerupType.Stench:
					BlowTimer = playerBlowLength;
					break;
				case PowerupType.Secret:
					AchievementRank rank = Achievements.Instance.GetAchievement(AchievementType.TreasureSeeker);
					// Each secret raises TreasureSeeker by one rank, up to JewelEncrusted.
					if(rank < AchievementRank.JewelEncrusted) {
						Achievements.Instance.AddAchievement(AchievementType.TreasureSeeker, (AchievementRank)((int)rank + 1));
					}
					crystal.MarkForDelete();
					break;
			}
			SpawnFlyer(crystal); //Flyer
		}

		/// <summary>
		/// Chooses where a multiplayer score flyer heads and how much the crystal is worth. Candy
		/// gives the streak bonus, Survival a fixed bonus, and others give 1.
		/// </summary>
		public void SpawnFlyer(Crystal crystal) {
			Rectangle areaRect = Game.Instance.textArea;
			if(Game.Instance.GetMode() == GameMode.Multiplayer && Game.Instance.GetMultiplayerMode() == MultiplayerType.TUG_O_WAR) {
				//tug - yellow player goes to left red hat ('2p side')
				if(playerNum == 0) {
					areaRect = new Rectangle(30, 10, 740, 580);
				} else {
					//2p red player goes to right red hat ('1p side')
					areaRect = new Rectangle(30, 10, 740, 580);
				}
			}
			Vector2 scorePos = new Vector2(areaRect.Right - 20, areaRect.Top);
			int add = 1;
			switch(Game.Instance.GetMode()) {
				case GameMode.Multiplayer:
					if(playerNum == 0) {
						scorePos = new Vector2(areaRect.Left + 48, areaRect.Bottom - 20);
					} else {
						scorePos = new Vector2(areaRect.Right - 48, areaRect.Bottom - 20);
					}
					if(Game.Instance.GetMultiplayerMode() != MultiplayerType.TUG_O_WAR) {
						scorePos.X -= 20;
					}
					break;
				case GameMode.CandyStore:
					add = GetCandyBonus();
					break;
				case GameMode.Survival:
					add = Game.SURVIVAL_CRYSTAL_SCORE_BONUS;
					break;
			}

			//remove secrets from world
			if(crystal.GetPowerupType() != PowerupType.Secret) {
				crystal.WasDropped();
			}

			// Only Multiplayer scores through a flyer carrying the amount; every other mode scores
			// on the spot.
			if(Game.Instance.GetMode() == GameMode.Multiplayer) {
				Flyer f = new Flyer(FlyerType.Crystal, crystal.GetPos(), scorePos, CRYSTAL_FLYER_SPEED, this, add);
				Game.Instance.AddFlyer(f);
			} else {
				AddScore(add);//otherwise no flying score
			}
		}

		/// <summary>
		/// Player 0 is yellow, player 1 red, and any other player white.
		/// </summary>
		public Color GetColor() {
			Color color = Color.White;
			if(playerNum == 0) {
				color = Color.Yellow;
			} else if(playerNum == 1) {
				color = Color.Red;
			}
			return color;
		}

		/// <summary>
		/// Tints the whole text background area in the player's colour, pulsing with justHurt over
		/// its 0.1 s length.
		/// </summary>
		public void DrawPain(GameTime gameTime) {
			if(justHurt <= 0f) {
				return;
			}
			float pulseAmt = justHurt / hurtFlashLength;
			pulseAmt = Game.MakePulsey(pulseAmt, 1f);
			Color col = GetColor();
			col.A = (byte)(255 * pulseAmt);

			Game.Instance.spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, null, null, null, null, Game.Instance.SpriteScale);
			Game.Instance.spriteBatch.Draw(painTexture, Game.Instance.textBGArea, col);
			Game.Instance.spriteBatch.End();
		}

		/// <summary>
		/// Full brightness inside a zone. Otherwise it fades with the remaining safe time, e.g.
		/// 0.125 s left of a 0.25 s after-hit window gives alpha 127. The Max keeps the divisor at
		/// no less than 0.1.
		/// </summary>
		public void DrawHatGlow() {
			float safeScale = 1f;
			if(!inSafeZone) {
				safeScale = stillSafeTimer / Math.Max(stillSafeMax, STILL_SAFE_TIME);
			}

			Color glowCol = Color.White;
			glowCol.A = (byte)(255 * safeScale);
			Vector2 center = new Vector2(hatGlowTexture.Width / 2, hatGlowTexture.Height / 2);
			float scale = GetPlayerScale() * GetHatScale();
			Game.Instance.spriteBatch.Draw(hatGlowTexture, pos, null, glowCol, rot, center, scale, SpriteEffects.None, 0);
		}

		/// <summary>
		/// Any echo hit ends the pending close-shave streak and plays the explosion. Spawning
		/// players and ghosted players take no further effect.
		/// </summary>
		public void OnEchoCollided(Echo echo) {
			closeShavesThisFrame = 0;
			closeShavesPendingAward = 0;
			closeShavePendingTimer = 0;
			Game.Instance.soundBank.PlayCue("Echo Explosion");

			if(state == PlayerState.Spawning)
				return;

			if(PlayerGhostModeTimer <= 0)
			{
			PlayScream();
			//vibrate controller to give some feedback (not during replays)
			if(Game.Instance.GetState() != GameState.Replay && controllerNum < Game.MAX_CONTROLLERS) {
				Game.Instance.controller[controllerNum].Vibrate(1, 1, 1f, 0f, 0f);
			}

			echoesKilledInRow = 0;
			justHurt = hurtFlashLength;

			//keep a safe timer after hits so we don't die again straight away
			if(Game.Instance.GetMode() == GameMode.Survival) {
				stillSafeTimer = STILL_SAFE_AFTER_HIT_TIME;
				stillSafeMax = STILL_SAFE_AFTER_HIT_TIME;
			}
			
			// The listed modes end here with their own result. Any other mode falls through to
			// losing a life.
			switch(Game.Instance.GetMode()) {
				case GameMode.Survival:
				case GameMode.Overworld:
				case GameMode.Options:
					//survival and overworld, do nothing but cool effects
					return;
				case GameMode.CandyStore:
					//reset candy train
					crystalsInRow = 0;
					foreach(var trainEcho in Game.Instance.echoList) {//kill echo trains
						trainEcho.Kill();
					}
					return;
				case GameMode.Multiplayer:
					// In BOUNTY a hit drops one point back into the level as a crystal.
					if(Game.Instance.GetMode() == GameMode.Multiplayer && Game.Instance.GetMultiplayerMode() == MultiplayerType.BOUNTY) {
						if(score > 0) {
							score--;
							Game.Instance.DropCrystal(pos);
						}
					}
					//Reset position and echo
					Init(Game.Instance.level.playerMarkers[playerNum + 1].position, false, controllerNum);
					return;
				case GameMode.Hippy:
				case GameMode.Cooperative:
					// In these modes one echo hit puts the player out of the game.
					lives = -1;
					//Kill
					return;
				case GameMode.Credits:
					Game.Instance.crystalsCollected--;
					return;
			}
			//lose life and icon
			if(lives > 0) {
				// Life icons are spaced 120 / lives (integer) clamped to 40, e.g. 2 lives gives 40
				// and 4 gives 30. The explosion marks the icon of the life being lost, in negated
				// coordinates.
				float lifeSpace = MathHelper.Clamp((float)(120 / lives), 0f, 40f);
				lives--;
				Vector3 spawnPos = new Vector3(Game.Instance.textArea.Right - 8 - (lives * lifeSpace), Game.Instance.textArea.Bottom - 15, 10);
				spawnPos.X = spawnPos.X * -1;
				spawnPos.Y = spawnPos.Y * -1;
				ParticleEmitter fx = Game.Instance.UIParticles.AddEmitter("Explosion");
				fx.SetPos(spawnPos);
			} else {
				lives--;
			}
			}
		}

		/// <summary>
		/// Used for ghost kills and ring poison. It does not check IsSafe itself, since Update does
		/// that before calling. It always respawns with resetScore false, so the multiplayer
		/// respawn rules in Init apply.
		/// </summary>
		public void OnHurtByOpponent() {
			if(Game.Instance.bloodCurdlingScreams) {
				Game.Instance.soundBank.PlayCue("Scream"); //Do "death scream" if you were killed by an enemy.
			}
			ParticleEmitter heyYouExplode = Game.Instance.Particles.AddEmitter("Explosion");
			heyYouExplode.SetPos(new Vector3(-pos, 10));

			//vibrate controller to give some feedback (not during replays)
			if(Game.Instance.GetState() != GameState.Replay && controllerNum < Game.MAX_CONTROLLERS) {
				Game.Instance.controller[controllerNum].Vibrate(1, 1, 1f, 0f, 0f);
			}
			if(Game.Instance.GetMode() == GameMode.Multiplayer) {
				if(Game.Instance.GetMultiplayerMode() == MultiplayerType.BOUNTY) {
					if(score > 0) {
						score--;
						Game.Instance.DropCrystal(pos);
					}
				}
			}
			//Reset position and echo
			Init(Game.Instance.level.playerMarkers[playerNum + 1].position, false, controllerNum);
		}

		/// <summary>
		/// Parks the player, its collision sphere and its dust far off-screen so nothing touches or
		/// shows them.
		/// </summary>
		public void OnLevelComplete() {
			dustEmitter.SetPos(new Vector3(-10000, -10000, 10));
			pos = new Vector2(-10000, -10000);
			col.centre = new Vector3(pos, 0);
		}

		public void OnGameOver() {
			ParticleEmitter gameOverExplode = Game.Instance.Particles.AddEmitter("Explosion");
			gameOverExplode.SetPos(new Vector3(-pos, 10));
			dustEmitter.SetPos(new Vector3(-10000, -10000, 10));
			pos = new Vector2(-10000, -10000);
			col.centre = new Vector3(pos, 0);
		}

		public bool JustHurt() {
			return (justHurt > 0f);
		}
		public bool JustCollected() {
			return (justCollected > 0f);
		}

		/// <summary>
		/// MakePulsey shapes the remaining collected time over its 0.5 s length.
		/// </summary>
		public float GetCollectedPulseScale() { //ranges from 0-1
			return Game.MakePulsey(justCollected, collectedFlashLength);			
		}

		/// <summary>
		/// Eases with sin over the shrink windows. Just started (timer 8) gives 1.0. Most of the
		/// time it is 0.4. At 0.75 s left it is 0.4 + 0.6 * sin(45 degrees), about 0.82.
		/// </summary>
		public float GetPlayerScale() {
			float increment = 0f;
			if(ShrinkModeTimer <= 0f) {
				return MIN_SCALE;
			} else if(ShrinkModeTimer < shrinkUp) {
				increment = (shrinkUp - ShrinkModeTimer) / shrinkUp;
			} else if(shrinkLength - ShrinkModeTimer < shrinkDown) {
				increment = (shrinkDown - (shrinkLength - ShrinkModeTimer)) / shrinkDown;
			}
			increment = (float) Math.Sin((increment * Math.PI) / 2);
			return shrinkSize + (MIN_SCALE - shrinkSize) * increment; //0.6 * increment + 0.4;
		}

		/// <summary>
		/// Clamps hatSize to the hatScales range and pops the new size above the player, the label
		/// growing by 0.1 per step.
		/// </summary>
		public void ChangeHatSize(int change) {
			hatSize += change;
			if(hatSize < 0) {
				hatSize = 0;
			} else if(hatSize >= hatScales.Length) {
				hatSize = hatScales.Length - 1;
			}
			Game.Instance.OnScoreCollected(hatSize.ToString(), pos, 1f + hatSize / 10f, GetColor());
		}

		/// <summary>
		/// Keeps the old size in prevHatSize for the next respawn ring. GAUNTLET_LITE keeps its
		/// ratcheted floor.
		/// </summary>
		public void ResetHatSize() {
			prevHatSize = hatSize;
			hatSize = INIT_HAT_SCALE;
			if(Game.multiplayerType == MultiplayerType.GAUNTLET_LITE) {
				hatSize += minGauntletHatSize;
			}
		}

		public float GetHatScale() {
			return hatScales[hatSize];
		}
		
		// Close shave & Echo Killing Spree
		public void AddKill() {
			killsThisFrame++;
			echoesKilledInRow++;
			if(Game.Instance.GetMode() == GameMode.Survival) {
				// GhostHunter ranks are granted on reaching exactly 10, 25, 50 and 100; the stat
				// is stored on every Survival kill.
				if(echoesKilledInRow == 100) {
					Achievements.Instance.AddAchievement(AchievementType.GhostHunter, AchievementRank.JewelEncrusted);
				} else if(echoesKilledInRow == 50) {
					Achievements.Instance.AddAchievement(AchievementType.GhostHunter, AchievementRank.Gold);
				} else if(echoesKilledInRow == 25) {
					Achievements.Instance.AddAchievement(AchievementType.GhostHunter, AchievementRank.Silver);
				} else if(echoesKilledInRow == 10) {
					Achievements.Instance.AddAchievement(AchievementType.GhostHunter, AchievementRank.Bronze);
				}
				ProgressRecord prog = Progress.Instance.GetProgress();
				prog.SetAchievementStat(AchievementType.GhostHunter, echoesKilledInRow);
				Progress.Instance.SubmitProgress(prog);
			}
		}
		public int GetKills() {
			return killsThisFrame;
		}
		public void AddCloseShave() {
			closeShavesThisFrame++;
		}
		public int GetCloseShaves() {
			return closeShavesThisFrame;
		}

		//Candy
		public int GetCandyBonus() {
			int bonus = 0;
			for(int i = 0; i < crystalsInRow; i++) {
				bonus += i + 1;
			}
			return bonus;
		}
		/// <summary>
		/// The pop-up grows 5% per crystal in the streak, e.g. 10 in a row gives 1.5.
		/// </summary>
		public float GetCandyScale() {
			return 1.0f + (crystalsInRow * 0.05f);
		}
		public int GetMaxCandyBonus() {
			return maxCrystalsInRow;
		}

		public bool IsOutOfGame() {
			return(lives < 0);
		}

		public int GetNumMultiplayerWins() {
			return multiplayerWins;
		}
		public void AddMultiplayerWin() {
			multiplayerWins++;
		}
		public void ResetMultiplayer() {
			multiplayerWins = 0;
		}

		public bool IsSucking() {
			return SuckTimer > 0f;
		}

		public bool IsBlowing() {
			return BlowTimer > 0f;
		}

		public void MakeSafe() {
			inSafeZone = true;
			stillSafeTimer = STILL_SAFE_TIME;
			stillSafeMax = STILL_SAFE_TIME;
		}
		public bool IsSafe() {
			// Safe while in a zone or while a spawn, zone or after-hit timer is still running.
			return inSafeZone || stillSafeTimer > 0;
		}

		public PlayerState GetState() {
			return state;
		}

		/// <summary>
		/// Drops the current echo's trail and distance without replacing the echo.
		/// </summary>
		public void ClearSnapshots() {
			currentEcho.ClearSnapshots();
			m_timeSinceLastSnap = new TimeSpan(0);
			travelledSinceLastSnap = 0f;
			travelled = 0f;
			dustEmitter.paused = true;
		}

		/// <summary>
		/// Restarts the player with a spawn swirl: it explodes at the old spot and reappears at
		/// (400, 300).
		/// </summary>
		public void MenuKill() {
			Reset();
			state = PlayerState.Spawning;
			spawnTimer = SPAWN_TIME;
			ParticleEmitter crazyPlayerExploder = Game.Instance.Particles.AddEmitter("Explosion");
			crazyPlayerExploder.SetPos(new Vector3(-pos, 10));
			pos = new Vector2(400f, 300f);
		}

		/// <summary>
		/// Only a Playing player can be poisoned, so when several rings hit in one frame the first
		/// one found keeps the player.
		/// </summary>
		public void PoisonedBy(PulseRing ring) {
			if (state != PlayerState.Playing)
				return;
			poisonFromRing = ring;
			state = PlayerState.Poisoned;
		}

		public bool IsGhosted() {
			return PlayerGhostModeTimer > 0;
		}

		/// <summary>
		/// Chooses the scream or the plainer death cue by the game's bloodCurdlingScreams setting.
		/// </summary>
		public void PlayScream() {
			if(Game.Instance.bloodCurdlingScreams) {
				Game.Instance.soundBank.PlayCue("Scream");
			} else {
				Game.Instance.soundBank.PlayCue("Death");
			}
		}
	}
}
