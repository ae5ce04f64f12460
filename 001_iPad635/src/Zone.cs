/*
 * Circular trigger areas that react when a player overlaps them and that draw their own icons each
 * frame. Zone stores the centre and radius and builds a matching collision sphere at z = 0 once,
 * in its constructor; each subclass supplies Update, Draw, DrawUI and the collision callbacks.
 * Lock, tick and trophy textures are static and shared, so Zone.LoadContent must run before any
 * zone draws. SafeZone's static LoadContent and UnloadContent hide the base ones rather than
 * extend them, so both sets must be called. The public active flags make an enter action fire once
 * per entry: OnPlayerCollide sets the flag and OnPlayerNotCollide clears it.
 */
using System;
using System.Collections.Generic;
using Ixrero;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Echoes
{
	public abstract class Zone
	{
		//amount to scale link lock and trophy icons
		protected const float IMAGE_SCALE = 0.5555556f;

		protected Vector2 pos;
		protected float radius;
		/// <summary>
		/// Built only from the constructor's position and radius, so it does not include the extra
		/// buffer that SafeZone.GetRadius adds.
		/// </summary>
		private ColSphere col;
		
		public Zone(Vector2 p, float r)
		{
			pos = p;
			radius = r;
			col = new ColSphere(new Vector3(pos, 0.0f), radius);
		}

		public virtual Vector2 GetPos()
		{
			return pos;
		}

		public virtual float GetRadius()
		{
			return radius;
		}

		public ColSphere GetColSphere()
		{
			return col;
		}

		public abstract void Update(GameTime gameTime);
		public abstract void Draw();
		public abstract void DrawUI();

		public abstract void OnPlayerCollide(Player player);
		public abstract void OnPlayerNotCollide(Player player);
		public abstract void OnEchoCollide(Echo echo);

		//common stuff
		protected static Texture2D linkLockTexture;
		protected static Texture2D trialLockTexture;
		protected static Texture2D linkTickTexture;
		protected static List<Texture2D> linkTrophyTexture;

		/// <summary>
		/// The trophy list is indexed by the rank from GetHighestScoreAchieved in LinkZone.Draw, so
		/// the load order here fixes which texture each rank shows (indices 0 to 4). UnloadContent
		/// disposes these textures and empties the list, so LoadContent must run again before any
		/// zone draws after an unload.
		/// </summary>
		public static void LoadContent()
		{
			linkLockTexture = Game.Instance.Content.Load<Texture2D>("Textures\\Lock");
			trialLockTexture = Game.Instance.Content.Load<Texture2D>("Textures\\TrialLock");
			linkTickTexture = Game.Instance.Content.Load<Texture2D>("Textures\\Tick");
			linkTrophyTexture = new List<Texture2D>();
			linkTrophyTexture.Add(Game.Instance.Content.Load<Texture2D>("Textures\\JewellTrophy"));
			linkTrophyTexture.Add(Game.Instance.Content.Load<Texture2D>("Textures\\GoldTrophy"));
			linkTrophyTexture.Add(Game.Instance.Content.Load<Texture2D>("Textures\\SilverTrophy"));
			linkTrophyTexture.Add(Game.Instance.Content.Load<Texture2D>("Textures\\BronzeTrophy"));
			linkTrophyTexture.Add(Game.Instance.Content.Load<Texture2D>("Textures\\EchoTrophy"));
		}

		public static void UnloadContent()
		{
			linkLockTexture.Dispose();
			trialLockTexture.Dispose();
			linkTickTexture.Dispose();
			foreach (Texture2D t in linkTrophyTexture)
			{
				t.Dispose();
			}
			linkTrophyTexture.Clear();
		}
	}

	public class SafeZone : Zone
	{
		public const float TEXTURE_RADIUS_SML = 48.0f;
		public const float TEXTURE_RADIUS_MED = 64.0f;
		public const float TEXTURE_RADIUS_LGE = 80.0f;

		/// <summary>
		/// Index 0 is small, 1 medium and 2 large, matching textureIdx. LoadContent appends without
		/// clearing, so UnloadContent must run between two loads or the lists grow past three
		/// entries.
		/// </summary>
		private static List<Texture2D> safeZoneTexture = new List<Texture2D>();
		private static List<Texture2D> safeZoneAlphaTexture = new List<Texture2D>();
		private int textureIdx;

		//scale so radius of texture equals radius of safezone
		public float scale = 1.0f;

		/// <summary>
		/// Picks the smallest texture whose radius exceeds r, or the large one, and scales it to
		/// fit. For r = 40 that is index 0 with scale 40/48 ≈ 0.83; r = 60 gives index 1 and 60/64
		/// = 0.9375; r = 100 gives index 2 and 100/80 = 1.25, enlarging the large texture.
		/// </summary>
		public SafeZone(Vector2 p, float r) : base(p, r)
		{
			if (r < TEXTURE_RADIUS_SML)
			{
				scale = r / TEXTURE_RADIUS_SML;
				textureIdx = 0;
			}
			else if (r < TEXTURE_RADIUS_MED)
			{
				scale = r / TEXTURE_RADIUS_MED;
				textureIdx = 1;
			}
			else
			{
				scale = r / TEXTURE_RADIUS_LGE;
				textureIdx = 2;
			}
		}

		public static new void LoadContent() {
			//load safe zone textures
			Texture2D smTex = Game.Instance.Content.Load<Texture2D>("Textures\\SafeZone_Sml");
			Texture2D mdTex = Game.Instance.Content.Load<Texture2D>("Textures\\SafeZone_Med");
			Texture2D lgTex = Game.Instance.Content.Load<Texture2D>("Textures\\SafeZone_Lrg");
			safeZoneTexture.Add(smTex);
			safeZoneTexture.Add(mdTex);
			safeZoneTexture.Add(lgTex);

			Texture2D smAlphaTex = Game.Instance.Content.Load<Texture2D>("Textures\\SafeZone_Sml_a");
			Texture2D mdAlphaTex = Game.Instance.Content.Load<Texture2D>("Textures\\SafeZone_Med_a");
			Texture2D lgAlphaTex = Game.Instance.Content.Load<Texture2D>("Textures\\SafeZone_Lrg_a");
			safeZoneAlphaTexture.Add(smAlphaTex);
			safeZoneAlphaTexture.Add(mdAlphaTex);
			safeZoneAlphaTexture.Add(lgAlphaTex);
		}

		public static new void UnloadContent()
		{
			for (int i=0; i<safeZoneTexture.Count; ++i)
			{
				safeZoneTexture[i].Dispose();
			}

			for (int i = 0; i < safeZoneAlphaTexture.Count; ++i)
			{
				safeZoneAlphaTexture[i].Dispose();
			}

			safeZoneTexture.Clear();
			safeZoneAlphaTexture.Clear();
		}

		public override void Update(GameTime gameTime)
		{
		}

		/// <summary>
		/// Two passes. The alpha texture is first drawn into the level's fade mask, then the
		/// visible texture is drawn through the level's alpha effect. Both are centred on pos and
		/// use the same scale, so the mask and the image line up.
		/// </summary>
		public override void Draw()
		{
			Effect alphaEffect = Game.Instance.level.alphaEffect;
			float tex_scale = scale * IMAGE_SCALE;

			//use it to update the fade mask
			Game.Instance.level.DrawSafeZoneEffect(safeZoneAlphaTexture[textureIdx], pos, tex_scale);

			Game.Instance.GraphicsDevice.Textures[1] = null;

			Texture2D imgTex = safeZoneTexture[textureIdx];

			Game.Instance.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, alphaEffect, Game.Instance.SpriteScale);
			// In Deferred mode the sprites are submitted at End, so choosing the technique and
			// setting the time parameters after Begin still affects this draw.
			alphaEffect.CurrentTechnique = alphaEffect.Techniques["warp"];
			alphaEffect.Parameters["time"].SetValue(Game.Instance.level.m_effect_time);
			alphaEffect.Parameters["timeReverse"].SetValue(Game.Instance.level.m_effect_time2);
			Game.Instance.spriteBatch.Draw(imgTex, pos, null, Color.White, 0.0f, new Vector2(imgTex.Width, imgTex.Height) / 2.0f, tex_scale, SpriteEffects.None, 0.0f);
			Game.Instance.spriteBatch.End();
		}
		
		public override void DrawUI()
		{
		}

		/// <summary>
		/// Runs on every frame of overlap, because there is no active flag, so the player is made
		/// safe for as long as they stay inside.
		/// </summary>
		public override void OnPlayerCollide(Player player)
		{
			player.MakeSafe();
		}

		public override void OnPlayerNotCollide(Player player)
		{
		}

		public override void OnEchoCollide(Echo echo)
		{			
		}

		/// <summary>
		/// Callers that use GetRadius see the zone as bigger than its drawn radius by
		/// Player.SAFE_ZONE_BUFFER.
		/// </summary>
		public override float GetRadius()
		{
			return radius+Player.SAFE_ZONE_BUFFER;
		}
	}

	public class LinkZone : Zone
	{
		//length of time to shake for unlocked level
		protected const float SHAKE_TIME = 1.0f;
		
		//length of time to wait between unlocking data and showing arrow
		protected const float ARROW_DELAY_TIME = 0.5f;

		protected const float FREQ_X = 0.31f;
		protected const float FREQ_Y = 0.19f;
		protected const float AMPL_MIN = 1.0f;
		protected const float AMPL_MAX = 20.0f;
		
		/// <summary>
		/// unlockAt is the overall progress needed to open the link; -2 also gates the link behind
		/// tutorial stage 4, and negative values skip the unlock animation.
		/// </summary>
		private string level;
		private GameMode mode;
		public bool active;
		private int unlockAt;
		/// <summary>
		/// havePlayed controls the "go here" arrow in DrawUI, and unlockSeen controls whether the
		/// shake animation still has to play.
		/// </summary>
		private bool havePlayed;
		private bool unlockSeen;
		private float shakeTimer;
		private float arrowDelayTimer;

		/// <summary>
		/// When the link has no progress slot (index below 0), both flags stay true, so that zone
		/// never animates and never shows an arrow.
		/// </summary>
		public LinkZone(Vector2 p, float r, string l, GameMode m, int u) : base(p, r)
		{
			level = l;
			mode = m;
			unlockAt = u;
			active = false;
			shakeTimer = 0.0f;

			int count = HighScores.Instance.GetScoreList(mode, level).Count;
			ProgressRecord pr = Progress.Instance.GetProgress();

			//new flag unlocked will override this and it forces the unlock animation
			havePlayed = true;
			unlockSeen = true;

			int idx = Progress.GetProgressIndex(m, u, l);
			if (idx >= 0)
			{
				havePlayed = pr.GetLevelPlayed(idx);
				unlockSeen = pr.GetUnlockSeen(idx);
			}
		}

		//0=unlocked, 
		//1=locked (not enough progress),
		//2=locked (not completed tutorial),
		//3=locked (trial mode)
		//4=locked (just unlocked)
		private int IsLocked()
		{
			if (Guide.IsTrialMode)
			{
				//locked if it needs a purchase
				if (unlockAt >= 4 && mode == GameMode.Normal)
				{
					return 3;
				}
				else if (unlockAt >= 1 && mode != GameMode.Normal)
				{
					return 3;
				}
			}

			ProgressRecord pr = Progress.Instance.GetProgress();
			int progress = pr.GetOverallProgress();
			if (progress < unlockAt)
			{
				return 1;
			}
			else if (unlockAt == -2 && pr.TutorialStage < 4)
			{
				return 2;
			}
			else if (shakeTimer > 0.0f)
			{
				return 4;
			}

			return 0;
		}

		/// <summary>
		/// Drives the unlock sequence for a link that is open but not yet seen. It starts a 1 s
		/// shake, then at the end shows a flash and waits 0.5 s, then saves the seen flag. That is
		/// t = 0 shake, t = 1 flash, t = 1.5 saved, after which DrawUI may show the arrow.
		/// </summary>
		public override void Update(GameTime gameTime)
		{
			if (shakeTimer > 0.0f)
			{
				shakeTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
				if (shakeTimer <= 0.0f)
				{
					//show flash explosion animation
					ParticleEmitter flashEmitter = Game.Instance.UIParticles.AddEmitter("Flash");
					// The flash is placed at the negated position with z = 10, in the coordinate
					// space of the UI particle system.
					flashEmitter.SetPos(new Vector3(-pos, 10.0f));

					//and wait a bit before showing arrow
					arrowDelayTimer = ARROW_DELAY_TIME;
				}
			}
			else if (unlockAt >= 0) //never animate when zone 0, overworld, browser (level names empty)
			{
				// The arrowDelayTimer test stops the shake from restarting during the 0.5 s wait,
				// when shakeTimer is already done but unlockSeen is still false.
				if (IsLocked() == 0 && !unlockSeen && arrowDelayTimer <= 0.0f)
				{
					//special case - mark as seen without animating
					if (mode == GameMode.Credits)
					{
						havePlayed = true;
						unlockSeen = true;
						int idx = Progress.GetProgressIndex(mode, unlockAt, level);
						ProgressRecord pr = Progress.Instance.GetProgress();
						pr.SetUnlockSeen(idx);
						pr.SetLevelPlayed(idx);
						Progress.Instance.SubmitProgress(pr);
					}
					else
					{
						shakeTimer = SHAKE_TIME;
					}
				}
			}

			if (arrowDelayTimer > 0.0f)
			{
				arrowDelayTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
				if (arrowDelayTimer <= 0.0f)
				{
					unlockSeen = true;
					int idx = Progress.GetProgressIndex(mode, unlockAt, level);
					ProgressRecord pr = Progress.Instance.GetProgress();
					pr.SetUnlockSeen(idx);
					Progress.Instance.SubmitProgress(pr);
				}
			}
		}

		/// <summary>
		/// The amplitude grows as time runs down: time 1 gives 1, time 0.5 gives 1 + 19 × 0.5 =
		/// 10.5, and time 0 gives 20. So the shake gets stronger until the flash. X and Y use
		/// different frequencies, so the motion does not follow a straight line.
		/// </summary>
		public Vector2 CalcJitter(float time)
		{
			Vector2 result = Vector2.Zero;
			float A = AMPL_MIN + (AMPL_MAX - AMPL_MIN) * (1.0f - time / SHAKE_TIME);
			result.X = A * Game.MakePulsey(time, FREQ_X);
			result.Y = A * Game.MakePulsey(time, FREQ_Y);
			return result;
		}

		public override void Draw()
		{
			int status = IsLocked();

			switch (status)
			{
				default:
					{
						break;
					}
				case 0:
					{
						int type = -1;

						// Maps the link to a progress score slot: Normal uses unlockAt directly,
						// and the three other arcade modes offset it by 31. Any other mode keeps
						// -1, and no trophy is drawn.
						if (mode == GameMode.Normal)
						{
							type = unlockAt;
						}
						else if (mode == GameMode.CandyStore || mode == GameMode.Hippy || mode == GameMode.Survival)
						{
							type = unlockAt + 31;
						}

						if (type >= 0)
						{
							ProgressRecord pr = Progress.Instance.GetProgress();
							int rank = pr.GetHighestScoreAchieved(type);
							// A rank of 0 or more indexes linkTrophyTexture, so it must stay below
							// the five loaded trophies.
							if (rank >= 0)
							{
								Game.Instance.spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, null, null, null, null, Game.Instance.SpriteScale);

								//draw trophy icon
								Vector2 trophyOrigin = new Vector2(linkTrophyTexture[rank].Width / 2, linkTrophyTexture[rank].Height / 2 - 20.0f);
								Game.Instance.spriteBatch.Draw(linkTrophyTexture[rank], pos, null, Color.White, 0.0f, trophyOrigin, IMAGE_SCALE * 0.4f, SpriteEffects.None, 0.0f);

								//end batch
								Game.Instance.spriteBatch.End();
							}
						}
						break;
					}

				// Not enough progress and an unfinished tutorial both show the same plain lock.
				case 1:
				case 2:
					{
						Game.Instance.spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, null, null, null, null, Game.Instance.SpriteScale);

						Game.Instance.spriteBatch.Draw(linkLockTexture, pos, null, Color.White, 0.0f, new Vector2(linkLockTexture.Width / 2, linkLockTexture.Height / 2), IMAGE_SCALE, SpriteEffects.None, 0.0f);

						Game.Instance.spriteBatch.End();
						break;
					}

				case 3:
					{
						Game.Instance.spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, null, null, null, null, Game.Instance.SpriteScale);

						Game.Instance.spriteBatch.Draw(trialLockTexture, pos, null, Color.White, 0.0f, new Vector2(trialLockTexture.Width / 2, trialLockTexture.Height / 2), IMAGE_SCALE, SpriteEffects.None, 0.0f);

						Game.Instance.spriteBatch.End();
						break;
					}

				case 4:
					{
						Game.Instance.spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, null, null, null, null, Game.Instance.SpriteScale);

						Color jitCol = new Color(255, 255, 255, 128);

						// The lock is drawn half transparent, and the jitter is added to the
						// origin, so the sprite moves opposite to the jitter vector while the
						// timer runs.
						Game.Instance.spriteBatch.Draw(linkLockTexture, pos, null, jitCol, 0.0f, new Vector2(linkLockTexture.Width / 2, linkLockTexture.Height / 2) + CalcJitter(shakeTimer), IMAGE_SCALE, SpriteEffects.None, 0.0f);

						Game.Instance.spriteBatch.End();
						break;
					}
			}
		}

		public override void DrawUI()
		{
			// The arrow shows only on links with a non-negative unlockAt, plus the two named map
			// links. It also needs the link open, not yet played, and the post-flash delay
			// finished.
			if (unlockAt < 0 && level.CompareTo("AreaMap") != 0 && level.CompareTo("Area1Map") != 0)
			{
				return;
			}

			if (IsLocked() > 0)
			{
				return;
			}

			if (havePlayed)
			{
				return;
			}

			if (arrowDelayTimer > 0.0f)
			{
				return;
			}

			// The arrow points from (400, 300) to the zone. Acos gives 0 to π, and the sign of
			// dir.Y picks the side. Example: pos (400, 500) gives dir (0, 1) and angle +π/2.
			Vector2 dir = Vector2.Normalize(pos-new Vector2(400.0f, 300.0f));
			float angle = (float)Math.Acos(Vector2.Dot(Vector2.UnitX, dir));
			if (dir.Y < 0.0f)
			{
				angle = -angle;
			}
			Game.Instance.DrawArrow(pos, angle);
		}

		public override void OnPlayerCollide(Player player)
		{
			// Only the first player can trigger a link.
			if (player != Game.Instance.player[0])
			{
				return;
			}

			if (!active)
			{
				active = true;

				int status = IsLocked();
				// Statuses 1 to 3 show why the link is locked and return with active still set, so
				// the message shows once per entry. Status 4, the shake, goes on as if the link
				// were unlocked.
				if (status > 0 && status < 4)
				{
					Game.Instance.ShowLockedInfo(level, mode, unlockAt);
					return;
				}

				int idx = Progress.GetProgressIndex(mode, unlockAt, level);
				ProgressRecord pr = Progress.Instance.GetProgress();

				// Walking onto the link saves the unlock as seen, so the shake does not run on
				// later visits.
				if (idx >= 0 && pr.GetUnlockSeen(idx) == false)
				{
					//got here, seen it, no need for shake after this
					pr.SetUnlockSeen(idx);
					Progress.Instance.SubmitProgress(pr);
				}

				//mark unlock at progress
				Game.Instance.SetLevelUnlockNum(unlockAt);

				//hack - update stage as player walks over links in overworld
				HandleTutorialStage();

				//overworld & browser levels don't show the level info, it's shown only for arcade levels
				if (mode == GameMode.Overworld || mode == GameMode.Credits || mode == GameMode.Options)
				{
					if (level.Length == 0)
					{
						//it's a special case for quit
						Game.Instance.EnterQuitConfirm();
					}
					else
					{
						Game.Instance.LoadLevel(level, mode);
					}
				}
				else
				{
					Game.Instance.ShowLevelInfo(level, mode, unlockAt);
				}
			}
		}

		public override void OnPlayerNotCollide(Player player)
		{
			if (player != Game.Instance.player[0])
			{
				return;
			}

			active = false;
		}

		public override void OnEchoCollide(Echo echo)
		{
		}

		/// <summary>
		/// Advances the tutorial only while the game is in Overworld mode: stage 0 becomes 1 on the
		/// AreaMap link, and stage 4 becomes 5 on the Area1Map link. Stage 4 is also the stage at
		/// which links with unlockAt -2 stop being tutorial-locked.
		/// </summary>
		private void HandleTutorialStage()
		{
			if (Game.Instance.GetMode() == GameMode.Overworld)
			{
				ProgressRecord pr = Progress.Instance.GetProgress();
				if (pr.TutorialStage == 0 && level.CompareTo("AreaMap") == 0)
				{
					pr.TutorialStage = 1;
					Progress.Instance.SubmitProgress(pr);
				}
				else if (pr.TutorialStage == 4 && level.CompareTo("Area1Map") == 0)
				{
					pr.TutorialStage = 5;
					Progress.Instance.SubmitProgress(pr);
				}
			}
		}
	}

	public class AchievementZone : Zone
	{
		//length of time to shake for unlocked achievement
		protected const float SHAKE_TIME = 1.0f;

		protected const float FREQ_X = 0.31f;
		protected const float FREQ_Y = 0.19f;
		protected const float AMPL_MIN = 1.0f;
		protected const float AMPL_MAX = 20.0f;

		private AchievementType type;
		public bool active;
		private bool unlockSeen;
		private float shakeTimer;

		public AchievementZone(Vector2 p, float r, AchievementType achievement) : base(p, r)
		{
			type = achievement;
			active = false;
			unlockSeen = Achievements.Instance.GetAchievementSeen(achievement);
			shakeTimer = 0.0f;
		}

		/// <summary>
		/// If the saved achievement has not been seen, the 1 s shake starts on the first update.
		/// When it ends, a flash is shown and the seen record is saved with the current achievement
		/// value, so the shake does not repeat.
		/// </summary>
		public override void Update(GameTime gameTime)
		{
			if (shakeTimer > 0.0f)
			{
				shakeTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
				if (shakeTimer <= 0.0f)
				{
					//show flash explosion animation
					ParticleEmitter flashEmitter = Game.Instance.UIParticles.AddEmitter("Flash");
					flashEmitter.SetPos(new Vector3(-pos, 10.0f));

					unlockSeen = true;
					Achievements.Instance.AddAchievementSeen(type, Achievements.Instance.GetAchievement(type));
				}
			}
			else if (!unlockSeen)
			{
				//first time we been here, so unlock!
				shakeTimer = SHAKE_TIME;
			}
		}

		/// <summary>
		/// Draws the rank badge and then the type icon on top of it, both offset by the jitter. The
		/// icon is shifted by the rank's own offset. The rank comes from GetOldAchievement, the
		/// value shown before the seen record is updated.
		/// </summary>
		public override void Draw()
		{
			SpriteBatch spriteBatch = Game.Instance.spriteBatch;
			spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, null, null, null, null, Game.Instance.SpriteScale);

			AchievementRank rank = Achievements.Instance.GetOldAchievement(type);
			Texture2D tex = Achievements.GetRankTexture(rank);
			Vector2 texOrigin = new Vector2(tex.Width / 2, tex.Height / 2);
			float texScale = 1.0f;
			if (rank == AchievementRank.JewelEncrusted)
			{
				texOrigin.Y += 2;
			}

			// The jitter is applied even when no shake is running. At time 0 the amplitude is 20,
			// so the resting offset depends on what MakePulsey returns at 0.
			Vector2 drawPos = pos + CalcJitter(shakeTimer);
			// Moves the icons down by radius - 48, which is zero for a zone of radius 48.
			drawPos.Y += radius-48.0f;

			spriteBatch.Draw(tex, drawPos, null, Color.White, 0.0f, texOrigin, texScale * IMAGE_SCALE, SpriteEffects.None, 0.0f);

			tex = Achievements.GetTypeTexture(rank, type);
			texOrigin = new Vector2(tex.Width / 2, tex.Height / 2);
			texScale = Achievements.GetTypeScale(type);
			drawPos.Y += Achievements.GetRankOffset(rank);

			spriteBatch.Draw(tex, drawPos, null, Color.White, 0.0f, texOrigin, texScale * IMAGE_SCALE, SpriteEffects.None, 0.0f);

			spriteBatch.End();
		}

		public override void DrawUI()
		{
		}

		/// <summary>
		/// Unlike LinkZone, this reacts to any player, and the info display is set once per entry.
		/// </summary>
		public override void OnPlayerCollide(Player player)
		{
			if (!active)
			{
				active = true;
				Game.Instance.SetAchievementInfoDisplay(type, Achievements.Instance.GetAchievement(type));
			}
		}

		/// <summary>
		/// Any player leaving clears the flag, not just the one that set it.
		/// </summary>
		public override void OnPlayerNotCollide(Player player)
		{
			active = false;
		}

		public override void OnEchoCollide(Echo echo)
		{
		}

		/// <summary>
		/// Uses the same formula as LinkZone.CalcJitter: amplitude 1 at time 1, rising to 20 at
		/// time 0.
		/// </summary>
		public Vector2 CalcJitter(float time)
		{
			Vector2 result = Vector2.Zero;
			float A = AMPL_MIN + (AMPL_MAX - AMPL_MIN) * (1.0f - time / SHAKE_TIME);
			result.X = A * Game.MakePulsey(time, FREQ_X);
			result.Y = A * Game.MakePulsey(time, FREQ_Y);
			return result;
		}
	}

	public class PlayerNumZone : Zone
	{
		int playerNum;
		public bool active;
		static bool drawnPlayersThisTurn=false;

		public PlayerNumZone(Vector2 p, float r, int n) : base(p, r)
		{
			playerNum = n;
			active = false;
		}

		public override void Update(GameTime gameTime)
		{
			//reset drawn this turn flag
			drawnPlayersThisTurn = false;
		}

		public override void Draw()
		{
		}

		public override void DrawUI()
		{
		}

		/// <summary>
		/// Any player entering triggers the action once per entry. playerNum 1 and 2 have actions,
		/// and any other value only sets the flag.
		/// </summary>
		public override void OnPlayerCollide(Player player)
		{
			if (!active)
			{
				switch (playerNum)
				{
					case 1:
						Game.Instance.ViewMarketing();
						break;
					case 2:
						Game.Instance.TellAFriend();
						break;
				}
				
				active = true;
			}
		}

		public override void OnPlayerNotCollide(Player player)
		{
			active = false;
		}

		public override void OnEchoCollide(Echo echo)
		{
		}
	}

	public class MultiplayerModeZone : Zone
	{
		private MultiplayerType mode;
		public bool active;

		public MultiplayerModeZone(Vector2 p, float r, MultiplayerType multiplayerMode) : base(p, r)
		{
			mode = multiplayerMode;
			active = false;
		}

		public override void Update(GameTime gameTime)
		{
		}

		/// <summary>
		/// Only the zone whose mode matches the current multiplayer mode draws the tick, so the
		/// tick marks the current choice.
		/// </summary>
		public override void Draw()
		{
			MultiplayerType type = Game.Instance.GetMultiplayerMode();
			if (type != mode)
			{
				return;
			}

			Game.Instance.spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, null, null, null, null, Game.Instance.SpriteScale);

			Game.Instance.spriteBatch.Draw(linkTickTexture, pos, null, Color.White, 0.0f, new Vector2(linkTickTexture.Width / 2, linkTickTexture.Height / 2), IMAGE_SCALE, SpriteEffects.None, 0.0f);

			Game.Instance.spriteBatch.End();
		}

		public override void DrawUI()
		{
		}

		/// <summary>
		/// Only the first player can change the mode, once per entry, though any player leaving
		/// clears the flag.
		/// </summary>
		public override void OnPlayerCollide(Player player)
		{
			if (player != Game.Instance.player[0])
			{
				return;
			}

			if (!active)
			{
				Game.Instance.SetMultiplayerMode(mode);
				active = true;
			}
		}

		public override void OnPlayerNotCollide(Player player)
		{
			active = false;
		}

		public override void OnEchoCollide(Echo echo)
		{
		}
	}
}
