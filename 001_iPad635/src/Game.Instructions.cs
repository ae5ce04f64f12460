using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;

namespace Echoes
{
	public partial class Game : Ixrero.IxreroGame
	{
		/// <summary>
		/// Draw any processed instruction images on the screen
		/// </summary>
		public void DrawInstructionImages()
		{
			// Overworld draws tutorial images instead; other modes draw nothing here.
			if (this.mode == GameMode.Normal)
			{
				// These cases match the levelUnlock cases in GetNormalInstructionText. The blank
				// lines in that text leave room for these images, so positions and line counts
				// need to change together.
				switch (levelUnlock)
				{
					case 0://Echo movement
						{
							// The origin is the texture centre (integer halves), so each position
							// given is where the image's centre lands. Three copies are drawn 50
							// pixels apart at y 180.
							Vector2 origin = new Vector2(instructionTexture[18].Width / 2, instructionTexture[18].Height / 2);
							spriteBatch.Draw(instructionTexture[18], new Vector2(350, 180), null, Color.White, 0, origin, IMAGE_SCALE, SpriteEffects.None, 0f);
							spriteBatch.Draw(instructionTexture[18], new Vector2(400, 180), null, Color.White, 0, origin, IMAGE_SCALE, SpriteEffects.None, 0f);
							spriteBatch.Draw(instructionTexture[18], new Vector2(450, 180), null, Color.White, 0, origin, IMAGE_SCALE, SpriteEffects.None, 0f);
							origin = new Vector2(instructionTexture[2].Width / 2, instructionTexture[2].Height / 2);
							// Drawn at its own fixed scale rather than IMAGE_SCALE.
							spriteBatch.Draw(instructionTexture[2], new Vector2(400, 415), null, Color.White, 0, origin, 0.66666666666F, SpriteEffects.None, 0f);
							break;
						}
					case 1://Pulse chains
						{
							Vector2 origin = new Vector2(instructionTexture[10].Width / 2, instructionTexture[10].Height / 2);
							spriteBatch.Draw(instructionTexture[10], new Vector2(400, 200), null, Color.White, 0, origin, IMAGE_SCALE, SpriteEffects.None, 0f);
							origin = new Vector2(instructionTexture[3].Width / 2, instructionTexture[3].Height / 2);
							// This uses the same position and origin as the image above, so the
							// two overlap. With equal layer depth, the later call sits on top when
							// the batch keeps call order.
							spriteBatch.Draw(instructionTexture[3], new Vector2(400, 200), null, Color.White, 0, origin, IMAGE_SCALE, SpriteEffects.None, 0f);
							break;
						}
					case 2://Life Crystal
						{
							Vector2 origin = new Vector2(instructionTexture[11].Width / 2, instructionTexture[11].Height / 2);
							spriteBatch.Draw(instructionTexture[11], new Vector2(400, 239), null, Color.White, 0, origin, IMAGE_SCALE, SpriteEffects.None, 0f);
							origin = new Vector2(instructionTexture[4].Width / 2, instructionTexture[4].Height / 2);
							spriteBatch.Draw(instructionTexture[4], new Vector2(400, 239), null, Color.White, 0, origin, IMAGE_SCALE, SpriteEffects.None, 0f);
							break;
						}
					case 3://Safe zone
						{
							Vector2 origin = new Vector2(instructionTexture[5].Width / 2, instructionTexture[5].Height / 2);
							spriteBatch.Draw(instructionTexture[5], new Vector2(400, 241), null, Color.White, 0, origin, IMAGE_SCALE, SpriteEffects.None, 0f);
							break;
						}
					case 8://Magnetic crystal
						{
							Vector2 origin = new Vector2(instructionTexture[12].Width / 2, instructionTexture[12].Height / 2);
							spriteBatch.Draw(instructionTexture[12], new Vector2(400, 202), null, Color.White, 0, origin, IMAGE_SCALE, SpriteEffects.None, 0f);
							origin = new Vector2(instructionTexture[6].Width / 2, instructionTexture[6].Height / 2);
							spriteBatch.Draw(instructionTexture[6], new Vector2(400, 202), null, Color.White, 0, origin, IMAGE_SCALE, SpriteEffects.None, 0f);
							break;
						}
					case 10://Time crystal
						{
							Vector2 origin = new Vector2(instructionTexture[13].Width / 2, instructionTexture[13].Height / 2);
							spriteBatch.Draw(instructionTexture[13], new Vector2(400, 196), null, Color.White, 0, origin, IMAGE_SCALE, SpriteEffects.None, 0f);
							origin = new Vector2(instructionTexture[7].Width / 2, instructionTexture[7].Height / 2);
							spriteBatch.Draw(instructionTexture[7], new Vector2(400, 196), null, Color.White, 0, origin, IMAGE_SCALE, SpriteEffects.None, 0f);
							break;
						}
					case 16:
						{
							Vector2 origin = new Vector2(instructionTexture[14].Width / 2, instructionTexture[14].Height / 2);
							spriteBatch.Draw(instructionTexture[14], new Vector2(400, 220), null, Color.White, 0, origin, IMAGE_SCALE, SpriteEffects.None, 0f);
							origin = new Vector2(instructionTexture[8].Width / 2, instructionTexture[8].Height / 2);
							spriteBatch.Draw(instructionTexture[8], new Vector2(400, 220), null, Color.White, 0, origin, IMAGE_SCALE, SpriteEffects.None, 0f);
							break;
						}
					case 18:
						{
							Vector2 origin = new Vector2(instructionTexture[15].Width / 2, instructionTexture[15].Height / 2);
							spriteBatch.Draw(instructionTexture[15], new Vector2(400, 220), null, Color.White, 0, origin, IMAGE_SCALE, SpriteEffects.None, 0f);
							origin = new Vector2(instructionTexture[9].Width / 2, instructionTexture[9].Height / 2);
							spriteBatch.Draw(instructionTexture[9], new Vector2(400, 220), null, Color.White, 0, origin, IMAGE_SCALE, SpriteEffects.None, 0f);
							break;
						}
				}
			}
			else if (mode == GameMode.Overworld)
			{
				DrawTutorialImages();
			}
		}

