/*
 * Models one collectible crystal. It stays inactive until the game's collected-crystal count
 * reaches its spawn threshold. Once active, sucking players can pull it, the level can push it
 * back, and the player overlapping it most collects it. Textures and the ripple shader are static
 * and must be loaded through LoadContent before any instance draws. Update handles spawning,
 * magnet movement, pickup and glint timing, while Draw queues a ripple pass with the screen
 * effects and then draws the glinting sprite with any powerup icon. Reset returns an instance to
 * its unspawned, uncollected start.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using Ixrero;

namespace Echoes
{
    /// <summary>
    /// Level collision goes through the ColSphere from CollisionObj, but pickup in Update tests
    /// overlap with the fixed radius constant. A powerup crystal therefore collides at 18 units yet
    /// is collected at 15.
    /// </summary>
    public class Crystal : CollidableObject
    {
        private const float radius = 15;
        private const float RIPPLE_LIFE_TIME = 3f;
        private const float RIPPLE_MAX_RADIUS = 90f;
        /// <summary>
        /// Sprites are drawn at about 0.556 of texture size; powerup crystals multiply this by
        /// powerUpScale, giving about 0.667.
        /// </summary>
        private const float IMAGE_SCALE = 1.0f / 1.8f;
        private const float powerUpScale = 1.2f;
        private const float HEAVY_SUCK_REDUCTION = 1f;

        /// <summary>
        /// Glint animation frames; Draw plays them in list order, so Crystal6 shows first and
        /// Crystal0 last.
        /// </summary>
        private static List<Texture2D> textureList;
        /// <summary>
        /// Resting textures that Draw indexes by the numeric value of PowerupType, so entry order
        /// must follow that enum's order.
        /// </summary>
        private static List<Texture2D> specialTextureList;
        private static Texture2D timeFreezePowerup;
        private static Texture2D playerGhostPowerup;
        private static Texture2D extraLifePowerup;
        private static Texture2D pulseRingPowerup;
        private static Texture2D multiRingPowerup;
        private static Texture2D shrinkPowerup;
        private static Texture2D secretPowerup;
        private static Texture2D stenchPowerup;
        private static Texture2D crystalMagnetPowerup;
        private static Texture2D lastPowerup;

        /// <summary>
        /// One shader shared by every crystal; its technique is chosen once in LoadContent and each
        /// EffectDraw rewrites its parameters before drawing.
        /// </summary>
        private static Effect rippleEffect;
        private int score = 1;
        private const float minGlintInterval = 3.0f;
        private const float maxGlintInterval = 8.0f;
        /// <summary>
        /// Collected-crystal count at which this crystal becomes active; Update and Draw both
        /// compare the game's count against it.
        /// </summary>
        private int scoreToSpawn;
        /// <summary>
        /// A negative value means not a secret crystal; the value 1 also lets UpdateMagnet skip
        /// level collision near the right edge.
        /// </summary>
        private int secretCrystalNum = -1;
        private bool collected;
        /// <summary>
        /// Set by Spawn so spawn effects and notification happen once per life; cleared by Reset.
        /// </summary>
        private bool hasSpawned;
        /// <summary>
        /// Game run time when the current glint cycle began; Draw times the glint animation from
        /// it.
        /// </summary>
        private TimeSpan startGlint;
        private bool pendingDelete;
        private bool wasDropped;
        /// <summary>
        /// Seconds accumulated in Update to animate the ripple wave; it keeps counting while the
        /// crystal is only coming soon.
        /// </summary>
        private float rippleTimer;

        private Vector2 initPos, pos;
        private ColSphere col;
        private PowerupType power;
        private float glintInterval;
        /// <summary>
        /// Shared by all crystals for picking glint intervals.
        /// </summary>
        public static Random random = new Random();

        /// <summary>
        /// The sphere is built with radius 0 and then set to the pickup radius. Powerup crystals
        /// enlarge it to 15 * 1.2 = 18.
        /// </summary>
        public Crystal(int x, int y, int scoreTrigger, PowerupType powerUp, bool dropped)
        {
            initPos = new Vector2(x, y);
            pos = initPos;
            col = new ColSphere(new Vector3(pos,0), 0);
            col.radius = radius;
            if (powerUp != PowerupType.NoPowerup)
                col.radius *= powerUpScale;
            scoreToSpawn = scoreTrigger;
            startGlint = Game.Instance.runTime;
            // Picks a random interval in whole milliseconds: random.Next(5000) gives 0 to 4999, so
            // the interval falls between 3.000 and 7.999 seconds.
            glintInterval = minGlintInterval + (float)(random.Next(
                (int)((maxGlintInterval - minGlintInterval) * 1000)))/1000;
            wasDropped = dropped;
            power = powerUp;
            pendingDelete = false;
        }


        /// <summary>
        /// Dropped crystals skip the game's spawn notification in Spawn.
        /// </summary>
        public bool WasDropped()
        {
            return wasDropped;
        }

       
        /// <summary>
        /// Only changes the threshold; hasSpawned is left alone, so a crystal that already spawned
        /// is not spawned again when it re-qualifies.
        /// </summary>
        public void SetScoreToSpawn(int spawnAt)
        {
            scoreToSpawn = spawnAt;
        }

        public int GetScoreToSpawn()
        {
            return scoreToSpawn;
        }

        /// <summary>
        /// Must run before any Draw or EffectDraw, since those index these static fields directly.
        /// Calling it again replaces the lists with freshly loaded entries.
        /// </summary>
        public static void LoadContent()
        {
            textureList = new List<Texture2D>();

            textureList.Add(Game.Instance.Content.Load<Texture2D>("Textures" + @"\Crystal6"));
            textureList.Add(Game.Instance.Content.Load<Texture2D>("Textures" + @"\Crystal5"));
            textureList.Add(Game.Instance.Content.Load<Texture2D>("Textures" + @"\Crystal4"));
            textureList.Add(Game.Instance.Content.Load<Texture2D>("Textures" + @"\Crystal3"));
            textureList.Add(Game.Instance.Content.Load<Texture2D>("Textures" + @"\Crystal2"));
            textureList.Add(Game.Instance.Content.Load<Texture2D>("Textures" + @"\Crystal1"));
            textureList.Add(Game.Instance.Content.Load<Texture2D>("Textures" + @"\Crystal0"));

            specialTextureList = new List<Texture2D>();
            // none
            specialTextureList.Add(Game.Instance.Content.Load<Texture2D>("Textures" + @"\Crystal_Normal"));
            // Time
            specialTextureList.Add(Game.Instance.Content.Load<Texture2D>("Textures" + @"\Crystal_Time"));
            // Ghost
            specialTextureList.Add(Game.Instance.Content.Load<Texture2D>("Textures" + @"\Crystal_Blades"));

            specialTextureList.Add(Game.Instance.Content.Load<Texture2D>("Textures" + @"\Crystal_ExtraLife"));
            specialTextureList.Add(Game.Instance.Content.Load<Texture2D>("Textures" + @"\Crystal_PulseRing"));
            specialTextureList.Add(Game.Instance.Content.Load<Texture2D>("Textures" + @"\Crystal_PulseRing"));
            specialTextureList.Add(Game.Instance.Content.Load<Texture2D>("Textures" + @"\Crystal_Shrink"));
            specialTextureList.Add(Game.Instance.Content.Load<Texture2D>("Textures" + @"\Crystal_Magnet"));
            specialTextureList.Add(Game.Instance.Content.Load<Texture2D>("Textures" + @"\Crystal_Secret"));
            specialTextureList.Add(Game.Instance.Content.Load<Texture2D>("Textures" + @"\Crystal_Magnet"));
            specialTextureList.Add(Game.Instance.Content.Load<Texture2D>("Textures" + @"\Crystal_Last"));
            
            timeFreezePowerup = Game.Instance.Content.Load<Texture2D>("Textures" + @"\PU_TimeFreeze");
            playerGhostPowerup = Game.Instance.Content.Load<Texture2D>("Textures" + @"\PU_PlayerGhost");
            extraLifePowerup = Game.Instance.Content.Load<Texture2D>("Textures" + @"\PU_Extralife");
            pulseRingPowerup = Game.Instance.Content.Load<Texture2D>("Textures" + @"\PU_PulseRing");
            multiRingPowerup = Game.Instance.Content.Load<Texture2D>("Textures" + @"\PU_PulseRing");
            shrinkPowerup = Game.Instance.Content.Load<Texture2D>("Textures" + @"\PU_Shrink");
            secretPowerup = Game.Instance.Content.Load<Texture2D>("Textures" + @"\PU_Secret");
            stenchPowerup = Game.Instance.Content.Load<Texture2D>("Textures" + @"\Blow");
            crystalMagnetPowerup = Game.Instance.Content.Load<Texture2D>("Textures" + @"\PU_CrystalMagnet");
            lastPowerup = Game.Instance.Content.Load<Texture2D>("Textures" + @"\PU_Last");

            rippleEffect = Game.Instance.Content.Load<Effect>("Effects" + @"\BumpEffect");
            rippleEffect.CurrentTechnique = rippleEffect.Techniques["WaveySingleRing"];
        }

        public static void UnloadContent()
        {
            // nothing to do here at the moment
        }

        public override void OnCollide(Vector2 projection)
        {
            //Called by Level on collision, projection is the movement this object should apply
            pos += projection;
            // Keeps the sphere centre in step with pos so later tests see the moved position.
            col.centre = new Vector3(pos, 0);
        }


        /// <summary>
        /// Returns the same ColSphere instance each time, so its centre is wherever Update,
        /// UpdateMagnet or OnCollide last wrote it.
        /// </summary>
        public override Col CollisionObj
        {
            get
            {
                return col;
            }
        }


        /// <summary>
        /// Order matters here. The gating decides whether the crystal exists yet, and Spawn runs
        /// before any pickup test. Magnet movement also runs before pickup, so pickup uses the
        /// moved position.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            // A collected crystal stays frozen until Reset.
            if (collected)
                return;

            // The credits scroll moves 1.2 units per call, not scaled by elapsed time.
            if (Game.Instance.GetMode() == GameMode.Credits)
                pos.Y -= 1.2f;
    
            bool comingSoon = false;
            // In cooperative play, a crystal whose threshold is at or above the coop crystal count
            // never appears. Otherwise it shows early as coming soon, e.g. threshold 5 with 3
            // collected, and the magnet can move it but nobody can collect it.
            if (Game.Instance.GetMode() == GameMode.Cooperative)
            {
                if (Game.Instance.GetNumCrystalsForCoop() <= 
                    scoreToSpawn)
                {
                        return;
                }
                if (Game.Instance.GetCrystalsCollected() < scoreToSpawn)
                {
                    comingSoon = true;
                }
                
            }

            else if (Game.Instance.GetCrystalsCollected() < this.scoreToSpawn)
                return;
            
            // In bounty multiplayer, Spawn can return without setting hasSpawned, so this retries
            // every frame until the cap allows it.
            if ((Game.Instance.GetCrystalsCollected() >= this.scoreToSpawn) && !hasSpawned)
            {
                Spawn();
            }


            UpdateMagnet(gameTime);

            rippleTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (comingSoon)
                return;
            // Syncs the sphere before the pickup test, which also covers a Reset or SetPos that
            // moved pos.
            col.centre = new Vector3(pos,0);

            
            // Picks the collector as the player with the deepest overlap. The first overlapping
            // player sets collected, and any later player with a larger overlap takes over.
            int collector = 0;
            float maxContactDistance = -1;
            for (int playerNum = 0; playerNum < Game.Instance.GetNumPlayers(); playerNum++)
            {
                Player player = Game.Instance.player[playerNum];

                if (!player.IsOutOfGame())
                {
                    // A player's effective radius is the base player radius times its own scale
                    // and its hat scale.
                    float playerRadius = (Player.radius * player.GetPlayerScale()) * player.GetHatScale();
                    // Uses the crystal's base radius, not the collision sphere's possibly enlarged
                    // one.
                    float deltaDistance = Game.GetCollisionOverlap(pos, radius, player.pos, playerRadius);
                    if (deltaDistance > 0)
                    {
                        if (collected && deltaDistance > maxContactDistance)
                        {
                            collector = playerNum;
                            maxContactDistance = deltaDistance;
                        }
                        else if (!collected)
                        {
                            this.collected = true;
                            collector = playerNum;
                            maxContactDistance = deltaDistance;
                        }
                    }
                }
            }

            if (collected)
            {
                // The collecting player is notified before the game.
                Game.Instance.player[collector].OnCrystalCollected(this);
                Game.Instance.OnCrystalCollected(this);
            }
            
            // update glint interval
            float glintTimer = (float)(Game.Instance.runTime.TotalSeconds - 
                startGlint.TotalSeconds);

            // When the interval expires, a new cycle starts with a fresh random 3 to 8 second
            // interval, which restarts the glint animation in Draw.
            if (glintTimer > glintInterval)
            {
                startGlint = Game.Instance.runTime;
                glintInterval = minGlintInterval + (float)(random.Next(
                    (int)((maxGlintInterval - minGlintInterval) * 1000)))/1000;
            }

        }

        /// <summary>
        /// Each sucking player still in the game adds a pull of SUCK_STRENGTH toward itself, so
        /// players pulling from opposite sides can cancel out.
        /// </summary>
        private void UpdateMagnet(GameTime gameTime)
        {
            Vector2 suckForce = Vector2.Zero;
            for (int i = 0; i < Game.Instance.GetNumPlayers(); i++)
            {
                if (Game.Instance.player[i].IsOutOfGame())
                    continue;
                if (Game.Instance.player[i].IsSucking())
                {
                    Vector2 playerPos = Game.Instance.player[i].pos;
                    

                    Vector2 force = Vector2.Normalize(playerPos - pos) * Player.SUCK_STRENGTH;   
                    if (power != PowerupType.NoPowerup)
                        force *= HEAVY_SUCK_REDUCTION;                  
                    suckForce += force;
                }
            }
            // Scales the per-frame pull to elapsed time as if running at 60 frames per second: at
            // 1/60 s the factor is 1, at 1/30 s it is 2.
            float seconds = 60.0f*(float)gameTime.ElapsedGameTime.TotalSeconds;
            suckForce *= seconds;
            
            // consume their queued velocities      
            if (suckForce.LengthSquared() > 0)
            {
                // The sphere is updated before the level collision test so that test sees the new
                // position.
                pos += suckForce;
                col.centre = new Vector3(pos,0);

                // no dealing with walls when secret crystal is about to be 
                // collected
                if (secretCrystalNum == 1 && pos.X > 800 - 50)
                    return;

                // Level collision only runs on frames where the crystal moved.
                Game.Instance.level.Collision(this);
            }
        }

        /// <summary>
        /// Mirrors the visibility gating in Update, so the two must be kept in step; coming-soon
        /// crystals are drawn faded instead of skipped.
        /// </summary>
        public void Draw()
        {
            if (collected)
                return;

            bool comingSoon = false;
            if (Game.Instance.GetMode() == GameMode.Cooperative)
            {
                if (Game.Instance.GetNumCrystalsForCoop() <= 
                    scoreToSpawn)
                {
                        return;
                }
                if (Game.Instance.GetCrystalsCollected() < scoreToSpawn)
                {
                    comingSoon = true;
                }
                
            }

            else if (Game.Instance.GetCrystalsCollected() < scoreToSpawn)
                return;

            // The ripple is queued as a callback that receives a frame texture, rather than drawn
            // inside this sprite batch.
            Game.Instance.ScreenEffects.QueueEffect(EffectDraw);

             
           
            // draw bitmap
            float glintTimer = (float)(Game.Instance.runTime.TotalSeconds - 
                startGlint.TotalSeconds);

            // The glint clock runs at 20 frames per second. Index 0 to 6 shows the plain crystal,
            // 7 to 13 plays the seven glint frames, and 14 or more (or a negative index) shows the
            // powerup's resting texture. For example, 0.42 s gives index 8 and textureList[1].
            float index = glintTimer / (0.05f);

            Texture2D texture = specialTextureList[0];
            if (((int)index >= textureList.Count*2) || ((int)index < 0))
                texture = specialTextureList[(int)power];				
            else if ((int)index >= textureList.Count)
                texture = textureList[(int)index - textureList.Count];

            // Matches the collision sphere's enlargement, so powerup sprites and icons are drawn
            // 1.2 times larger.
            float scale = 1;
            
            if (this.power != PowerupType.NoPowerup)
                scale = powerUpScale;

            Color drawColor = Color.White;
            


            // Alpha 64 of 255 makes the coming-soon crystal faint under additive blending.
            if (comingSoon)
                drawColor = new Color(255, 255, 255, 64);
        
            Vector2 origin = new Vector2(texture.Width/2, texture.Height/2);

           // Additive blending with the game's sprite transform; the crystal and its icon are
           // drawn inside this one Begin/End pair.
           Game.Instance.spriteBatch.Begin(SpriteSortMode.Texture, BlendState.Additive, null, null, null, null, Game.Instance.SpriteScale);


            Game.Instance.spriteBatch.Draw(texture, pos, null, drawColor,
                0, origin, IMAGE_SCALE * scale, SpriteEffects.None, 0);

            // Each powerup draws its icon over the crystal. Subtracting half the scaled texture
            // size centres it on pos, the same as the crystal's centred origin.
            switch (this.power)
            {

                  case (PowerupType.NoPowerup):
                       break;
                  case (PowerupType.TimeFreeze):
                      {
                            float timeExtraScale = IMAGE_SCALE*scale;
                            Vector2 posOffset = pos - new Vector2(timeExtraScale*timeFreezePowerup.Width/2, 
                                timeExtraScale*timeFreezePowerup.Height/2);
                            Game.Instance.spriteBatch.Draw(timeFreezePowerup, posOffset, null, drawColor,
                                0, Vector2.Zero, timeExtraScale, SpriteEffects.None, 0);
                             break;
                      }
                  case (PowerupType.PlayerGhost):
                      {
                             float timeExtraScale = IMAGE_SCALE*scale;
                             Vector2 posOffset = pos - new Vector2(timeExtraScale*playerGhostPowerup.Width/2, 
                                 timeExtraScale*playerGhostPowerup.Height/2);
                             Game.Instance.spriteBatch.Draw(playerGhostPowerup, posOffset, null, drawColor,
                                 0, Vector2.Zero, timeExtraScale, SpriteEffects.None, 0);
                             break;
                      }

                  case (PowerupType.ExtraLife):
                      {
                             float timeExtraScale = IMAGE_SCALE*scale;
                             Vector2 posOffset = pos - new Vector2(timeExtraScale*extraLifePowerup.Width/2, 
                                 timeExtraScale*extraLifePowerup.Height/2);
                             Game.Instance.spriteBatch.Draw(extraLifePowerup, posOffset, null, drawColor,
                                 0, Vector2.Zero, timeExtraScale, SpriteEffects.None, 0);
                             break;
                      }

                  case (PowerupType.PulseRing):
                      {
                            float timeExtraScale = IMAGE_SCALE*scale;
                            Vector2 posOffset = pos - new Vector2(timeExtraScale*pulseRingPowerup.Width/2, 
                                timeExtraScale*pulseRingPowerup.Height/2);
                            Game.Instance.spriteBatch.Draw(pulseRingPowerup, posOffset, null, drawColor,
                                0, Vector2.Zero, timeExtraScale, SpriteEffects.None, 0);
                            break;
                      }

                  case (PowerupType.MultiRing):
                      {
                            float timeExtraScale = IMAGE_SCALE * scale;
                            Vector2 posOffset = pos - new Vector2(timeExtraScale * multiRingPowerup.Width / 2,
                                timeExtraScale * multiRingPowerup.Height / 2);
                            Game.Instance.spriteBatch.Draw(multiRingPowerup, posOffset, null, drawColor,
                                0, Vector2.Zero, timeExtraScale, SpriteEffects.None, 0);
                            break;
                      }

                  case (PowerupType.Shrink):
                      {
                          float timeExtraScale = IMAGE_SCALE * scale;
                          Vector2 posOffset = pos - new Vector2(timeExtraScale * shrinkPowerup.Width / 2,
                              timeExtraScale * shrinkPowerup.Height / 2);
                          Game.Instance.spriteBatch.Draw(shrinkPowerup, posOffset, null, drawColor,
                              0, Vector2.Zero, timeExtraScale, SpriteEffects.None, 0);
                          break;
                      }

                  case (PowerupType.Secret):
                      {
                          float timeExtraScale = IMAGE_SCALE * scale;
                          Vector2 posOffset = pos - new Vector2(timeExtraScale * secretPowerup.Width / 2,
                              timeExtraScale * secretPowerup.Height / 2);
                          Game.Instance.spriteBatch.Draw(secretPowerup, posOffset, null, drawColor,
                              0, Vector2.Zero, timeExtraScale, SpriteEffects.None, 0);
                          break;
                      }

                  case (PowerupType.Stench):
                      {
                          float timeExtraScale = IMAGE_SCALE * scale;
                          Vector2 posOffset = pos - new Vector2(timeExtraScale * stenchPowerup.Width / 2,
                              timeExtraScale * stenchPowerup.Height / 2);
                          Game.Instance.spriteBatch.Draw(stenchPowerup, posOffset, null, drawColor,
                              0, Vector2.Zero, timeExtraScale, SpriteEffects.None, 0);
                          break;
                      }

                  case (PowerupType.CrystalMagnet):
                      {
                          float timeExtraScale = IMAGE_SCALE * scale;
                          Vector2 posOffset = pos - new Vector2(timeExtraScale * crystalMagnetPowerup.Width / 2,
                              timeExtraScale * crystalMagnetPowerup.Height / 2);
                          Game.Instance.spriteBatch.Draw(crystalMagnetPowerup, posOffset, null, drawColor,
                              0, Vector2.Zero, timeExtraScale, SpriteEffects.None, 0);
                          break;
                      }

                    case (PowerupType.Last):
                      {
                            float timeExtraScale = IMAGE_SCALE*scale;
                            Vector2 posOffset = pos - new Vector2(timeExtraScale*lastPowerup.Width/2, 
                                timeExtraScale*lastPowerup.Height/2);
                            Game.Instance.spriteBatch.Draw(lastPowerup, posOffset, null, drawColor,
                                0, Vector2.Zero, timeExtraScale, SpriteEffects.None, 0);
                            break;
                      }

                  // Unlisted types draw only the crystal.
                  default:
                      break;

              }

              Game.Instance.spriteBatch.End();
        }

        /// <summary>
        /// Redraws the given frame texture through the ripple shader into a 90 by 90 square centred
        /// on the crystal, so only that area is distorted.
        /// </summary>
        private void EffectDraw(Texture2D currFrame)
        {
            SpriteBatch spriteBatch = Game.Instance.spriteBatch;

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive, null, null, null, rippleEffect, Game.Instance.SpriteScale);

            int diameter = (int)RIPPLE_MAX_RADIUS;
            // This local radius of 45 hides the class constant radius of 15 for the rest of the
            // method.
            int radius = diameter >> 1;
            
            // For pos (400, 240), the square runs from (355, 195) to (445, 285) before
            // transformation.
            Vector2 UL = new Vector2(pos.X-radius, pos.Y-radius);
            Vector2 LR = new Vector2(UL.X+diameter, UL.Y+diameter);
            // transform locations to clip space.  This effect is reversed from the spriteBatch detour,
            // so points must be transformed to the same clip space the spriteBatch used.
            Matrix SpriteScale = Game.Instance.SpriteScale;
            
            UL = Vector2.Transform(UL, SpriteScale);
            LR = Vector2.Transform(LR, SpriteScale);
            
            // Corners are packed as x1, y1, x2, y2 in the transformed space.
            rippleEffect.Parameters["SpriteScreenCorners"].SetValue(new Vector4(UL, LR.X, LR.Y));
            rippleEffect.Parameters["ViewportDimensions"].SetValue(new Vector2(currFrame.Width, currFrame.Height));


            rippleEffect.Parameters["refractionStrength"].SetValue(8);

            // Powerup crystals get an inner ring of 0.6 instead of 0.5.
            if (this.power == PowerupType.NoPowerup) 
                rippleEffect.Parameters["innerRingRadius"].SetValue(0.5f);
            else
                rippleEffect.Parameters["innerRingRadius"].SetValue(0.6f);

            rippleEffect.Parameters["WaveFrequency"].SetValue(6);
            // The wave advances three units per second of rippleTimer, which only grows while
            // Update runs past its gating.
            rippleEffect.Parameters["WaveOffset"].SetValue(this.rippleTimer * 3);


            

            // apply effect
            
            foreach (EffectPass pass in rippleEffect.CurrentTechnique.Passes)
            {
                // The sprite batch applies the effect itself; the loop draws the same rectangle
                // once per pass in the technique.
                spriteBatch.Draw(currFrame, new Rectangle((int)pos.X - radius,
                    (int)pos.Y - radius, diameter, diameter), Color.White);
            }
            
            spriteBatch.End();
        }

        /// <summary>
        /// Always 1; nothing in this class changes it.
        /// </summary>
        public int GetScore()
        {
            return score;
        }


        public PowerupType GetPowerupType()
        {
            return power;
        }

        /// <summary>
        /// Changes the texture and icon in Draw and the inner ring in EffectDraw, but not the
        /// collision radius fixed in the constructor.
        /// </summary>
        public void SetPowerupType(PowerupType type)
        {
            power = type;
        }

        public  Vector2 GetPos()
        {
            return pos;
        }

        /// <summary>
        /// Puts the crystal back to its unspawned state at its construction position. Threshold,
        /// powerup, glint timing, ripple timer and delete flag are kept, and the sphere centre is
        /// resynced by the next Update.
        /// </summary>
        public void Reset()
        {
            hasSpawned = false;
            this.collected = false;
            pos = initPos;
        }

        public bool IsCollected()
        {
            return collected;
        }


        /// <summary>
        /// A crystal counts as secret once it is given any number of 0 or more.
        /// </summary>
        public bool IsSecretCrystal()
        {
            return (secretCrystalNum >= 0);
        }

        public void SetSecretCrystalNumber(int num)
        {
            secretCrystalNum = num;
        }

        public int GetSecretCrystalNumber()
        {
            return secretCrystalNum;
        }

        /// <summary>
        /// Only sets the flag; nothing in this class reads it.
        /// </summary>
        public void MarkForDelete()
        {
            pendingDelete = true;
        }

        public bool PendingDelete()
        {
            return pendingDelete;
        }

        /// <summary>
        /// The collision sphere stays where it was until Update or UpdateMagnet writes its centre
        /// again.
        /// </summary>
        public void SetPos(Vector2 p)
        {
            pos = p;
        }
        /// <summary>
        /// Spawn does not check the threshold itself; Update only calls it once the threshold is
        /// reached.
        /// </summary>
        public void Spawn()
        {

            // In bounty multiplayer, once the game's total of spawned crystals reaches the cap,
            // this crystal stays unspawned.
            if (Game.Instance.mode == GameMode.Multiplayer && Game.Instance.GetMultiplayerMode() == MultiplayerType.BOUNTY)
            {
                if(Game.Instance.GetTotalCrystalsSpawned()>=Game.BOUNTY_TOTAL_CRYSTALS)
                    return;
            }
            this.hasSpawned = true;
            // Only crystals that were not dropped are reported to the game's spawn bookkeeping.
            if (!this.wasDropped)
            {
                Game.Instance.OnCrystalSpawned(this);
            }

            // Plain crystals appear with a puff cloud and powerup crystals with a small explosion;
            // both emitters use the negated position at depth 10.
            if (this.power == PowerupType.NoPowerup)
            {
                ParticleEmitter emitter = Game.Instance.Particles.AddEmitter("PuffCloud");
                emitter.SetPos(new Vector3(-pos, 10));
            }
            else
            {
                ParticleEmitter emitter = Game.Instance.Particles.AddEmitter("MiniExplosion");
                emitter.SetPos(new Vector3(-pos, 10));
            }
        }



    }
}
