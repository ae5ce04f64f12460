/*
 * A pulse ring expands from its spawn point over a short life. Update counts the timer down from
 * LIFE_SPAN to zero, growing the radius and the collision sphere, and Draw renders the ring and a
 * faint outline of its full reach, with sine-eased growth and a late fade. Big rings, with scale
 * above 1, use white textures, run their timer more slowly and grow by their scale. A ring can
 * hold child rings: ReadyToClear and GetKillCount walk the whole tree, and OnClear turns the
 * tree's kills into Survival score and achievements. LoadContent must run before any Draw, because
 * the static textures are only assigned there.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Ixrero;

namespace Echoes
{
    public class PulseRing
    {
        /// <summary>
        /// Lifetime in seconds, because the timer is reduced by ElapsedGameTime.TotalSeconds.
        /// </summary>
        public const float LIFE_SPAN = 0.2f;
        public const float MAX_SCALE = 3.4f;
        /// <summary>
        /// The collision radius reached at the end of life for a normal ring. A big ring reaches
        /// this value times its scale.
        /// </summary>
        public const float MAX_RADIUS = 104;
        /// <summary>
        /// The ring starts to fade once the timer falls below this many seconds.
        /// </summary>
        public const float ALPHA_SPAN = 0.1f;
        const float IMAGE_SCALE = 0.5555556f;

        static Texture2D pulseRingTexture;
        static Texture2D pulseRingExtentsTexture;
        static Texture2D whiteRingTexture;
        static Texture2D whiteRingExtentsTexture;
        
        public Vector2 pos;
        public bool isMulti;
        public bool isChild;
        public float scale;

        public float radius;
        public float timer;
        /// <summary>
        /// Counts only this ring's own kills through AddKill. Kills by children are added only in
        /// GetKillCount.
        /// </summary>
        public int killCount;

        ColSphere col;

        List<PulseRing> children;

        public int triggerPlayer;

        public PulseRing(Vector2 spawnPos, bool multi, bool child, int player, float pulseScale)
        {
            pos = spawnPos;
            isMulti = multi;
            isChild = child;
            scale = pulseScale;
            triggerPlayer = player;

            timer = LIFE_SPAN;
            killCount = 0;

            children = new List<PulseRing>();

            // The collision sphere starts at the spawn position with z 0 and radius 0, and Update
            // grows it.
            col = new ColSphere(new Vector3(pos, 0), 0f);
        }

        public static void LoadContent()
        {
            pulseRingTexture = Game.Instance.Content.Load<Texture2D>("Textures\\Ring");

            pulseRingExtentsTexture = Game.Instance.Content.Load<Texture2D>("Textures\\RingExtents");
            whiteRingTexture = Game.Instance.Content.Load<Texture2D>("Textures\\RingWhite");
            whiteRingExtentsTexture = Game.Instance.Content.Load<Texture2D>("Textures\\RingExtentsWhite");
        }

        public static void UnloadContent()
        {
        }

        public void Update(GameTime gameTime)
        {
            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (IsBig())
            {
                // Big rings drain their timer at two thirds of the normal rate, so they live 0.3
                // seconds instead of 0.2.
                timer -= elapsedTime/1.5f;
            }
            else
            {
                timer -= elapsedTime;
            }

            if (timer <= 0)
            {
                // The timer is clamped at zero and the radius keeps its last value. ReadyToClear
                // depends on the timer reaching zero.
                timer = 0;
                return;
            }

            // Growth runs from 0 to 1 over the life. For example, a timer of 0.15 gives (0.2 -
            // 0.15) / 0.2 = 0.25, which is a radius of 26 for a normal ring.
            float ratio = (LIFE_SPAN - timer) / LIFE_SPAN;
            if (IsBig())
            {
                ratio = Game.MakePunchy(ratio);
                ratio *= scale;
            }
            // The field and the collision sphere are set together so hit tests match the reported
            // radius.
            col.radius = radius = ratio * MAX_RADIUS;
        }        

        public void Draw()
        {
            // Draw recomputes the growth from the timer, not from radius, so the drawn size
            // follows its own sine curve.
            float ratio = (LIFE_SPAN - timer) / LIFE_SPAN;
            if (IsBig())
            {
                ratio = Game.MakePunchy(ratio);
            }

            // interpolate sine style
            ratio = (float)Math.Sin((ratio) * MathHelper.Pi / 2) * IMAGE_SCALE;
            // For a big ring, scale is applied after the sine easing. For a normal ring at ratio
            // 0.25, sin(pi/8) * 0.5555556 is about 0.2126, so curScale is about 0.723. At ratio 1
            // it reaches 3.4 * 0.5555556, about 1.889, which is the outline's size.
            if (IsBig())
            {
                ratio *= scale;
            }

            float curScale = MAX_SCALE * ratio;

            // While the timer is above ALPHA_SPAN this is negative and clamps to 0, giving full
            // opacity. At a timer of 0.05, (0.1 - 0.05) / 0.1 * 0.5555556 is about 0.278, so alpha
            // is about 0.722, or 184 of 255.
            float alphaClamp = (ALPHA_SPAN - timer) / ALPHA_SPAN * IMAGE_SCALE;
            if (alphaClamp < 0)
                alphaClamp = 0;
            float alpha = 1f - alphaClamp;

            Color colour = new Color((byte)255, (byte)255, (byte)255, (byte)(alpha * 255f));

            if (IsBig())
            {
                // Sprites are drawn with a zero origin, so half the scaled texture size is
                // subtracted to centre the ring on pos.
                Vector2 ringPos = pos - new Vector2(curScale * whiteRingTexture.Width / 2, curScale * whiteRingTexture.Height / 2);
                // The outline is always drawn at the fixed size MAX_SCALE * IMAGE_SCALE with alpha
                // 64, whatever the ring's scale.
                Vector2 extentsPos = pos - new Vector2(MAX_SCALE * IMAGE_SCALE * whiteRingTexture.Width / 2, MAX_SCALE * IMAGE_SCALE * whiteRingTexture.Height / 2);
                // Each ring opens and closes its own sprite batch, using the game's SpriteScale
                // transform.
                Game.Instance.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, null, Game.Instance.SpriteScale);
                Game.Instance.spriteBatch.Draw(whiteRingExtentsTexture, extentsPos, null,
                    new Color((byte)255, (byte)255, (byte)255, (byte)64), 0, Vector2.Zero, MAX_SCALE * IMAGE_SCALE, SpriteEffects.None, 1f);

                Game.Instance.spriteBatch.Draw(whiteRingTexture, ringPos, null,
                    colour, 0, Vector2.Zero, curScale, SpriteEffects.None, 0);
                Game.Instance.spriteBatch.End();
            }
            else
            {
                Vector2 ringPos = pos - new Vector2(curScale * pulseRingTexture.Width / 2, curScale * pulseRingTexture.Height / 2);
                Vector2 extentsPos = pos - new Vector2(MAX_SCALE * IMAGE_SCALE * pulseRingTexture.Width / 2, MAX_SCALE * IMAGE_SCALE * pulseRingTexture.Height / 2);
                Game.Instance.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, null, Game.Instance.SpriteScale);
                Game.Instance.spriteBatch.Draw(pulseRingExtentsTexture, extentsPos, null,
                    new Color((byte)255, (byte)255, (byte)255, (byte)64), 0, Vector2.Zero, MAX_SCALE * IMAGE_SCALE, SpriteEffects.None, 1f);

                Game.Instance.spriteBatch.Draw(pulseRingTexture, ringPos, null,
                    colour, 0, Vector2.Zero, curScale, SpriteEffects.None, 0);
                Game.Instance.spriteBatch.End();
            
            }
        }

        public void AddChild(PulseRing ring)
        {
            children.Add(ring);
        }

        public bool ReadyToClear()
        {
            // Recursive: a ring is ready only when it and every descendant have run out of time.
            // With no children, only its own timer decides.
            foreach (PulseRing child in children)
            {
                if(!child.ReadyToClear())
                {
                    return false;
                }
            }

            return timer <= 0;
        }

        public int GetKillCount()
        {
            int result = killCount;

            // Sums kills over the whole subtree, so calling this on the root counts every ring
            // under it.
            foreach (PulseRing child in children)
            {
                result += child.GetKillCount();
            }

            return result;
        }

        public void OnClear()
        {
            // Only a root ring in Survival mode scores. Children's kills reach the score through
            // the root's GetKillCount, so a child's OnClear adds nothing.
            if (!isChild && Game.Instance.GetMode() == GameMode.Survival)
            {
                int killCount = GetKillCount();
                if (killCount <= 0)
                {
                    return;
                }

                // grant bonus increasing per kill
                int scoreToAdd = 0;

                // Each kill is worth one more bonus unit than the one before, so n kills give the
                // bonus times n(n+1)/2. For example, 3 kills give 6 times
                // SURVIVAL_KILL_SCORE_BONUS.
                for (int i = 0; i < killCount; ++i)
                {
                    scoreToAdd += (i+1) * Game.SURVIVAL_KILL_SCORE_BONUS;
                }

                Game.Instance.player[0].AddScore(scoreToAdd);

                // The clear bonus is added only when no echoes remain active at the moment of
                // clearing.
                int numActive = Game.Instance.GetNumActiveEchoes();
                if (numActive == 0)
                {
                    Game.Instance.player[0].AddScore(Game.SURVIVAL_CLEAR_SCORE_BONUS);
                }

                // Achievement tiers are 12 or more for jewel encrusted, 8 to 11 for gold, 5 to 7
                // for silver, and 3 to 4 for bronze. One or two kills earn no tier.
                if (killCount >= 12)
                {
                    Achievements.Instance.AddAchievement(AchievementType.PulseKing, AchievementRank.JewelEncrusted);
                }
                else if (killCount >= 8)
                {
                    Achievements.Instance.AddAchievement(AchievementType.PulseKing, AchievementRank.Gold);
                }
                else if (killCount >= 5)
                {
                    Achievements.Instance.AddAchievement(AchievementType.PulseKing, AchievementRank.Silver);
                }
                else if (killCount >= 3)
                {
                    Achievements.Instance.AddAchievement(AchievementType.PulseKing, AchievementRank.Bronze);
                }
                
                // The progress record is fetched, updated with this kill count and submitted again
                // for any positive count.
                ProgressRecord progress = Progress.Instance.GetProgress();
                progress.SetAchievementStat(AchievementType.PulseKing, killCount);
                Progress.Instance.SubmitProgress(progress);
            }
        }

        public ColSphere GetColSphere()
        {
            return col;
        }

        public void AddKill()
        {
            ++killCount;
        }

        public bool IsBig()
        {
            // Uses 1.0001 instead of 1 so a scale of 1 with float error still counts as a normal
            // ring.
            return scale > 1.0001f;
        }
    }
}