		/// <summary>
		/// Draw any images that should be there on the screen on here.
		/// </summary>
		public void DrawTutorialImages()
		{
			// Tutorial stages other than 1 and 2 draw no images.
			switch (Progress.Instance.GetProgress().TutorialStage)
			{
				case 1:
					{
						Vector2 origin = new Vector2(instructionTexture[0].Width / 2, instructionTexture[0].Height / 2);
						spriteBatch.Draw(instructionTexture[0], new Vector2(475, 280), null, Color.White, 0, origin, IMAGE_SCALE, SpriteEffects.None, 0f);
						origin = new Vector2(instructionTexture[1].Width / 2, instructionTexture[1].Height / 2);
						spriteBatch.Draw(instructionTexture[1], new Vector2(500, 385), null, Color.White, 0, origin, IMAGE_SCALE, SpriteEffects.None, 0f);
						break;
					}
				case 2:
					{
						// π/2 turns the sprites a quarter turn clockwise on screen, since the y
						// axis points down. Textures 21 and 1 in this case stay unrotated.
						float angle = (float)Math.PI / 2;
						Vector2 origin = new Vector2(instructionTexture[19].Width / 2, instructionTexture[19].Height / 2);
						spriteBatch.Draw(instructionTexture[19], new Vector2(325, 265), null, Color.White, angle, origin, IMAGE_SCALE, SpriteEffects.None, 0f);
						spriteBatch.Draw(instructionTexture[19], new Vector2(375, 265), null, Color.White, angle, origin, IMAGE_SCALE, SpriteEffects.None, 0f);
						spriteBatch.Draw(instructionTexture[19], new Vector2(425, 265), null, Color.White, angle, origin, IMAGE_SCALE, SpriteEffects.None, 0f);
						origin = new Vector2(instructionTexture[21].Width / 2, instructionTexture[21].Height / 2);
						spriteBatch.Draw(instructionTexture[21], new Vector2(475, 265), null, Color.White, 0, origin, IMAGE_SCALE, SpriteEffects.None, 0f);
						origin = new Vector2(instructionTexture[20].Width / 2, instructionTexture[20].Height / 2);
						spriteBatch.Draw(instructionTexture[20], new Vector2(325, 450), null, Color.White, angle, origin, IMAGE_SCALE, SpriteEffects.None, 0f);
						spriteBatch.Draw(instructionTexture[20], new Vector2(375, 450), null, Color.White, angle, origin, IMAGE_SCALE, SpriteEffects.None, 0f);
						spriteBatch.Draw(instructionTexture[20], new Vector2(425, 450), null, Color.White, angle, origin, IMAGE_SCALE, SpriteEffects.None, 0f);
						origin = new Vector2(instructionTexture[1].Width / 2, instructionTexture[1].Height / 2);
						spriteBatch.Draw(instructionTexture[1], new Vector2(475, 450), null, Color.White, 0, origin, IMAGE_SCALE, SpriteEffects.None, 0f);
						break;
					}
			}
		}

