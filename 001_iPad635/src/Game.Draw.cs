/*
 * Renders each frame through Draw, which picks a full-screen splash, marketing or upsell picture
 * by gameState, or else draws the level, its actors, effects and HUD in a fixed back-to-front
 * order, then overlays text boxes, tables and per-state pages. The same partial class holds the
 * callbacks for crystals, echoes, scores and the tug-of-war trophy; they update counters, progress
 * records and survival time and queue Riser text that Draw renders later. Some helpers Begin and
 * End their own spriteBatch session. DrawWins and DrawHighScores draw without calling Begin, so
 * they rely on the session Draw opens before calling them. The static helpers format times and
 * test circle overlap.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace Echoes
{
	public partial class Game : Ixrero.IxreroGame
	{
		/// <summary>
		/// Draws the per-mode HUD: a timer near the bottom-left corner of textArea and a score
		/// right-aligned at its top-right with a mode icon just left of it. Hippy shows only the
		/// score, and Multiplayer shows only a bounty countdown. Any other mode draws nothing
		/// between Begin and End.
		/// </summary>
		protected void DrawNewUIElements(GameTime gameTime)
		{
			Vector2 pos;
			// Opens its own batch under SpriteScale, so it must be called while no other session
			// is open; Draw calls it between sessions.
			spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, null, null, null, null, SpriteScale);
			switch (mode)
			{
			case GameMode.Normal:
				pos = new Vector2(textArea.Left + 20, textArea.Bottom - 40);
				HackDrawTime((float)levelTime.TotalSeconds, pos);
				pos = new Vector2(textArea.Left, textArea.Bottom - 20);
				Vector2 arcadeIconOrigin = new Vector2(uiTimerTexture.Width / 2, uiTimerTexture.Height / 2);
				Instance.spriteBatch.Draw(uiTimerTexture, pos, null, Color.White, 0f, arcadeIconOrigin, 2f / 3f, SpriteEffects.None, 0f);
				// Normal mode shows the score over the number of entries in crystalList, e.g.
				// "3/12".
				string arcadeScore = player[0].GetScore() + "/" + crystalList.Count;
				Vector2 arcadeScoreSize = GetLengthAsZeros(arcadeScore);
				// Right-aligns the score using its width measured as zeros, which keeps the left
				// edge from jittering as digits change; e.g. textArea.Right 780 and width 60 put
				// the text at X 720.
				pos = new Vector2(textArea.Right - arcadeScoreSize.X, textArea.Top - 5);
				HackDrawScore(arcadeScore, pos);
				// The icon is centred 20 units left of the score's left edge and 20 units lower
				// than the score's top, so it sits beside the digits.
				pos = new Vector2(textArea.Right - arcadeScoreSize.X - 20f, textArea.Top + 15);
				arcadeIconOrigin = new Vector2(uiCrystalTexture.Width / 2, uiCrystalTexture.Height / 2);
				Instance.spriteBatch.Draw(uiCrystalTexture, pos, null, Color.White, 0f, arcadeIconOrigin, 11f / 18f, SpriteEffects.None, 0f);
				break;
			case GameMode.CandyStore:
				pos = new Vector2(textArea.Left + 20, textArea.Bottom - 40);
				HackDrawTime(candyStoreTimer, pos);
				pos = new Vector2(textArea.Left, textArea.Bottom - 20);
				Vector2 jackpotIconOrigin = new Vector2(uiTimerTexture.Width / 2, uiTimerTexture.Height / 2);
				Instance.spriteBatch.Draw(uiTimerTexture, pos, null, Color.White, 0f, jackpotIconOrigin, 2f / 3f, SpriteEffects.None, 0f);
				string jackpotScore = player[0].GetScore().ToString();
				Vector2 jackpotScoreSize = GetLengthAsZeros(jackpotScore);
				pos = new Vector2(textArea.Right - jackpotScoreSize.X, textArea.Top - 5);
				HackDrawScore(jackpotScore, pos);
				pos = new Vector2(textArea.Right - jackpotScoreSize.X - 20f, textArea.Top + 15);
				jackpotIconOrigin = new Vector2(uiJackpotTexture.Width / 2, uiJackpotTexture.Height / 2);
				Instance.spriteBatch.Draw(uiJackpotTexture, pos, null, Color.White, 0f, jackpotIconOrigin, 11f / 18f, SpriteEffects.None, 0f);
				break;
			case GameMode.Survival:
				pos = new Vector2(textArea.Left + 20, textArea.Bottom - 40);
				HackDrawTime(survivalTimer, pos);
				pos = new Vector2(textArea.Left, textArea.Bottom - 20);
				Vector2 survivalIconOrigin = new Vector2(uiTimerTexture.Width / 2, uiTimerTexture.Height / 2);
				Instance.spriteBatch.Draw(uiTimerTexture, pos, null, Color.White, 0f, survivalIconOrigin, 2f / 3f, SpriteEffects.None, 0f);
				string survivalScore = player[0].GetScore().ToString();
				Vector2 survivalScoreSize = GetLengthAsZeros(survivalScore);
				pos = new Vector2(textArea.Right - survivalScoreSize.X, textArea.Top - 5);
				HackDrawScore(survivalScore, pos);
				pos = new Vector2(textArea.Right - survivalScoreSize.X - 20f, textArea.Top + 15);
				survivalIconOrigin = new Vector2(uiSurvivalTexture.Width / 2, uiSurvivalTexture.Height / 2);
				Instance.spriteBatch.Draw(uiSurvivalTexture, pos, null, Color.White, 0f, survivalIconOrigin, 11f / 18f, SpriteEffects.None, 0f);
				break;
			case GameMode.Hippy:
			{
				// The assignment also copies the score text into scoreBox.text as a side effect of
				// drawing.
				string clockworkScore = (scoreBox.text = player[0].GetScore().ToString());
				Vector2 clockworkScoreSize = GetLengthAsZeros(clockworkScore);
				pos = new Vector2(textArea.Right - clockworkScoreSize.X, textArea.Top - 5);
				HackDrawScore(clockworkScore, pos);
				pos = new Vector2(textArea.Right - clockworkScoreSize.X - 20f, textArea.Top + 15);
				Vector2 clockworkIconOrigin = new Vector2(uiClockworkTexture.Width / 2, uiClockworkTexture.Height / 2);
				Instance.spriteBatch.Draw(uiClockworkTexture, pos, null, Color.White, 0f, clockworkIconOrigin, 11f / 18f, SpriteEffects.None, 0f);
				break;
			}
			case GameMode.Multiplayer:
				if (multiplayerType == MultiplayerType.BOUNTY)
				{
					// The bounty time starts 20 units to the right of textArea.Right.
					pos = new Vector2(textArea.Right + 20, textArea.Top - 5);
					HackDrawTimeBackwards(bountyTimer, pos);
					// The float overload of FormatTimeString reads its input as hundredths of a
					// second, so the timer is multiplied by 100; e.g. 5.5 becomes 550 and measures
					// as "0:05:50". Scaling that width by GetTimeScale places the timer icon
					// relative to the drawn text.
					Vector2 bountyTimeSize = GetLengthAsZeros(FormatTimeString(bountyTimer * 100f));
					pos = new Vector2(textArea.Right - bountyTimeSize.X * GetTimeScale() + 25f, textArea.Top + 15);
					Vector2 bountyIconOrigin = new Vector2(uiTimerTexture.Width / 2, uiTimerTexture.Height / 2);
					Instance.spriteBatch.Draw(uiTimerTexture, pos, null, Color.White, 0f, bountyIconOrigin, 2f / 3f, SpriteEffects.None, 0f);
				}
				break;
			}
			spriteBatch.End();
		}

		/// <summary>
		/// Draws lifeBox and one icon per life in a row running leftwards from textArea's
		/// bottom-right corner. It is skipped on the map screen and in every mode except the ones
		/// not listed in the check.
		/// </summary>
		protected void DrawLives(GameTime gameTime)
		{
			if (OnMapScreen() || mode == GameMode.Survival || mode == GameMode.Hippy || mode == GameMode.CandyStore || mode == GameMode.Multiplayer || mode == GameMode.Cooperative)
			{
				return;
			}
			spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, null, null, null, null, SpriteScale);
			lifeBox.Draw(spriteBatch);
			if (player[0].GetLives() > 0)
			{
				// Spacing is 120 divided by the life count using integer division, capped at 40.
				// For example, 2 lives gives 60, capped to 40, while 5 lives gives 24, so many
				// lives squeeze into the same width.
				float lifeSpacing = MathHelper.Clamp((float)(120 / player[0].GetLives()), 0f, 40f);
				for (int i = 0; i < player[0].GetLives(); i++)
				{
					Vector2 pos = new Vector2(textArea.Right - 8 - i * lifeSpacing, textArea.Bottom - 15);
					Vector2 origin = new Vector2(lifeTexture.Width / 2, lifeTexture.Height / 2);
					// Only the newest life icon animates, and only while ExtraLifeTimer is
					// positive and the game is Playing or in Replay. Every other icon is drawn in
					// its slot.
					if (player[0].ExtraLifeTimer <= 0f || i != player[0].GetLives() - 1 || (gameState != GameState.Playing && gameState != GameState.Replay))
					{
						Instance.spriteBatch.Draw(lifeTexture, pos, null, Color.White, 0f, origin, 2f / 3f, SpriteEffects.None, 0f);
						continue;
					}
					// Blends from ExtraLifePos toward the slot as the timer counts down. At 0.5
					// the icon sits at ExtraLifePos, at 0.25 it is halfway, and at 0 it reaches
					// its slot.
					float extraLifeSlide = player[0].ExtraLifeTimer / 0.5f;
					Vector2 position = player[0].ExtraLifePos * extraLifeSlide + pos * (1f - extraLifeSlide);
					Instance.spriteBatch.Draw(lifeTexture, position, null, Color.White, 0f, origin, 2f / 3f, SpriteEffects.None, 0f);
				}
			}
			spriteBatch.End();
		}

		/// <summary>
		/// Shows one marketing image letterboxed on black. The moreBox prompt appears once
		/// marketingTimer has run out. DrawUpsell uses the same layout.
		/// </summary>
		protected void DrawMarketing(GameTime gameTime)
		{
			// ViewMarketing uses viewMarketingIndex. In the Marketing state a nonzero imageCatgory
			// selects fridaysImage, and zero selects raskullsImage offset by 3 into
			// marketingTexture.
			int imageIndex = ((gameState != GameState.Marketing) ? viewMarketingIndex : ((imageCatgory != 0) ? fridaysImage : (3 + raskullsImage)));
			Texture2D texture = marketingTexture[imageIndex];
			Vector2 screenSize = new Vector2(GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height);
			// Fits the image to the viewport width. On viewports wider than 1.35:1 the scale drops
			// to 80% so the image keeps vertical room.
			float scale = screenSize.X / texture.Width;
			if (GraphicsDevice.Viewport.AspectRatio > 1.35f)
			{
				scale *= 4f / 5f;
			}
			float left = (GraphicsDevice.Viewport.Width - texture.Width * scale) / 2f;
			// Centres horizontally but puts the image a third of the way down the spare height, or
			// a sixth on wide viewports. For example, 200 spare pixels gives a top of about 67, or
			// about 33 when wide.
			float top = (GraphicsDevice.Viewport.Height - texture.Height * scale) / 3f;
			if (GraphicsDevice.Viewport.AspectRatio > 1.35f)
			{
				top *= 1f / 2f;
			}
			// Opaque blending with the black fill covers whatever the previous frame left behind.
			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque);
			spriteBatch.Draw(blackTexture, new Rectangle(0, 0, (int)screenSize.X, (int)screenSize.Y), Color.White);
			spriteBatch.Draw(texture, new Vector2(left, top), null, Color.White, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
			spriteBatch.End();
			if (marketingTimer <= 0f)
			{
				spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, null, null, null, null, SpriteScale);
				if (moreBox.text != null)
				{
					moreBox.Draw(spriteBatch);
				}
				spriteBatch.End();
			}
		}

		protected void DrawUpsell(GameTime gameTime)
		{
			// An index past the end of upsellTexture falls back to the last image, so advancing
			// viewUpsellIndex too far keeps the final page showing.
			Texture2D texture = ((viewUpsellIndex < upsellTexture.Count) ? upsellTexture[viewUpsellIndex] : upsellTexture[upsellTexture.Count - 1]);
			Vector2 screenSize = new Vector2(GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height);
			float scale = screenSize.X / texture.Width;
			if (GraphicsDevice.Viewport.AspectRatio > 1.35f)
			{
				scale *= 4f / 5f;
			}
			float left = (GraphicsDevice.Viewport.Width - texture.Width * scale) / 2f;
			float top = (GraphicsDevice.Viewport.Height - texture.Height * scale) / 3f;
			if (GraphicsDevice.Viewport.AspectRatio > 1.35f)
			{
				top *= 1f / 2f;
			}
			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque);
			spriteBatch.Draw(blackTexture, new Rectangle(0, 0, (int)screenSize.X, (int)screenSize.Y), Color.White);
			spriteBatch.Draw(texture, new Vector2(left, top), null, Color.White, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
			spriteBatch.End();
			if (marketingTimer <= 0f)
			{
				spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, null, null, null, null, SpriteScale);
				if (moreBox.text != null)
				{
					moreBox.Draw(spriteBatch);
				}
				spriteBatch.End();
			}
		}

		/// <summary>
		/// Draws the 3-2-1 countdown digit during the CountDown state. The digit is centred on
		/// textArea in Multiplayer and Cooperative, and on player 0's position otherwise.
		/// </summary>
		protected void DrawCountDown(GameTime gameTime)
		{
			if (gameState != GameState.CountDown)
			{
				return;
			}
			// Truncates the timer to choose the texture; e.g. 2.7 becomes 2, which picks
			// countdownTexture[1]. Values outside 1 to 3 draw nothing, so the last fraction of a
			// second shows no digit.
			int secondsLeft = (int)CountDownTimer;
			if (secondsLeft <= 0 || secondsLeft > 3)
			{
				return;
			}
			spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied, null, null, null, null, SpriteScale);
			Vector2 position;
			if (mode == GameMode.Multiplayer || mode == GameMode.Cooperative)
			{
				position = new Vector2(textArea.Left + (textArea.Right - textArea.Left) / 2, textArea.Top + (textArea.Bottom - textArea.Top) / 2);
			}
			else
			{
				position = player[0].pos;
			}
			position.X -= countdownTexture[secondsLeft - 1].Width / 2;
			position.Y -= countdownTexture[secondsLeft - 1].Height / 2;
			spriteBatch.Draw(countdownTexture[secondsLeft - 1], position, Color.White);
			spriteBatch.End();
		}

		/// <summary>
		/// Eases currentTrophyRatio toward a target derived from player 0's score. That ratio
		/// positions the trophy in DrawWins.
		/// </summary>
		private void UpdateTrophyPos(GameTime gameTime)
		{
			// Maps score to a ratio with 0 at the centre: -6 gives 0, 0 gives 0.5 and 6 gives 1.
			// Scores beyond ±6 push the target outside the 0 to 1 range.
			float targetRatio = (player[0].GetScore() + 6f) / 12f;
			float ratioDifference = targetRatio - currentTrophyRatio;
			// Snaps to the target when the gap is smaller than one frame's minimum step, which
			// stops the trophy from oscillating around it.
			if (Math.Abs(ratioDifference) < trophyMinMoveDelta * gameTime.ElapsedGameTime.TotalSeconds)
			{
				currentTrophyRatio = targetRatio;
				return;
			}
			// Larger gaps move faster. The speed is trophyMinMoveDelta plus up to 0.14 more,
			// reaching the full bonus once the gap is at least trophyMaxMoveFrom.
			float moveFraction = Math.Abs(ratioDifference / trophyMaxMoveFrom);
			if (moveFraction > 1f)
			{
				moveFraction = 1f;
			}
			float moveSpeed = trophyMinMoveDelta + 0.14f * moveFraction;
			if (ratioDifference > 0f)
			{
				currentTrophyRatio += moveSpeed * (float)gameTime.ElapsedGameTime.TotalSeconds;
			}
			else
			{
				currentTrophyRatio -= moveSpeed * (float)gameTime.ElapsedGameTime.TotalSeconds;
			}
		}

		/// <summary>
		/// Draws the multiplayer win strip along the bottom edge: per-player hats, and either
		/// per-player scores or the tug-of-war rope and trophy. It draws into the batch the caller
		/// has already begun.
		/// </summary>
		protected void DrawWins(GameTime gameTime)
		{
			Vector2 leftEnd = new Vector2(textArea.Left, textArea.Bottom);
			Vector2 rightEnd = new Vector2(textArea.Right, textArea.Bottom);
			if (multiplayerType == MultiplayerType.TUG_O_WAR)
			{
				// Tug-of-war lays out on a fixed 800x600-space rectangle instead of textArea.
				Rectangle rectangle = new Rectangle(30, 10, 740, 580);
				leftEnd = new Vector2(rectangle.Left, rectangle.Bottom);
				rightEnd = new Vector2(rectangle.Right, rectangle.Bottom);
			}
			leftEnd.X += 48f;
			rightEnd.X -= 48f;
			if (multiplayerType != MultiplayerType.TUG_O_WAR)
			{
				// Outside tug-of-war, lifeBox and timeBox are drawn with their text cleared,
				// leaving only their backgrounds behind the scores.
				lifeBox.text = "";
				lifeBox.Draw(spriteBatch);
				timeBox.text = "";
				timeBox.Draw(spriteBatch);
			}
			if (multiplayerType == MultiplayerType.TUG_O_WAR)
			{
				Vector2 position = (leftEnd + rightEnd) * 0.5f;
				position.Y -= 20f;
				Vector2 ropeOrigin = new Vector2(ropeTexture.Width / 2, ropeTexture.Height / 2);
				spriteBatch.Draw(ropeTexture, position, null, Color.White, 0f, ropeOrigin, IMAGE_SCALE, SpriteEffects.None, 0f);
				float trophyScale = 2f / 5f;
				float rotation = 0f;
				if (trophyBounceTimer > 0f)
				{
					// While bouncing, the trophy spins through two full turns (4π) as the timer
					// runs down, and its scale pulses above 0.4.
					rotation = trophyBounceTimer / trophyBounceDuration * (float)Math.PI * 4f;
					trophyScale += 0.3f * MakePulsey(trophyBounceTimer, 1f / 4f);
				}
				// A ratio of 1 puts the trophy at leftEnd, which is player 0's side because player
				// 0's hat sits at leftEnd. A high player 0 score therefore pulls the trophy toward
				// that player.
				position = leftEnd * currentTrophyRatio + rightEnd * (1f - currentTrophyRatio);
				position.Y -= 20f;
				Vector2 trophyOrigin = new Vector2(trophyTexture.Width / 2, trophyTexture.Height / 2);
				spriteBatch.Draw(trophyTexture, position, null, Color.White, rotation, trophyOrigin, trophyScale * IMAGE_SCALE, SpriteEffects.None, 0f);
			}
			foreach (Flyer flyer in flyerList)
			{
				flyer.Draw();
			}
			for (int i = 0; i < GetNumPlayers(); i++)
			{
				// Spreads players evenly from leftEnd to rightEnd; e.g. with 3 players the ratios
				// are 0, 0.5 and 1.
				float playerRatio = (float)i / (float)(GetNumPlayers() - 1);
				winBox.bkgColour = playerTint[i];
				// winBox is only used here as scratch for each player's position and colour. The
				// hat is drawn from winBox.position.
				winBox.position = leftEnd * (1f - playerRatio) + rightEnd * playerRatio;
				winBox.position.Y -= 20f;
				float scale = 0.81f;
				Vector2 hatOrigin = new Vector2(winTexture[i].Width / 2, winTexture[i].Height / 2);
				Vector2 hatPosition = new Vector2(winBox.position.X, winBox.position.Y);
				if (multiplayerType != MultiplayerType.TUG_O_WAR)
				{
					hatPosition.X -= 20f;
				}
				spriteBatch.Draw(winTexture[i], hatPosition, null, Color.White, 0f, hatOrigin, scale * IMAGE_SCALE, SpriteEffects.None, 0f);
			}
			if (multiplayerType != MultiplayerType.TUG_O_WAR)
			{
				// Scores use the same even spacing across the strip as the hats.
				float scoreSpacing = (rightEnd.X - leftEnd.X) / (GetNumPlayers() - 1);
				for (int j = 0; j < GetNumPlayers(); j++)
				{
					// A player's score grows by their collected pulse scale, and its height is
					// measured from a scaled "0". That measurement keeps the text vertically
					// centred on y 573 while it pulses.
					float scoreScale = 1f + 1f * player[j].GetCollectedPulseScale();
					Vector2 scoreSize = font.MeasureString("0") * scoreScale;
					Vector2 scorePosition = new Vector2(leftEnd.X + scoreSpacing * j + 15f, 573f - scoreSize.Y / 2f);
					spriteBatch.DrawString(font, player[j].GetScore().ToString(), scorePosition, txtColour, 0f, Vector2.Zero, scoreScale, SpriteEffects.None, 0f);
				}
			}
		}

		/// <summary>
		/// Draws one player hat per player in its own batch, 50 units apart starting 200 left of
		/// textArea's bottom-right corner. At least two hats are always shown.
		/// </summary>
		public void DrawNumPlayers()
		{
			spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, null, null, null, null, Instance.SpriteScale);
			Vector2 position = new Vector2(textArea.Right, textArea.Bottom);
			position.X -= 200f;
			position.Y -= 50f;
			for (int i = 0; i < Math.Max(2, GetNumPlayersToPlay()); i++)
			{
				Instance.spriteBatch.Draw(winTexture[i], position, null, Color.White, 0f, Vector2.Zero, 19f / 50f, SpriteEffects.None, 0f);
				position.X += 50f;
			}
			spriteBatch.End();
		}

		/// <summary>
		/// Formats as minutes:seconds:hundredths, e.g. 75.432 s gives "1:15:43". Minutes are not
		/// padded, and anything of an hour or more shows "forever".
		/// </summary>
		public static string FormatTimeString(TimeSpan time)
		{
			if (time.Hours >= 1)
			{
				return "forever";
			}
			int minutes = time.Minutes;
			int seconds = time.Seconds;
			int milliseconds = time.Milliseconds;
			string zero = "0";
			string timeText = minutes + ":";
			if (seconds < 10)
			{
				timeText += zero;
			}
			timeText = timeText + seconds + ":";
			// Milliseconds are truncated to two digits rather than rounded. Under 10 gives "00",
			// 45 gives "04" and 987 gives "98".
			if (milliseconds < 10)
			{
				timeText = timeText + zero + zero;
			}
			else if (milliseconds < 100)
			{
				timeText = timeText + zero + milliseconds.ToString().Substring(0, 1);
			}
			else
			{
				timeText += milliseconds.ToString().Substring(0, 2);
			}
			return timeText;
		}

		public static string FormatTimeString(float time)
		{
			// One unit of the float is 100000 ticks, which is 10 ms, so the input is in hundredths
			// of a second; e.g. 550 gives "0:05:50".
			return FormatTimeString(new TimeSpan((long)(time * 100000f)));
		}

		protected override void OnDeactivated(object sender, EventArgs args)
		{
			base.OnDeactivated(sender, args);
			// Records focus state after the base handling runs.
			isActive = false;
		}

		protected override void OnActivated(object sender, EventArgs args)
		{
			base.OnActivated(sender, args);
			isActive = true;
		}

		public void AddEcho(Echo echo)
		{
			echoList.Add(echo);
		}

		public void AddPulseRing(PulseRing pulseRing)
		{
			pulseRingList.Add(pulseRing);
			// Every pulse ring added plays the "Pulse Ring" cue, so spawning several at once plays
			// the cue several times.
			soundBank.PlayCue("Pulse Ring");
		}

		public void AddCrack(Crack crack)
		{
			crackList.Add(crack);
		}

		public void AddFlyer(Flyer flyer)
		{
			flyerList.Add(flyer);
		}

		public void AddRiser(Riser riser)
		{
			riserList.Add(riser);
		}

		public void OnCrystalSpawned(Crystal crystal)
		{
			totalCrystalsSpawned++;
		}

		/// <summary>
		/// Handles a crystal pickup. It advances the tutorial, records secrets, may spawn a hidden
		/// crystal, adds survival time and updates counters. For powerups, and for plain crystals
		/// when 1 to 3 remain, it then queues a rising message.
		/// </summary>
		public void OnCrystalCollected(Crystal crystal)
		{
			if (mode == GameMode.Overworld && crystal.GetScoreToSpawn() == 4)
			{
				// Progress follows a get, modify and submit pattern. Changes made to the record
				// are only kept once SubmitProgress is called.
				ProgressRecord progress = Progress.Instance.GetProgress();
				// Collecting the crystal with score-to-spawn 4 on the "CrashCourse" overworld
				// level moves the tutorial to stage 4 and resets Normal mode progress to 0. This
				// happens only once, because later visits find the stage already at 4.
				if (progress.TutorialStage < 4 && currentLevelName.CompareTo("CrashCourse") == 0)
				{
					progress.TutorialStage = 4;
					progress.SetModeProgress(GameMode.Normal, 0);
					Progress.Instance.SubmitProgress(progress);
				}
			}
			if (crystal.GetPowerupType() == PowerupType.Secret)
			{
				ProgressRecord progress = Progress.Instance.GetProgress();
				progress.SetSecretCollected(crystal.GetSecretCrystalNumber());
				Progress.Instance.SubmitProgress(progress);
			}
			if (Instance.GetMode() == GameMode.Hippy)
			{
				ProgressRecord progress = Progress.Instance.GetProgress();
				// On "CCrow" in Hippy mode, the third secret crystal appears at the first zone's
				// position. It spawns only when the score equals exactly 100 and that secret is
				// not yet collected.
				if (!progress.GetSecretCollected(3) && player[0].GetScore() == 100 && Instance.GetLevelName().CompareTo("CCrow") == 0)
				{
					Crystal secretCrystal = new Crystal((int)zoneList[0].GetPos().X, (int)zoneList[0].GetPos().Y, 0, PowerupType.Secret, false);
					secretCrystal.SetSecretCrystalNumber(3);
					crystalList.Add(secretCrystal);
				}
			}
			if (mode == GameMode.Survival)
			{
				// The bonus shrinks as the level goes on. For example, halfway through
				// SURVIVAL_MAX_TIME adds half of BONUS_SURVIVAL_TIME, and after that time adds
				// nothing.
				float amount = 1f - (float)levelTime.TotalSeconds / SURVIVAL_MAX_TIME;
				amount = MathHelper.Clamp(amount, 0f, 1f);
				survivalTimer += BONUS_SURVIVAL_TIME * amount;
			}
			// crystalsCollected skips both secret and dropped crystals, while
			// totalCrystalsCollected below skips only secret ones.
			if (!crystal.IsSecretCrystal() && !crystal.WasDropped())
			{
				crystalsCollected++;
			}
			if (!crystal.IsSecretCrystal())
			{
				totalCrystalsCollected++;
			}
			int numCrystalsRemaining = GetNumCrystalsRemaining();
			// Plain crystals produce a message only when 1, 2 or 3 remain. Every powerup type
			// produces one.
			if (crystal.GetPowerupType() == PowerupType.NoPowerup && (numCrystalsRemaining < 1 || numCrystalsRemaining > 3))
			{
				return;
			}
			string iText = "";
			switch (crystal.GetPowerupType())
			{
			case PowerupType.PulseRing:
				iText = "Single Pulse";
				break;
			case PowerupType.MultiRing:
				iText = "Pulse Chain";
				break;
			case PowerupType.Shrink:
				iText = "Shrink";
				break;
			case PowerupType.Stench:
				iText = "Stench";
				break;
			case PowerupType.CrystalMagnet:
				iText = "Crystal Magnet";
				break;
			case PowerupType.ExtraLife:
				iText = "Extra Life";
				break;
			case PowerupType.Secret:
				iText = "Secret Collected";
				break;
			case PowerupType.TimeFreeze:
				iText = "Time Freeze";
				break;
			case PowerupType.PlayerGhost:
				iText = "Blade";
				break;
			case PowerupType.Last:
				iText = "";
				break;
			default:
				// Only Normal mode gets the "N To Go" text. Plain crystals in other modes still
				// queue a Riser, but its text is empty.
				if (mode == GameMode.Normal)
				{
					switch (numCrystalsRemaining)
					{
					case 1:
						iText = "1 To Go";
						break;
					case 2:
						iText = "2 To Go";
						break;
					case 3:
						iText = "3 To Go";
						break;
					}
				}
				break;
			}
			Vector2 iRiseDir = new Vector2(0f, -1f);
			Riser riser = new Riser(iText, crystal.GetPos(), iRiseDir, PowerUpMessageTime, 1f, Color.White);
			AddRiser(riser);
		}

		public void OnScoreCollected(string text, Vector2 pos, float scale, Color col)
		{
			// The rise direction scales with the text scale, so larger score pop-ups also float up
			// faster.
			Vector2 iRiseDir = new Vector2(0f, 0f - scale);
			Riser riser = new Riser(text, pos, iRiseDir, ScoreUpMessageTime, scale, col);
			AddRiser(riser);
		}

		public void StartTrophyBounce()
		{
			// Restarts the bounce at full duration. DrawWins reads trophyBounceTimer for the spin
			// and pulse, so a new bounce cuts off one already running.
			trophyBounceTimer = trophyBounceDuration;
		}

		public void OnEchoCollided(Echo echo)
		{
			if (mode == GameMode.Survival)
			{
				// In Survival mode each echo collision subtracts a fixed penalty from
				// survivalTimer, with no lower bound applied here.
				survivalTimer -= PENALTY_SURVIVAL_TIME;
			}
		}

		public int GetCrystalsCollected()
		{
			return crystalsCollected;
		}

		public int GetTotalCrystalsCollected()
		{
			return totalCrystalsCollected;
		}

		public int GetTotalCrystalsSpawned()
		{
			return totalCrystalsSpawned;
		}

		public GameMode GetMode()
		{
			return mode;
		}

		/// <summary>
		/// Shows a frame-rate readout at (0, 64). The rate is recomputed from the frames counted
		/// over each window longer than 0.25 s, so it holds steady between updates.
		/// </summary>
		public void DrawFPS(GameTime gameTime)
		{
			spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied, null, null, null, null, SpriteScale);
			totalFrames++;
			elapsedTime += gameTime.ElapsedGameTime.TotalSeconds;
			if (elapsedTime > 0.25)
			{
				frameRate = totalFrames / elapsedTime;
				totalFrames = 0;
				elapsedTime = 0.0;
			}
			string text = (int)Math.Round(frameRate) + " FPS";
			Vector2 position = new Vector2(0f, 64f);
			spriteBatch.DrawString(font, text, position, Color.White);
			spriteBatch.End();
		}

		/// <summary>
		/// Compares squared distance with squared radii to avoid a square root. Touching circles
		/// count as colliding; e.g. centres 3 apart with radii 1 and 2 give 9 ≤ 9, which is true.
		/// </summary>
		public static bool TestCollision(Vector2 c1, float r1, Vector2 c2, float r2)
		{
			float radii = r1 + r2;
			radii *= radii;
			float distanceSquared = (c1 - c2).LengthSquared();
			return distanceSquared <= radii;
		}

		/// <summary>
		/// Returns a difference of squares, not a distance. It is positive when the circles
		/// overlap; e.g. radii summing to 3 with centres 2 apart gives 9 - 4 = 5.
		/// </summary>
		public static float GetCollisionOverlap(Vector2 c1, float r1, Vector2 c2, float r2)
		{
			float radii = r1 + r2;
			radii *= radii;
			float distanceSquared = (c1 - c2).LengthSquared();
			return radii - distanceSquared;
		}

		public static Vector2 GetCollisionPoint(Vector2 c1, float r1, Vector2 c2, float r2)
		{
			// Returns the midpoint of the overlap along the line of centres. For example, radii 2
			// and 2 with centres 3 apart give an overlap of 1, so the point lies 1.5 from c1.
			float halfOverlap = (r1 + r2 - (c1 - c2).Length()) / 2f;
			return c1 + Vector2.Normalize(c2 - c1) * (r1 - halfOverlap);
		}

		/// <summary>
		/// Draws up to seven rows of name, score and rank icon for a mode and level table, marking
		/// highScorePos with a separator. It draws into the batch the caller has already begun.
		/// </summary>
		protected void DrawHighScores(GameMode tableMode, string tableLevel)
		{
			List<string> names = HighScores.Instance.GetNameList(tableMode, tableLevel);
			List<string> scores = HighScores.Instance.GetScoreList(tableMode, tableLevel);
			List<int> trophies = HighScores.Instance.GetTrophyList(tableMode, tableLevel);
			float lineHeight = font.LineSpacing * screenBox.scale;
			// Starts at the top of screenBox's scaled text. Each row advances by one line before
			// drawing, so the first row sits one line below that top edge.
			float rowY = screenBox.position.Y - font.MeasureString(screenBox.text).Y * screenBox.scale / 2f;
			for (int row = 0; row < 7 && row < names.Count; row++)
			{
				// The last row shows the new score when it is further down the table.
				int i = (row == 6 && highScorePos > 6) ? highScorePos : row;
				rowY += lineHeight;
				Vector2 position = new Vector2(screenBox.position.X - 170f, rowY);
				spriteBatch.DrawString(font, (i + 1) + ". " + CropPlayerName(names[i], 250), position, txtColour, 0f, Vector2.Zero, screenBox.scale, SpriteEffects.None, 0f);
				// Scores are right-aligned to 200 units right of screenBox, and names start 170
				// units left of it.
				position.X = screenBox.position.X + 200f - font.MeasureString(scores[i]).X * screenBox.scale;
				spriteBatch.DrawString(font, scores[i], position, txtColour, 0f, Vector2.Zero, screenBox.scale, SpriteEffects.None, 0f);
				// A negative trophy value draws no rank icon. The icon is scaled to exactly one
				// line height.
				if (trophies[i] >= 0)
				{
					// Table trophies run from 0 (jewel) to 4 (echo), the ranks the other way.
					Texture2D texture = Achievements.GetRankTexture((AchievementRank)(4 - trophies[i]));
					spriteBatch.Draw(texture, new Vector2(screenBox.position.X - 195f, rowY + lineHeight / 2f), null, Color.White, 0f, new Vector2(texture.Width / 2, texture.Height / 2), lineHeight / texture.Height, SpriteEffects.None, 0f);
				}
				if (i == highScorePos)
				{
					// The separator is drawn under the row whose table index is the new score's
					// position.
					spriteBatch.Draw(separatorTexture, new Rectangle((int)screenBox.position.X - 210, (int)(rowY + lineHeight) - 2, 420, separatorTexture.Height), Color.White);
				}
			}
		}

		/// <summary>
		/// Entities such as the level, zones, echoes and players are drawn outside any batch opened
		/// here, so each handles its own sprite session. The order of calls sets the layering, with
		/// later calls appearing on top.
		/// </summary>
		protected override void Draw(GameTime gameTime)
		{
			GraphicsDevice.Clear(Color.Black);
			if (gameState == GameState.Splash || gameState == GameState.InitSignIn || gameState == GameState.MemorySelect)
			{
				spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, null, SpriteScale);
				// The splash is stretched over the 800x600 space that SpriteScale maps onto the
				// screen.
				spriteBatch.Draw(splashScreen, new Rectangle(0, 0, 800, 600), Color.White);
				if (!string.IsNullOrEmpty(moreBox.text))
				{
					moreBox.Draw(spriteBatch);
				}
				spriteBatch.End();
			}
			else if (gameState == GameState.Marketing || gameState == GameState.ViewMarketing)
			{
				DrawMarketing(gameTime);
			}
			else if (gameState == GameState.Upsell)
			{
				DrawUpsell(gameTime);
			}
			else
			{
				level.Draw(gameTime);
				foreach (Zone zone in zoneList)
				{
					zone.Draw();
				}
				foreach (Echo echo in echoList)
				{
					echo.Draw();
				}
				foreach (Crystal crystal in crystalList)
				{
					crystal.Draw();
				}
				foreach (Crystal crystal in droppedCrystalList)
				{
					crystal.Draw();
				}
				foreach (PulseRing pulseRing in pulseRingList)
				{
					pulseRing.Draw();
				}
				foreach (Crack crack in crackList)
				{
					crack.Draw();
				}
				for (int i = 0; i < GetNumPlayers(); i++)
				{
					player[i].Draw();
					player[i].DrawPain(gameTime);
				}
				ScreenEffects.DrawQueuedEffects();
				foreach (Zone zone in zoneList)
				{
					zone.DrawUI();
				}
				Particles.Draw(spriteBatch, ParticleScale);
				UIParticles.Draw(spriteBatch, ParticleScale);
				// The HUD and lives are hidden on the map screen. The countdown still draws there
				// when its state applies.
				if (!OnMapScreen())
				{
					DrawNewUIElements(gameTime);
					DrawLives(gameTime);
				}
				DrawCountDown(gameTime);

				// Opens one shared batch for the overlay stage. Everything up to the End below
				// must draw without starting its own session.
				spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, null, SpriteScale);
				if (mode == GameMode.Multiplayer)
				{
					// In Multiplayer mode DrawWins draws the flyers itself, which is why the else
					// branch is the only other place they are drawn.
					DrawWins(gameTime);
				}
				else
				{
					foreach (Flyer flyer in flyerList)
					{
						flyer.Draw();
					}
				}
				foreach (Riser riser in riserList)
				{
					riser.Draw();
				}
				if (isInReplay)
				{
					DrawReplay(gameTime);
				}
				if (PopUpTimer > 0f)
				{
					if (popUpType == AchievementType.NA)
					{
						DrawLevelUnlockPopUp(gameTime);
					}
					else
					{
						DrawAchievementPopUp(gameTime);
					}
				}
				if (gameState == GameState.GameOver || gameState == GameState.Victory || gameState == GameState.LevelComplete)
				{
					// Victory and LevelComplete share levelCompleteTexture; only GameOver uses
					// gameOverTexture.
					Texture2D texture = gameState == GameState.GameOver ? gameOverTexture : levelCompleteTexture;
					spriteBatch.Draw(texture, new Vector2(400f, 120f), null, Color.White, 0f, new Vector2(texture.Width / 2, texture.Height / 2), IMAGE_SCALE, SpriteEffects.None, 0f);
				}
				foreach (TextBox box in new TextBox[] { levelNameBox, profileNameBox, screenBox, moreBox, bigMoreBox })
				{
					if (!string.IsNullOrEmpty(box.text))
					{
						box.Draw(spriteBatch);
					}
				}
				// In LevelInfo, the table shows for the pending mode and level unless that mode is
				// Multiplayer. In every other state it shows only during LevelComplete or
				// HighScores, using the current mode and level.
				if (gameState == GameState.LevelInfo ? pendingMode != GameMode.Multiplayer : gameState == GameState.LevelComplete || gameState == GameState.HighScores)
				{
					DrawHighScores(gameState == GameState.LevelInfo ? pendingMode : mode, gameState == GameState.LevelInfo ? pendingLevel : currentLevelName);
				}
				if (gameState == GameState.Instructions)
				{
					DrawInstructionImages();
				}
				else if (gameState == GameState.AchievementInfo)
				{
					DrawAchievementInfo(gameTime);
				}
				else if (gameState == GameState.Credits)
				{
					m_credits.Draw(gameTime);
				}
				else if (gameState == GameState.LockedInfo)
				{
					int unlockTex = GetNumUnlockTex(pendingMode, levelUnlock);
					// A result of 1 shows the level's own unlock picture, -1 shows
					// trialLockTexture, and any other value shows the generic lock.
					Texture2D texture = unlockTex == 1 ? GetLevelUnlockTex(GameMode.Normal, levelUnlock) : unlockTex == -1 ? trialLockTexture : lockTexture;
					spriteBatch.Draw(texture, new Vector2(400f, 420f), null, Color.White, 0f, new Vector2(texture.Width / 2, texture.Height / 2), 1f, SpriteEffects.None, 0f);
				}
				spriteBatch.End();

				// Runs after the shared batch ends, as does DrawNumPlayers, which opens its own
				// batch. The game-over screen appears at multiplayer game over, and also on
				// LevelInfo when a multiplayer game is pending.
				if (mode == GameMode.Multiplayer ? gameState == GameState.GameOver : gameState == GameState.LevelInfo && pendingMode == GameMode.Multiplayer)
				{
					DrawMultiplayerGameOver(gameTime);
				}
				else if (gameState == GameState.NumPlayers)
				{
					DrawNumPlayers();
				}
			}
			base.Draw(gameTime);
		}

		/// <summary>
		/// numPlayers applies in Multiplayer and Cooperative modes and on the two player-select
		/// maps. Everywhere else the game is single-player, which bounds every per-player loop
		/// here.
		/// </summary>
		public int GetNumPlayers()
		{
			if (mode == GameMode.Multiplayer || mode == GameMode.Cooperative || currentLevelName == "NumPlayersMap" || currentLevelName == "MultiplayerMap")
			{
				return numPlayers;
			}
			return 1;
		}
	}
}
