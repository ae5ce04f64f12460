/*
 * Draws the HUD and overlay screens for the game: the duel results screen, achievement pop-ups and
 * info panels, the replay marker, level-unlock pop-ups, and the score and timer boxes.
 * DrawMultiplayerGameOver, DrawScore and DrawTime open and close their own additive sprite batch
 * with the SpriteScale matrix. The achievement, replay and unlock methods and the Hack* helpers
 * call spriteBatch without Begin, so the caller must already have begun a batch. The sliding
 * pop-ups all read the shared PopUpTimer, PopUpMessageTime and PopUpMessageSlideTime fields and
 * blend between a down and an up position. Unlock pop-ups map a GameMode and level to text and to
 * an icon taken from one miniTextures array that is split into blocks, one block per mode.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Echoes
{
    public partial class Game : Ixrero.IxreroGame
    {
        private void DrawMultiplayerGameOver(GameTime gameTime)
        {
            // Uses an additive blend and the SpriteScale transform, so every coordinate below is
            // in the unscaled layout space. The batch is closed at the end of the method.
            spriteBatch.Begin(SpriteSortMode.Texture, BlendState.Additive, null, null, null, null, SpriteScale);
            string modeName = GetMultiplayerModeString(multiplayerType);
            // Stats are looked up by the mode's display string and by pendingLevel, so each mode
            // and level pair keeps its own record.
            MultiplayerStatsRecord stats = MultiplayerStats.Instance.GetMultiplayerStats(modeName, pendingLevel);
            // Both names are cropped with the same limit of 250. The cropped forms are what
            // OrderIsFlipped compares, so the flip test sees the same strings for the same two
            // players.
            string firstName = CropPlayerName(GetPlayerName(0), 250);
            string secondName = CropPlayerName(GetPlayerName(1), 250);
            // When the order is flipped, the first player's wins come from RedWins rather than
            // YellowWins. This keeps each tally attached to the same person whichever way round
            // the pair is seated.
            bool flipped = MultiplayerStats.OrderIsFlipped(firstName, secondName);
            string firstWinsText = "";
            string secondWinsText = "";
            string gamesText = "";
            int firstWins = 0;
            int secondWins = 0;
            gamesText = "of " + stats.NumGames;
            // With no games played, both tallies show "-" instead of 0, and draws works out to 0 -
            // 0 = 0 below.
            if (stats.NumGames == 0)
            {
                firstWinsText = "-";
                secondWinsText = "-";
                firstWins = 0;
                secondWins = 0;
            }
            else
            {
                if (flipped)
                {
                    firstWins = stats.RedWins;
                    secondWins = stats.YellowWins;
                }
                else
                {
                    firstWins = stats.YellowWins;
                    secondWins = stats.RedWins;
                }
                firstWinsText = firstWins.ToString();
                secondWinsText = secondWins.ToString();
            }
            // Games that neither player won count as draws. For example, 10 games with 6 and 2
            // wins give 2 draws.
            int draws = stats.NumGames - (firstWins + secondWins);
            // share is the first player's fraction of results, with each draw worth half. It stays
            // at 0.5 when there are no games, which avoids dividing by zero. With 10 games, 6 wins
            // and 2 draws, share = (6 + 1) / 10 = 0.7.
            float share = 0.5f;
            if (stats.NumGames > 0)
            {
                share = (firstWins + 0.5f * draws) / stats.NumGames;
            }
            Texture2D hatTexture = Player.colourHatTexture[0];
            Vector2 hatPosition = new Vector2(350f, 410f);
            Vector2 hatOrigin = new Vector2(hatTexture.Width / 2, hatTexture.Height / 2);
            // Hat size runs from 0.1 at share 0 to 1.5 at share 1. Equal records give 0.8 for both
            // hats. A share of 0.7 gives 1.08 here and 0.52 for the second hat.
            float hatScale = 0.1f + 1.4f * share;
            spriteBatch.Draw(hatTexture, hatPosition, null, Color.White, 0f, hatOrigin, hatScale * IMAGE_SCALE, SpriteEffects.None, 0f);
            hatTexture = Player.colourHatTexture[1];
            hatPosition = new Vector2(450f, 410f);
            hatOrigin = new Vector2(hatTexture.Width / 2, hatTexture.Height / 2);
            // The second hat uses the complement of share, so the two scales always add up to 1.6.
            hatScale = 0.1f + 1.4f * (1f - share);
            spriteBatch.Draw(hatTexture, hatPosition, null, Color.White, 0f, hatOrigin, hatScale * IMAGE_SCALE, SpriteEffects.None, 0f);
            float textScale = 0.9f;
            float textY = 400f;
            spriteBatch.DrawString(font, modeName, new Vector2(130f, textY), txtColour, 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, gamesText, new Vector2(530f, textY + 40f), txtColour, 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
            // Each win count is centred under its hat (x 350 and 450) by using half the measured
            // width as the origin. The smaller "V" at x 400 sits between them, 8 units lower.
            Vector2 textSize = font.MeasureString(firstWinsText);
            Vector2 textOrigin = new Vector2(textSize.X / 2f, 0f);
            spriteBatch.DrawString(font, firstWinsText, new Vector2(350f, textY + 40f), txtColour, 0f, textOrigin, textScale, SpriteEffects.None, 0f);
            textSize = font.MeasureString("V");
            textOrigin = new Vector2(textSize.X / 2f, 0f);
            spriteBatch.DrawString(font, "V", new Vector2(400f, textY + 48f), txtColour, 0f, textOrigin, 0.65f, SpriteEffects.None, 0f);
            textSize = font.MeasureString(secondWinsText);
            textOrigin = new Vector2(textSize.X / 2f, 0f);
            spriteBatch.DrawString(font, secondWinsText, new Vector2(450f, textY + 40f), txtColour, 0f, textOrigin, textScale, SpriteEffects.None, 0f);
            spriteBatch.End();
        }

        protected void DrawAchievements(GameTime gameTime)
        {
        }

        protected void DrawAchievementInfo(GameTime gameTime)
        {
            // Draws into an already begun batch. The rank badge is drawn first, then the type icon
            // on top of it, then the name.
            Texture2D texture = Achievements.GetRankTexture(popUpRank);
            Vector2 origin = new Vector2(texture.Width / 2, texture.Height / 2);
            float scale = 1f;
            Vector2 position = new Vector2(280f, 170f);
            // JewelEncrusted badges are drawn 20 units lower than the other ranks.
            if (popUpRank == AchievementRank.JewelEncrusted)
            {
                position.Y += 20f;
            }
            spriteBatch.Draw(texture, position, null, Color.White, 0f, origin, scale * IMAGE_SCALE, SpriteEffects.None, 0f);
            texture = Achievements.GetTypeTexture(popUpRank, popUpType);
            origin = new Vector2(texture.Width / 2, texture.Height / 2);
            scale = Achievements.GetTypeScale(popUpType);
            // The type icon is moved down by a rank-specific offset so it lines up on that rank's
            // badge.
            position.Y += Achievements.GetRankOffset(popUpRank);
            spriteBatch.Draw(texture, position, null, Color.White, 0f, origin, scale * IMAGE_SCALE, SpriteEffects.None, 0f);
            position.X += 52f;
            position.Y -= 18f;
            // The name is drawn twice. The white copy comes first, and the txtColour copy lands 2
            // units up and to the left of it, so the white copy shows as an offset shadow.
            spriteBatch.DrawString(font, Achievements.GetTypeName(popUpType), position, Color.White);
            position.X -= 4f;
            position.Y -= 4f;
            position.X += 2f;
            position.Y += 2f;
            spriteBatch.DrawString(font, Achievements.GetTypeName(popUpType), position, txtColour);
            if (popUpType == AchievementType.TreasureSeeker)
            {
                // The TreasureSeeker panel shows four secret slots 60 units apart, starting at x
                // 380.
                for (int i = 0; i < 4; i++)
                {
                    // Secrets 1 and 2 swap places, so the slots read secrets 0, 2, 1, 3 from left
                    // to right.
                    int secretIndex = i;
                    if (secretIndex == 1)
                    {
                        secretIndex = 2;
                    }
                    else if (secretIndex == 2)
                    {
                        secretIndex = 1;
                    }
                    // Both the collected and uncollected images are centred with
                    // instructionTexture[17]'s size. Texture 16 is then drawn over every slot
                    // whatever its state.
                    origin = new Vector2(instructionTexture[17].Width / 2, instructionTexture[17].Height / 2);
                    if (Progress.Instance.GetProgress().GetSecretCollected(secretIndex))
                    {
                        spriteBatch.Draw(instructionTexture[17], new Vector2(380 + i * 60, 210f), null, Color.White, 0f, origin, IMAGE_SCALE, SpriteEffects.None, 0f);
                    }
                    else
                    {
                        spriteBatch.Draw(instructionTexture[13], new Vector2(380 + i * 60, 210f), null, Color.White, 0f, origin, IMAGE_SCALE, SpriteEffects.None, 0f);
                    }
                    origin = new Vector2(instructionTexture[16].Width / 2, instructionTexture[16].Height / 2);
                    spriteBatch.Draw(instructionTexture[16], new Vector2(380 + i * 60, 210f), null, Color.White, 0f, origin, IMAGE_SCALE, SpriteEffects.None, 0f);
                }
            }
        }

        protected void DrawAchievementPopUp(GameTime gameTime)
        {
            Texture2D texture = Achievements.GetRankTexture(popUpRank);
            Vector2 origin = new Vector2(texture.Width / 2, texture.Height / 2);
            float scale = 1f;
            float slide = 1f;
            // slide runs from 0 at the down position to 1 at the up position. It rises over the
            // first PopUpMessageSlideTime of the timer and falls over the last. With a message
            // time of 3 and a slide time of 0.5, a timer of 0.25 or 2.75 gives 0.5. The fall
            // branch is checked first, so it wins if the two windows overlap.
            if (PopUpTimer + PopUpMessageSlideTime > PopUpMessageTime)
            {
                slide = (PopUpMessageTime - PopUpTimer) / PopUpMessageSlideTime;
            }
            else if (PopUpTimer < PopUpMessageSlideTime)
            {
                slide = PopUpTimer / PopUpMessageSlideTime;
            }
            // Linear blend of the two positions. At slide 0 the badge is fully at
            // popUpMessageDownPos.
            Vector2 position = popUpMessageDownPos * (1f - slide) + popUpMessageUpPos * slide;
            if (popUpRank == AchievementRank.JewelEncrusted)
            {
                // This offset is 25 units, where the info panel uses 20 for the same rank.
                position.Y += 25f;
            }
            spriteBatch.Draw(texture, position, null, Color.White, 0f, origin, scale * IMAGE_SCALE, SpriteEffects.None, 0f);
            texture = Achievements.GetTypeTexture(popUpRank, popUpType);
            origin = new Vector2(texture.Width / 2, texture.Height / 2);
            scale = Achievements.GetTypeScale(popUpType);
            position.Y += Achievements.GetRankOffset(popUpRank);
            spriteBatch.Draw(texture, position, null, Color.White, 0f, origin, scale * IMAGE_SCALE, SpriteEffects.None, 0f);
            position.X += 52f;
            position.Y -= 18f;
            spriteBatch.DrawString(font, Achievements.GetTypeName(popUpType), position, Color.White);
            position.X -= 4f;
            position.Y -= 4f;
            position.X += 2f;
            position.Y += 2f;
            spriteBatch.DrawString(font, Achievements.GetTypeName(popUpType), position, txtColour);
        }

        public void DrawReplay(GameTime gameTime)
        {
            // The replay marker is centred at (400, 50) in layout space.
            Vector2 origin = new Vector2(replayTexture.Width / 2, replayTexture.Height / 2);
            float scale = 1f;
            float pulse = MakePulsey((float)gameTime.TotalGameTime.TotalSeconds, 2f);
            Vector2 position = new Vector2(400f, 50f);
            Color colour = Color.White;
            // Alpha runs from 64 when the pulse is 0 up to 255 when it is 1, so the marker never
            // fully disappears.
            colour.A = (byte)(64f + 191f * pulse);
            spriteBatch.Draw(replayTexture, position, null, colour, 0f, origin, scale * IMAGE_SCALE, SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Returns -1 in trial mode for Normal levels 4 and up and for any level from 1 up in other
        /// modes. Otherwise it returns 1 for a positive level and 0 for level 0 or below. For
        /// example, a trial Normal level 3 gives 1, and a trial Survival level 1 gives -1.
        /// </summary>
        public int GetNumUnlockTex(GameMode mode, int level)
        {
            if (Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode && (level >= 4 || (level >= 1 && mode != GameMode.Normal)))
            {
                return -1;
            }
            return level > 0 ? 1 : 0;
        }

        /// <summary>
        /// Returns null for any mode without a case here. Each per-mode helper also returns null
        /// when the level is out of its range.
        /// </summary>
        public Texture2D GetLevelUnlockTex(GameMode mode, int level)
        {
            switch (mode)
            {
                case GameMode.Normal:
                    return GetNormalLevelUnlockTex(level);
                case GameMode.CandyStore:
                    return GetCandyLevelUnlockTex(level);
                case GameMode.Survival:
                    return GetSurvivalLevelUnlockTex(level);
                case GameMode.Hippy:
                    return GetHippyLevelUnlockTex(level);
                case GameMode.Multiplayer:
                    return GetMultiplayerLevelUnlockTex(level);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Normal levels 1 to 32 use miniTextures 0 to 31.
        /// </summary>
        public Texture2D GetNormalLevelUnlockTex(int level)
        {
            if (level > 0 && level <= 32)
            {
                return miniTextures[level - 1];
            }
            return null;
        }

        /// <summary>
        /// Jackpot levels 1 to 8 use miniTextures 32 to 39, the block right after the Normal
        /// levels.
        /// </summary>
        public Texture2D GetCandyLevelUnlockTex(int level)
        {
            if (level > 0 && level <= 8)
            {
                return miniTextures[level + 31];
            }
            return null;
        }

        /// <summary>
        /// Survival levels 1 to 8 use miniTextures 40 to 47.
        /// </summary>
        public Texture2D GetSurvivalLevelUnlockTex(int level)
        {
            if (level > 0 && level <= 8)
            {
                return miniTextures[level + 39];
            }
            return null;
        }

        /// <summary>
        /// Clockwork (Hippy) levels 1 to 8 use miniTextures 48 to 55.
        /// </summary>
        public Texture2D GetHippyLevelUnlockTex(int level)
        {
            if (level > 0 && level <= 8)
            {
                return miniTextures[level + 47];
            }
            return null;
        }

        /// <summary>
        /// Duel levels 1 to 8 use miniTextures 56 to 63.
        /// </summary>
        public Texture2D GetMultiplayerLevelUnlockTex(int level)
        {
            if (level > 0 && level <= 8)
            {
                return miniTextures[level + 55];
            }
            return null;
        }

        /// <summary>
        /// The display names differ from the enum names: CandyStore is shown as Jackpot, Hippy as
        /// Clockwork, and Multiplayer as Duel.
        /// </summary>
        public string GetLevelUnlockString(GameMode mode)
        {
            switch (mode)
            {
                case GameMode.Normal:
                    return "Unlocked:\nNew Arcade Level";
                case GameMode.CandyStore:
                    return "Unlocked:\nNew Jackpot Level";
                case GameMode.Survival:
                    return "Unlocked:\nNew Survival Level";
                case GameMode.Hippy:
                    return "Unlocked:\nNew Clockwork Level";
                case GameMode.Multiplayer:
                    return "Unlocked:\nNew Duel Level";
                default:
                    return "";
            }
        }

        protected void DrawLevelUnlockPopUp(GameTime gameTime)
        {
            // Draws into an already begun batch. The background panel always sits at x 400 and
            // slides only vertically.
            Texture2D texture = HudPopUp;
            Vector2 origin = new Vector2(texture.Width / 2, texture.Height / 2);
            float scale = 1f;
            float slide = 1f;
            if (PopUpTimer + PopUpMessageSlideTime > PopUpMessageTime)
            {
                slide = (PopUpMessageTime - PopUpTimer) / PopUpMessageSlideTime;
            }
            else if (PopUpTimer < PopUpMessageSlideTime)
            {
                slide = PopUpTimer / PopUpMessageSlideTime;
            }
            Vector2 position = popUpUnlockMessageDownPos * (1f - slide) + popUpUnlockMessageUpPos * slide;
            position.X = 400f;
            spriteBatch.Draw(texture, position, null, Color.White, 0f, origin, scale * IMAGE_SCALE, SpriteEffects.None, 0f);
            string message = GetLevelUnlockString(popUpUnlockMode);
            // The message is measured at 0.9, the same scale it is drawn at. The icon width is
            // then added so the icon and text can be centred together as one group.
            Vector2 messageSize = font.MeasureString(message) * 0.9f;
            // popUpUnlockMode and popUpUnlockLevel must map to an icon, because its Width is read
            // with no null check.
            texture = GetLevelUnlockTex(popUpUnlockMode, popUpUnlockLevel);
            messageSize.X += texture.Width * IMAGE_SCALE;
            origin = new Vector2(texture.Width / 2, texture.Height / 2);
            scale = 1f;
            slide = 1f;
            // Repeats the slide calculation from above with the same inputs, so it gives the same
            // value.
            if (PopUpTimer + PopUpMessageSlideTime > PopUpMessageTime)
            {
                slide = (PopUpMessageTime - PopUpTimer) / PopUpMessageSlideTime;
            }
            else if (PopUpTimer < PopUpMessageSlideTime)
            {
                slide = PopUpTimer / PopUpMessageSlideTime;
            }
            position = popUpUnlockMessageDownPos * (1f - slide) + popUpUnlockMessageUpPos * slide;
            // Centres the icon-plus-text group on x 385. The icon's centre goes half its width in
            // from the group's left edge.
            position.X = 385f - messageSize.X / 2f + texture.Width * IMAGE_SCALE / 2f;
            position.Y -= 10f;
            spriteBatch.Draw(texture, position, null, Color.White, 0f, origin, scale * IMAGE_SCALE, SpriteEffects.None, 0f);
            // The text starts at the icon's right edge and 60 units above the icon's centre: 10
            // from the step above and 50 here.
            position.X += texture.Width * IMAGE_SCALE / 2f;
            position.Y -= 50f;
            spriteBatch.DrawString(font, message, position, Color.White, 0f, Vector2.Zero, 0.9f, SpriteEffects.None, 0f);
            // The two-pass draw leaves the txtColour text 2 units up and to the left of the white
            // copy.
            position.X -= 4f;
            position.Y -= 4f;
            position.X += 2f;
            position.Y += 2f;
            spriteBatch.DrawString(font, message, position, txtColour, 0f, Vector2.Zero, 0.9f, SpriteEffects.None, 0f);
        }

        protected void DrawScore(GameTime gameTime)
        {
            // No score is drawn on the map screen, or in multiplayer unless the type is BOUNTY.
            if (OnMapScreen())
            {
                return;
            }
            if (mode == GameMode.Multiplayer && multiplayerType != MultiplayerType.BOUNTY)
            {
                return;
            }
            spriteBatch.Begin(SpriteSortMode.Texture, BlendState.Additive, null, null, null, null, SpriteScale);
            switch (mode)
            {
                case GameMode.CandyStore:
                case GameMode.Hippy:
                case GameMode.Survival:
                    // The timed modes show only the first player's score, padded with a space on
                    // each side.
                    scoreBox.text = " " + player[0].GetScore().ToString() + " ";
                    break;
                case GameMode.Cooperative:
                    // Co-op shows crystals collected against the number needed.
                    scoreBox.text = crystalsCollected.ToString() + "/" + GetNumCrystalsForCoop().ToString();
                    break;
                case GameMode.Multiplayer:
                    // Bounty shows the bounty timer. It is passed multiplied by 100, like every
                    // timer except levelTime in this file.
                    scoreBox.text = " " + FormatTimeString(bountyTimer * 100f) + " ";
                    break;
                default:
                    // All other modes show the score against the number of entries left in
                    // crystalList.
                    scoreBox.text = player[0].GetScore().ToString() + "/" + crystalList.Count;
                    break;
            }
            scoreBox.Draw(spriteBatch);
            spriteBatch.End();
        }

        /// <summary>
        /// Draws an empty timeBox for its background. The time is then drawn one character at a
        /// time, each digit centred in a cell as wide as "0", so the digits stay in place as the
        /// time changes.
        /// </summary>
        protected void HackDrawTime(float timer, Vector2 startAt)
        {
            // Negative timers are clamped, so the display never goes below zero.
            if (timer < 0f)
            {
                timer = 0f;
            }
            timeBox.text = " ";
            timeBox.Draw(spriteBatch);
            float digitWidth = font.MeasureString("0").X;
            float colonWidth = font.MeasureString(":").X;
            string timeText = FormatTimeString(timer * 100f);
            float scale = GetTimeScale();
            Color colour = GetTimeColour();
            Vector2 position = startAt;
            // The "forever" text is drawn smaller, at 0.9, and 3 units lower. Each of its letters
            // is still fitted into a digit-width cell.
            if (timeText.CompareTo("forever") == 0)
            {
                scale = 0.9f;
                position.Y += 3f;
            }
            else if (scale > 1f)
            {
                // When the time is enlarged, the text is raised by half its extra height so it
                // grows around its vertical centre. A glyph height of 30 at scale 1.2 raises it by
                // 3.
                position.Y -= font.MeasureString("0").Y * (scale - 1f) / 2f;
            }
            for (int index = 0; index < timeText.Length; index++)
            {
                string character = timeText.Substring(index, 1);
                float padding = 0f;
                // Colons get no padding and advance by their own width, which is narrower than a
                // digit cell.
                if (character[0] != ':')
                {
                    padding = (digitWidth - font.MeasureString(character).X) / 2f;
                }
                // Padding is applied before the draw and subtracted from the advance after it, so
                // every digit moves the pen exactly one scaled digit width.
                position.X += padding * scale;
                spriteBatch.DrawString(font, character, position, colour, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
                if (character[0] == ':')
                {
                    position.X += (colonWidth - padding) * scale;
                }
                else
                {
                    position.X += (digitWidth - padding) * scale;
                }
            }
        }

        /// <summary>
        /// A right-aligned version of HackDrawTime: startAt is the right edge and characters are
        /// placed from last to first. Its background comes from scoreBox, not timeBox, and it has
        /// no special case for "forever".
        /// </summary>
        protected void HackDrawTimeBackwards(float timer, Vector2 startAt)
        {
            if (timer < 0f)
            {
                timer = 0f;
            }
            scoreBox.text = " ";
            scoreBox.Draw(spriteBatch);
            float digitWidth = font.MeasureString("0").X;
            float colonWidth = font.MeasureString(":").X;
            string timeText = FormatTimeString(timer * 100f);
            float scale = GetTimeScale();
            Color colour = GetTimeColour();
            Vector2 position = startAt;
            if (scale > 1f)
            {
                position.Y -= font.MeasureString("0").Y * (scale - 1f) / 2f;
            }
            for (int index = timeText.Length - 1; index >= 0; index--)
            {
                string character = timeText.Substring(index, 1);
                float padding = 0f;
                if (character[0] != ':')
                {
                    padding = (digitWidth - font.MeasureString(character).X) / 2f;
                }
                // Steps left by the cell width minus the padding, draws, then steps left by the
                // padding. Each character still takes one full cell, and the next character's
                // right edge lands where this cell began.
                if (character[0] == ':')
                {
                    position.X -= (colonWidth - padding) * scale;
                }
                else
                {
                    position.X -= (digitWidth - padding) * scale;
                }
                spriteBatch.DrawString(font, character, position, colour, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
                position.X -= padding * scale;
            }
        }

        /// <summary>
        /// Lays out a score such as "12/40" in fixed digit-width cells at scale 1. The slash plays
        /// the role the colon plays in the time helpers.
        /// </summary>
        protected void HackDrawScore(string text, Vector2 startAt)
        {
            scoreBox.text = " ";
            scoreBox.Draw(spriteBatch);
            float scale = 1f;
            float digitWidth = font.MeasureString("0").X * scale;
            float slashWidth = font.MeasureString("/").X * scale;
            Vector2 position = startAt;
            for (int index = 0; index < text.Length; index++)
            {
                string character = text.Substring(index, 1);
                float padding = 0f;
                if (character[0] != '/')
                {
                    padding = (digitWidth - font.MeasureString(character).X) / 2f;
                }
                position.X += padding;
                spriteBatch.DrawString(font, character, position, txtColour, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
                if (character[0] == '/')
                {
                    position.X += (slashWidth - padding);
                }
                else
                {
                    position.X += (digitWidth - padding);
                }
            }
        }

        protected void DrawTime(GameTime gameTime)
        {
            // No timer is shown on the map screen or in multiplayer or co-op modes.
            if (OnMapScreen() || mode == GameMode.Multiplayer || mode == GameMode.Cooperative)
            {
                return;
            }
            spriteBatch.Begin(SpriteSortMode.Texture, BlendState.Additive, null, null, null, null, SpriteScale);
            switch (mode)
            {
                case GameMode.Survival:
                    if (survivalTimer > 0f)
                    {
                        timeBox.text = FormatTimeString(survivalTimer * 100f);
                    }
                    else
                    {
                        timeBox.text = FormatTimeString(0f);
                    }
                    // Background colours only change while Playing. In any other state the box
                    // keeps whatever colour it was last given.
                    if (gameState == GameState.Playing)
                    {
                        // Getting hurt (red) takes priority over collecting (green). The low-time
                        // warnings come after those and blink: for 0.2 s out of every 0.4 s the
                        // box shows the normal colour, and for the other 0.2 s it shows red when
                        // time is very low or yellow when it is low.
                        if (Instance.player[0].JustHurt())
                        {
                            timeBox.bkgColour = Color.Red;
                        }
                        else if (Instance.player[0].JustCollected())
                        {
                            timeBox.bkgColour = Color.Green;
                        }
                        else if ((int)(gameTime.TotalGameTime.TotalSeconds * 5) % 2 == 0)
                        {
                            timeBox.bkgColour = bkgColour;
                        }
                        else if (IsTimeVeryLow())
                        {
                            timeBox.bkgColour = Color.Red;
                        }
                        else if (IsTimeLow())
                        {
                            timeBox.bkgColour = Color.Yellow;
                        }
                        else
                        {
                            timeBox.bkgColour = bkgColour;
                        }
                    }
                    break;

                case GameMode.CandyStore:
                    if (candyStoreTimer > 0f)
                    {
                        timeBox.text = FormatTimeString(candyStoreTimer * 100f);
                    }
                    else
                    {
                        timeBox.text = FormatTimeString(0f);
                    }
                    if (gameState == GameState.Playing)
                    {
                        // Jackpot warnings do not blink. The background stays red below
                        // CANDY_STORE_RED_WARNING and yellow below CANDY_STORE_YELLOW_WARNING.
                        if (candyStoreTimer < CANDY_STORE_RED_WARNING)
                        {
                            timeBox.bkgColour = Color.Red;
                        }
                        else if (candyStoreTimer < CANDY_STORE_YELLOW_WARNING)
                        {
                            timeBox.bkgColour = Color.Yellow;
                        }
                        else
                        {
                            timeBox.bkgColour = bkgColour;
                        }
                    }
                    break;

                case GameMode.Hippy:
                default:
                    // levelTime is passed to FormatTimeString without the ×100 applied to the
                    // survival and jackpot timers.
                    timeBox.text = FormatTimeString(levelTime);
                    break;
            }
            // The text colour is reset every frame before the freeze check, so a red blink never
            // carries over.
            timeBox.txtColour = txtColour;
            // While FreezeTimer runs, the text blinks red, faster and brighter as it runs down.
            // Above 1.5 the colour toggles every 0.25 s, above 0.5 every 0.125 s, and below that
            // every 0.0625 s. The blink is timed from runTime, not from gameTime.
            if (FreezeTimer > 1.5f)
            {
                if ((int)(runTime.TotalSeconds * 4.0) % 2 == 0)
                {
                    timeBox.txtColour = new Color(192, 0, 0);
                }
            }
            else if (FreezeTimer > 0.5f)
            {
                if ((int)(runTime.TotalSeconds * 8.0) % 2 == 0)
                {
                    timeBox.txtColour = new Color(224, 0, 0);
                }
            }
            else if (FreezeTimer > 0f && (int)(runTime.TotalSeconds * 16.0) % 2 == 0)
            {
                timeBox.txtColour = new Color(255, 0, 0);
            }
            timeBox.Draw(spriteBatch);
            spriteBatch.End();
        }

        /// <summary>
        /// Returns the size the text would take if every character were as wide as "0", one line
        /// high. "12:34" gives five zero widths, which matches the cell layout used by the Hack*
        /// helpers apart from the colon.
        /// </summary>
        protected Vector2 GetLengthAsZeros(string text)
        {
            Vector2 zeroSize = font.MeasureString("0");
            return new Vector2(zeroSize.X * text.Length, zeroSize.Y);
        }
    }
}