		/// <summary>
		/// Get the instruction text based on the game mode
		/// </summary>
		/// <returns>instruction text</returns>
		public string GetInstructionText()
		{
			// Modes not listed get an empty string, meaning no instructions.
			switch (mode)
			{
				case GameMode.Overworld :
					return this.GetOverworldInstructionText();
				case GameMode.Normal:
					return this.GetNormalInstructionText();
				case GameMode.CandyStore :
					return this.GetCandyStoreInstructionText();
				case GameMode.Survival :
					return this.GetSurvivalInstructionText();
				case GameMode.Hippy :
					return this.GetHippyInstructionText();
				case GameMode.Multiplayer :
					return this.GetMultiplayerInstructionText();
				default :
					return "";
			}
		}

		/// <summary>
		/// Get the instruction text for the overworld
		/// </summary>
		/// <returns>instruction text</returns>
		public string GetOverworldInstructionText()
		{
			string text = "";
			// Stages other than 1 to 3 leave the text empty.
			switch (Progress.Instance.GetProgress().TutorialStage)
			{
				case 1:
					text = "Before we go any further, there\n";
					text += "are some things you need to know.\n\n";
					text += "These are crystals:\n";
					text += "Collecting them is good.\n\n";
					text += "And these are echoes:\n";
					text += "Running into them is bad.";
					break;
				case 2:
					text = "But here's the catch:\n";
					text += "Echoes are old versions of you.\n\n\n";
					text += "Every time you collect a crystal,\n";
					text += "you create an echo that traces\n";
					text += "your path back and forth.\n";
					break;
				case 3:
					text = "Now try collecting some\n";
					text += "crystals and watch the\n";
					text += "echoes that you create.\n\n";
					text += "Don't worry - you're\n";
					text += "safe in here.";
					break;
			}

			screenBox.scale = 0.9f;

			return text;
		}

		/// <summary>
		/// Get the instruction text for normal mode
		/// </summary>
		/// <returns>instruction text</returns>
		public string GetNormalInstructionText()
		{
			string text = "";
			switch (levelUnlock)
			{				
				case 0:
					text = "Watch out for these dots:\n\n";
					text += "They will tell you when\n";
					text += "an echo is approaching.\n\n";
					text += "From now on, if you hit an\n";
					text += "echo, you will lose a Life:\n\n";
					break;
				case 1:
					text = "This is a Pulse Chain Crystal:\n\n";
					text += "It triggers an energy ring\n";
					text += "that kills Echoes and can\n";
					text += "kick off devestating chain\n";
					text += "reactions.\n\n";
					break;
				case 2:
					text = "This is a Life Crystal:\n\n";
					text += "It gives you an extra life.\n\n\n";
					break;
				case 3:
					text = "This is a Safe Zone:\n\n\n\n";
					text += "While standing on it you\n";
					text += "can't be harmed.\n\n";
					break;
				case 8:
					text = "This is a Magnetic Crystal:\n\n";
					text += "It causes other crystals to be\n";
					text += "drawn towards you. But stay on\n";
					text += "the move or the resulting Echoes\n";
					text += "may spawn right under your feet.\n\n";
					break;
				case 10:
					text = "This is a Time Crystal:\n\n";
					text += "It temporarily freezes time.\n";
					text += "Watch out though, hitting a\n";
					text += "frozen echo will still cost\n";
					text += "you a life.\n\n";
					break;
				case 16:
					text = "This is a Blade Crystal:\n\n";
					text += "It makes you invulnerable\n";
					text += "for a limited time.\n\n\n";
					break;
				case 18:
					text = "This is a Shrink Crystal:\n\n";
					text += "It makes you much smaller\n";
					text += "for a limited time.\n\n\n";
					break;
				default :
					break;
			}

			// Set before GetRandomTip is called so that a backstory tip can lower it to 0.7
			// afterwards. Moving this below the tip call would undo that.
			screenBox.scale = 0.9f;

			if (text.Length == 0)
			{
				// An empty text means this levelUnlock has no dedicated message, so a random tip
				// takes its place.
				text += this.GetRandomTip() + "\n\n";
			}

			// The win target is the level's crystal marker count, read at call time.
			text += "Collect " + level.crystalMarkers.Count + " Crystals to Win.";

			return text;
		}

		/// <summary>
		/// Determines whether the 'bonus mode' tip should be added to the tips
		/// </summary>
		/// <returns>boolean</returns>
		private bool AddBonusModeTip()
		{
			ProgressRecord progress = Progress.Instance.GetProgress();

			// The tip needs unlock 4 to have been seen, and it is dropped once levels 69 to 72
			// have all been played.
			if (progress.GetUnlockSeen(4) == false)
			{ // Don't add the tip until the user has seen this unlock
				return false;
			}
			if (progress.GetLevelPlayed(69) &&
					progress.GetLevelPlayed(70) &&
					progress.GetLevelPlayed(71) &&
					progress.GetLevelPlayed(72))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Determines whether the 'easier' tip should be added to the tips
		/// </summary>
		/// <returns>boolean</returns>
		private bool AddGoFastTip()
		{
			ProgressRecord progress = Progress.Instance.GetProgress();

			// Don't add this tip in Hippy or Multiplayer mode
			if (mode == GameMode.Hippy || mode == GameMode.Multiplayer)
			{
				return false;
			}

			// Don't add this tip if a decent amount of high scores are in
			if (progress.GetNumTopScores() >= 8)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Determines whether the 'more difficult' tip should be added to the tips
		/// </summary>
		/// <returns>boolean</returns>
		private bool AddMoveSlowlyTip()
		{
			ProgressRecord progress = Progress.Instance.GetProgress();

			// Don't add this tip unless the current mode is Normal
			if (mode != GameMode.Normal)
			{
				return false;
			}

			int maxLevel = progress.GetModeProgress(GameMode.Normal);
			// The level whose index equals the Normal progress value must itself have been played,
			// not just reached.
			if (!progress.GetLevelPlayed(maxLevel))
			{ // Don't add this tip until the user has played a level at the maximum possible standard
				return false;
			}

			return true;
		}

		/// <summary>
		/// Determines whether the 'trophy screen' tip should be added to the tips
		/// </summary>
		/// <returns>boolean</returns>
		private bool AddTrophyScreenTip()
		{
			if (Achievements.Instance.GetTotalAchievementValue() <= 0)
			{ // Don't add the tip until the user has some trophies
				return false;
			}

			ProgressRecord progress = Progress.Instance.GetProgress();
			int maxLevel = progress.GetModeProgress(GameMode.Normal);
			// Playing level 73 turns this tip off even when trophies exist.
			if (progress.GetLevelPlayed(73))
			{ // Don't add this tip if we've finished the game normally
				return false;
			}
			return true;
		}

		/// <summary>
		/// Determines whether the 'real life' tip should be added to the tips
		/// </summary>
		/// <returns>boolean</returns>
		private bool AddRealLifeTip()
		{
			ProgressRecord progress = Progress.Instance.GetProgress();
			int maxLevel = progress.GetModeProgress(GameMode.Normal);
			// Normal progress thresholds are 8 for the slouching tip, 16 for this one and 24 for
			// the backstory tip.
			if (maxLevel < 16)
			{ // Don't add this tip if we haven't reached a certain point in the game
				return false;
			}
			return true;
		}

		/// <summary>
		/// Determines whether the 'slouching' tip should be added to the tips
		/// </summary>
		/// <returns>boolean</returns>
		private bool AddSlouchingTip()
		{
			ProgressRecord progress = Progress.Instance.GetProgress();
			int maxLevel = progress.GetModeProgress(GameMode.Normal);
			if (maxLevel < 8)
			{ // Don't add this tip if we haven't reached a certain point in the game
				return false;
			}
			return true;
		}

		/// <summary>
		/// Determines whether the 'backstory' tip should be added to the tips
		/// </summary>
		/// <returns>boolean</returns>
		private bool AddBackstoryTip()
		{
			ProgressRecord progress = Progress.Instance.GetProgress();
			int maxLevel = progress.GetModeProgress(GameMode.Normal);
			if (maxLevel < 24)
			{ // Don't add this tip if we haven't reached a certain point in the game
				return false;
			}

			return true;
		}

		/// <summary>
		/// Get a random tip from the Tip list based on the current game mode
		/// </summary>
		/// <returns>tip</returns>
		public string GetRandomTip()
		{
			//Build up all the allowed tips
			List<TipPair> allowedTipPairs = new List<TipPair>();

			// Weights are relative to each other. List order changes which roll maps to which tip,
			// but not the odds.
			allowedTipPairs.Add(new TipPair(TipIndex.AD_LIKE, 100));
			allowedTipPairs.Add(new TipPair(TipIndex.AD_LOVE, 100));

			allowedTipPairs.Add(new TipPair(TipIndex.GENERAL_BLOCK_CORRIDOR, 75));
			allowedTipPairs.Add(new TipPair(TipIndex.GENERAL_FAST_COLLISION, 75));

			if (this.AddGoFastTip())
			{
				allowedTipPairs.Add(new TipPair(TipIndex.GENERAL_GO_FAST, 200));
			}
			if (this.AddMoveSlowlyTip())
			{
				allowedTipPairs.Add(new TipPair(TipIndex.GENERAL_MOVE_SLOWLY, 200));
			}

			if (this.AddBonusModeTip())
			{
				allowedTipPairs.Add(new TipPair(TipIndex.MENU_BONUS_MODES, 400));
			}

			allowedTipPairs.Add(new TipPair(TipIndex.MENU_TROPHY_RANKS, 75));
			if (this.AddTrophyScreenTip())
			{
				allowedTipPairs.Add(new TipPair(TipIndex.MENU_TROPHY_SCREEN, 400));
			}

			if (this.AddRealLifeTip())
			{
				allowedTipPairs.Add(new TipPair(TipIndex.HUMOUR_REAL_LIFE, 100));
			}

			if (this.AddSlouchingTip())
			{
				allowedTipPairs.Add(new TipPair(TipIndex.HUMOUR_SLOUCHING, 50));
			}

			if (this.AddBackstoryTip())
			{
				allowedTipPairs.Add(new TipPair(TipIndex.HUMOUR_BACKSTORY, 150));
			}

			switch (mode)
			{
				case GameMode.Normal :
					allowedTipPairs.Add(new TipPair(TipIndex.ARCADE_SACRIFICE_LIFE, 175));
					allowedTipPairs.Add(new TipPair(TipIndex.ARCADE_REPLAY_FASTEST, 175));
					allowedTipPairs.Add(new TipPair(TipIndex.ARCADE_REPLAY_RUN, 175));
					allowedTipPairs.Add(new TipPair(TipIndex.ARCADE_SLOW_DOWN, 175));
					break;
				case GameMode.CandyStore :
					allowedTipPairs.Add(new TipPair(TipIndex.JACKPOT_CUT_LOSES, 200));
					allowedTipPairs.Add(new TipPair(TipIndex.JACKPOT_DECISIVE, 200));
					allowedTipPairs.Add(new TipPair(TipIndex.JACKPOT_STRATEGIZE, 200));
					break;
				case GameMode.Survival :
					allowedTipPairs.Add(new TipPair(TipIndex.SURVIVAL_CLEAR, 175));
					allowedTipPairs.Add(new TipPair(TipIndex.SURVIVAL_GRAB_CRYSTALS, 175));
					allowedTipPairs.Add(new TipPair(TipIndex.SURVIVAL_LONG_CHAIN, 175));
					allowedTipPairs.Add(new TipPair(TipIndex.SURVIVAL_LOW_TIME, 175));
					break;
				case GameMode.Hippy :
					allowedTipPairs.Add(new TipPair(TipIndex.CLOCKWORK_ANALOGUE, 200));
					allowedTipPairs.Add(new TipPair(TipIndex.CLOCKWORK_RELAX, 200));
					allowedTipPairs.Add(new TipPair(TipIndex.CLOCKWORK_TAKE_TIME, 200));
					break;
				case GameMode.Multiplayer :
					// Each duel mode's tip is offered only while a different duel mode is being
					// played.
					if (multiplayerType != MultiplayerType.BOUNTY)
					{
						allowedTipPairs.Add(new TipPair(TipIndex.DUEL_BOUNTY, 175));
					}
					if (multiplayerType != MultiplayerType.GAUNTLET)
					{
						allowedTipPairs.Add(new TipPair(TipIndex.DUEL_GAUNTLET, 175));
					}
					if (multiplayerType != MultiplayerType.TUG_O_WAR)
					{
						allowedTipPairs.Add(new TipPair(TipIndex.DUEL_TUG_O_WAR, 175));
					}
					allowedTipPairs.Add(new TipPair(TipIndex.DUEL_POWER_UPS, 175));
					allowedTipPairs.Add(new TipPair(TipIndex.DUEL_PUSH, 175));
					break;
			}

			//Sum the 'chance' value of all of the objects
			int totalChance = 0;
			// The list always holds the two AD tips, the two GENERAL tips and MENU_TROPHY_RANKS,
			// so the total is at least 425 and random.Next never receives zero.
			foreach (TipPair pair in allowedTipPairs)
			{
				totalChance += pair.chance;
			}

			//Get a random number between 0 and totalChance - 1
			int randomNumber = random.Next(totalChance);

			//Compare the random number to the chance value, until it reaches zero
			foreach (TipPair pair in allowedTipPairs)
			{
				// Weighted pick: randomNumber starts in [0, totalChance) and each tip's weight is
				// subtracted until it goes negative, so a tip is chosen with probability weight /
				// total. With weights 100, 100, 75 and a roll of 210, the steps give 110, 10, -65
				// and the third tip wins. Since the roll is below the sum, the loop returns before
				// the list ends.
				randomNumber -= pair.chance;

				if (randomNumber < 0)
				{ // That tip has been chosen
					string textToReturn = Tips[(int)pair.index];
					
					if (pair.index == TipIndex.HUMOUR_BACKSTORY)
					{ // Make the backstory text smaller, since it doesn't all fit in
						// This overrides the 0.9 scale set by the instruction-text builders. It
						// only takes effect because they set 0.9 before calling here.
						this.screenBox.scale = 0.7f;
					}
					
					return textToReturn;
				}
			}

			return "";
		}

		/// <summary>
		/// Get the instruction text for candy store mode
		/// </summary>
		/// <returns>instruction text</returns>
		public string GetCandyStoreInstructionText()
		{
			string text = "";
			switch (levelUnlock)
			{
				case 1:
					text = "Each crystal you collect raises\n";
					text += "the value of the next one.\n\n";
					text += "However, hitting an Echo\n";
					text += "resets the jackpot.\n\n";
					break;
				case 5:
					text = "Remember, sometimes it's better\n";
					text += "to end your run than wait too\n";
					text += "long for an opening.\n\n";
					break;
			}

			// Must stay ahead of the GetRandomTip call below so the backstory tip's 0.7 scale is
			// not overwritten.
			screenBox.scale = 0.9f;

			if (text.Length == 0)
			{
				text += this.GetRandomTip() + "\n\n";
			}

			text += "Get the highest score you can\n";
			text += "in 60 seconds.";

			return text;
		}

		/// <summary>
		/// Get the instruction text for survival mode
		/// </summary>
		/// <returns>instruction text</returns>
		public string GetSurvivalInstructionText()
		{
			string text = "";
			switch (levelUnlock)
			{
				case 2:
					text = "You start with 10 seconds.\n";
					text += "Collecting Crystals adds time.\n";
					text += "Hitting Echoes loses time.\n\n";
					text += "Score Pulse Chain Combos for.\n";
					text += "big points.\n\n";
					break;
				case 7:
					text = "Every time you clear the level\n";
					text += "of Echoes with a Pulse Chain,\n";
					// The bonus is read from SURVIVAL_CLEAR_SCORE_BONUS, so the text follows that
					// constant.
					text += "you get a " + SURVIVAL_CLEAR_SCORE_BONUS + " point bonus.\n\n";
					break;
				case 12:
					text = "Any points you score with less\n";
					text += "than 4 seconds on the clock\n";
					text += "have a x2 bonus modifier.\n\n";
					text += "If it's less than 2 seconds,\n";
					text += "that modifier goes up to x4.\n\n";
					break;
			}

			// Must stay ahead of the GetRandomTip call below so the backstory tip's 0.7 scale is
			// not overwritten.
			screenBox.scale = 0.9f;

			if (text.Length == 0)
			{
				text += this.GetRandomTip() + "\n\n";
			}

			text += "Get the highest score you can\n";
			text += "before your time runs out.";

			return text;
		}

		/// <summary>
		/// Get the instruction text for the hippy mode
		/// </summary>
		/// <returns>instruction text</returns>
		public string GetHippyInstructionText()
		{
			string text = "";
			switch (levelUnlock)
			{
				case 3:
					text = "You control when Echoes move:\n\n";
					text += "Press <RightShoulder> to move them forwards.\n\n";
					text += "Press <LeftShoulder> to move them backwards.\n\n";
					break;
				case 6:
					text = "When you need to pass through a\n";
					text += "tight space, hold down <OK> for\n";
					text += "precision movement.\n\n";
					break;
			}

			// Must stay ahead of the GetRandomTip call below so the backstory tip's 0.7 scale is
			// not overwritten.
			screenBox.scale = 0.9f;

			if (text.Length == 0)
			{
				text += this.GetRandomTip() + "\n\n";
			}

			text += "Collect as many crystals as you\n";
			text += "can without hitting an echo.";

			return text;
		}

		/// <summary>
		/// Get the instruction text for multiplayer mode
		/// </summary>
		/// <returns>instruction text</returns>
		public string GetMultiplayerInstructionText()
		{
			string text = "";

			switch (multiplayerType)
			{
				case MultiplayerType.BOUNTY:
					text = "Bounty\n\n";
					text += "Whoever has the most crystals\n";
					text += "at the end of 1 minute wins.\n\n";
					text += "Hurry to collect crystals, but\n";
					text += "watch out, every time you die,\n";
					text += "you drop a crystal.";
					break;
				case MultiplayerType.TUG_O_WAR:
					text = "Tug-O-War\n\n";
					text += "Collect crystals to pull the\n";
					text += "trophy towards you.\n\n";
					text += "The first player to pull it all\n";
					text += "the way to their side wins.";
					break;
				case MultiplayerType.GAUNTLET:
					text = "Gauntlet\n\n";
					text += "The first player to collect 8\n";
					text += "crystals wins.\n\n";
					text += "Beware, the more you collect,\n";
					text += "the bigger your hat gets and if\n";
					text += "you die, your count resets to 0.";
					break;
			}

			// Must stay ahead of the GetRandomTip call below so the backstory tip's 0.7 scale is
			// not overwritten.
			screenBox.scale = 0.9f;

			if (text.Length == 0)
			{
				// Unlike the other modes, no blank lines or goal line are appended, so an
				// unmatched multiplayerType shows only the tip.
				text += this.GetRandomTip();
			}

			return text;
		}

		/// <summary>
		/// Determines if the time remaining in the current game mode is low
		/// </summary>
		/// <returns></returns>
		public bool IsTimeLow()
		{
			switch (mode)
			{				
				case GameMode.CandyStore:
					return candyStoreTimer < CANDY_STORE_YELLOW_WARNING;
				case GameMode.Multiplayer:
					// Among multiplayer types only Bounty is timed; the others never report low
					// time.
					return multiplayerType == MultiplayerType.BOUNTY && bountyTimer < BOUNTY_YELLOW_WARNING;
				case GameMode.Survival:
					// The 4 here and the 2 in IsTimeVeryLow match the x2 and x4 score thresholds
					// given in the Survival text for levelUnlock 12.
					return survivalTimer < 4;
				default:
					return false;
			}
		}

		/// <summary>
		/// Determine if the time has run out in the current game mode
		/// </summary>
		/// <returns>true if the time is over, false otherwise</returns>
		public bool IsTimeOver()
		{
			switch (mode)
			{
				case GameMode.CandyStore:
					return candyStoreTimer <= 0;
				case GameMode.Multiplayer:
					return multiplayerType == MultiplayerType.BOUNTY && bountyTimer <= 0;
				case GameMode.Survival:
					return survivalTimer <= 0;
				default:
					return false;
			}
		}

		/// <summary>
		/// Determine if the time remaining in the current game mode is very low
		/// </summary>
		/// <returns>true if the time is very low, false otherwise</returns>
		public bool IsTimeVeryLow()
		{
			switch (mode)
			{
				case GameMode.CandyStore:
					return candyStoreTimer < CANDY_STORE_RED_WARNING;
				case GameMode.Multiplayer:
					return multiplayerType == MultiplayerType.BOUNTY && bountyTimer < BOUNTY_RED_WARNING;
				case GameMode.Survival:
					return survivalTimer < 2;
				default:
					return false;
			}
		}

		/// <summary>
		/// Gets the time remaining for the current game mode, if the mode is timed
		/// </summary>
		/// <returns></returns>
		public float GetTimeRemaining()
		{
			switch (mode)
			{
				case GameMode.CandyStore:
					return candyStoreTimer;
				case GameMode.Multiplayer:
					{
						if (multiplayerType == MultiplayerType.BOUNTY)
						{
							return bountyTimer;						
						}
						else
						{
							// Non-Bounty multiplayer falls out to return 0. IsTimeOver still
							// reports false for these because it tests multiplayerType itself.
							break;					
						}
					}
				case GameMode.Survival:
					return survivalTimer;
			}
			// Untimed modes report 0, so a 0 here does not by itself mean time has run out.
			return 0;
		}

		/// <summary>
		/// Get the scale to be used when drawing the score
		/// </summary>
		/// <returns>scale</returns>
		public float GetTimeScale()
		{
			float scale = 1.0f;

			// Checked first because a spent timer also passes the very-low tests (Survival's
			// "below 2", for one). MakePulsey of a negative time gives a negative sine, e.g. -0.1
			// with freq 0.6 gives -0.5, which would shrink the text to 0.8.
			if (this.IsTimeOver())
			{
				scale = 1.0f;
			}
			else if (this.IsTimeVeryLow())
			{
				// Pulses between 1 and 1.4, restarting every 0.6 of remaining time. With 1.3
				// remaining: 1.3 % 0.6 = 0.1, sin(0.1 * π / 0.6) = 0.5, so the scale is 1.2.
				scale = 1 + MakePulsey(this.GetTimeRemaining(), 0.6f) * 0.4f;
			}
			else if (this.IsTimeLow())
			{
				// A gentler pulse between 1 and 1.2, with a 0.8 period.
				scale = 1 + MakePulsey(this.GetTimeRemaining(), 0.8f) * 0.2f;
			}

			return scale;
		}

		/// <summary>
		/// Get the colour to be used when drawing the score
		/// </summary>
		/// <returns>colour</returns>
		public Color GetTimeColour()
		{
			Color temp = txtColour;

			// Very low is tested first because in Survival anything under 2 is also under 4, so
			// the reverse order would never show red there. There is no time-over check, so an
			// expired Survival timer stays red.
			if (this.IsTimeVeryLow())
			{
				temp = Color.Red;
			}
			else if (this.IsTimeLow())
			{
				temp = Color.Yellow;
			}

			return temp;
		}

		/// <summary>
		/// Clamps the value to the range 0 to 1 and eases it out along a quarter sine wave
		/// </summary>
		/// <param name="val">a value between 0 and 1</param>
		/// <returns>the sine of val * PI / 2</returns>
		public static float MakePunchy(float val)
		{
			if (val < 0)
			{
				val = 0;
			}
			else if (val > 1)
			{
				val = 1;
			}

			// Eases out: 0 maps to 0, 1 to 1, and 0.5 to about 0.707, so the value changes quickly
			// at first and slows near 1.
			val = (float)Math.Sin((val * (Math.PI / 2)));

			return val;
		}

		/// <summary>
		/// Clamps the value to the range -1 to 1 and squares it, keeping the sign
		/// </summary>
		/// <param name="val">a value between -1 and 1</param>
		/// <returns>val squared, with the sign of val</returns>
		public static float MakePunchySigned(float val)
		{
			if (val < -1)
			{
				val = -1;
			}
			else if (val > 1)
			{
				val = 1;
			}

			// The sign is recorded before squaring because squaring drops it; -0.5 becomes 0.25
			// and then -0.25.
			bool negative = false;
			if (val < 0)
			{ //Take note that we are negative
				negative = true;
			}

			val *= val;

			if (negative)
			{ //If we are negative, negate the squared value
				val *= -1;
			}

			return val;
		}

		/// <summary>
		/// Takes the modulus of the supplied value with the supplied frequency, and feeds the result into a sin function
		/// Useful for creating pulses that repeat every freq
		/// </summary>
		/// <param name="val">The value to feed into the sin function</param>
		/// <param name="freq">The length of each pulse</param>
		/// <returns>The sine of (val mod freq) * PI / freq</returns>
		public static float MakePulsey(float val, float freq)
		{
			// C# float % keeps the sign of val, so a negative input gives a negative result, and a
			// freq of 0 makes it NaN. For non-negative val each pulse rises 0 to 1 and back to 0
			// over one freq; val 0.3 with freq 0.6 gives sin(π/2) = 1, the peak.
			val %= freq;
			val = (float)Math.Sin((val *(Math.PI / freq)));

			return val;
		}

		/// <summary>
		/// Determines whether time is fully frozen
		/// </summary>
		/// <returns>boolean</returns>
		public bool IsFullyFrozen()
		{
			// Both bounds are inclusive; a FreezeTimer outside 0.5 to 2.5 counts as not fully
			// frozen.
			return this.FreezeTimer >= 0.5f
				&& this.FreezeTimer <= 2.5f;
		}

		/// <summary>
		/// Determine if a screen transition is in progress and is covering the whole screen
		/// </summary>
		/// <returns>boolean</returns>
		public bool IsInScreenTransition()
		{
			if (ScreenTransitionEffects.IsActive() == false)
			{
				return false;
			}
			// Only the first half of an active transition, a ratio up to 0.5, counts as covering
			// the screen.
			return ScreenTransitionEffects.GetRatioComplete() <= 0.5f;			
		}

		/// <summary>
		/// Saves all data associated with the game - achievements, progress, high scores,
		/// multiplayer stats and shared options.
		/// PLEASE make sure you call this whenever you change any of these
		/// </summary>
		public void SaveAllData()
		{
			Progress.Instance.SaveData();
			Achievements.Instance.SaveData();
			HighScores.Instance.SaveData();
			MultiplayerStats.Instance.SaveData();
			SharedOptions.Instance.SaveData();
		}

		/// <summary>
		/// Get the number of crystals left on the level
		/// </summary>
		/// <returns>num crystals</returns>
		public int GetNumCrystalsRemaining()
		{
			return this.totalCrystalCount - this.crystalsCollected;
		}

		/// <summary>
		/// Set up the quit confirmation screen
		/// </summary>
		public void EnterQuitConfirm()
		{
			gameState = GameState.Pause;
			quitConfirm = true;
			quitFromLinkZone = true;
		}

		/// <summary>
		/// Switch to the marketing screen
		/// </summary>
		public void ViewMarketing()
		{
			gameState = GameState.ViewMarketing;
		}
	}
}
