/*
 * Records a path as timestamped snapshots of position, rotation and distance travelled, then
 * replays it back and forth as a moving hazard. AddSnapshot builds the list while recording.
 * Activate checks the path, sets up a main SnapshotTraverser and five prediction traversers at
 * fixed time offsets, and moves to Spawning. Each frame, Update advances the traversers, and
 * CalcPos interpolates each one's position from the snapshots. Update also tests players and pulse
 * rings for collisions, runs the trail fade and commits the footprint trail. Draw and DrawTrail
 * render the spawn swirl, the animated sprite, the trackers and the footprints from the same
 * snapshot list.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Ixrero;

namespace Echoes
{
    public class Echo
    {
        /// <summary>
        /// Length of the spawn swirl in seconds: spawnTimer counts down from it in Update, and Draw
        /// divides by it to get the swirl's progress.
        /// </summary>
        public const float SPAWN_TIME   = 1.0f;
        /// <summary>
        /// Grace period in seconds after the echo starts Playing, during which player collisions
        /// are skipped; a fully frozen game cancels it.
        /// </summary>
        public const float HARMLESS_TIME= 0.1f;

        public const float MIN_SCALE    = 0.5f;
        public const float MAX_SCALE    = 5.0f;

        /// <summary>
        /// Swirl rotation in radians when Draw's punch value is 1, equal to -4π or two full turns;
        /// it scales linearly down to 0.
        /// </summary>
        public const float MAX_ROT      = -12.5663706f;

        public const int   MAX_ALPHA    = 255;

        /// <summary>
        /// About 0.556; applied to every sprite this class draws and to the upper part of the swirl
        /// scale range.
        /// </summary>
        private const float IMAGE_SCALE = 50.0f/90.0f;

        /// <summary>
        /// A crack's speed is the larger of CRACK_VEL_MIN and the player's speed times
        /// CRACK_VEL_SCALE, so speed 4 gives 2 and speed 1 gives 1 rather than 0.5.
        /// </summary>
        public const float CRACK_VEL_MIN= 1.0f;
        public const float CRACK_VEL_SCALE  = 0.5f;

        /// <summary>
        /// Radius of the collision sphere, used for pulse-ring hits and close shaves; player kills
        /// use a separate, speed-dependent radius.
        /// </summary>
        private const float radius      = 20.0f;
        /// <summary>
        /// Base of the player-kill radius: Update uses between one and two times this value,
        /// depending on the player's speed.
        /// </summary>
        private const float cheapAssRadius = 10.0f;

        /// <summary>
        /// Milliseconds of animation time per sprite frame; animTime advances in proportion to the
        /// echo's movement speed.
        /// </summary>
        public const int    animTicksPerFrame = 30;

        private const int   numPredictionSteps = 5;

        /// <summary>
        /// One recorded sample. Times are strictly increasing along the list because AddSnapshot
        /// rejects any sample that is not later than the last one.
        /// </summary>
        private struct Snapshot
        {
            /// <summary>
            /// Time relative to startRecordTime after idle time has been removed, so the first
            /// snapshot's time is zero.
            /// </summary>
            public TimeSpan time;
            public Vector2  pos;
            public float    rot;
            public float    travelled;//distance from start

            public Snapshot(TimeSpan t, Vector2 p, float r, float dist)
            {
                time    = t;
                pos     = p;
                rot     = r;
                travelled = dist;
            }
        }

        /// <summary>
        /// A playback cursor on the snapshot path. time is an offset from the first snapshot's
        /// time, and it ping-pongs between zero and the path length. m_waypoint names the segment
        /// that time falls in, and CalcPos writes the resulting pos and rot back into the cursor.
        /// </summary>
        private class SnapshotTraverser
        {
            public TimeSpan time;
            /// <summary>
            /// Multiplier on elapsed ticks; Activate takes it from echoSpeed by difficulty, so 0.5
            /// plays one second of recorded path in two real seconds.
            /// </summary>
            public float    timeScale;
            /// <summary>
            /// pause makes Update and UpdateForce return at once, freezing time, waypoint and
            /// direction.
            /// </summary>
            public bool     playForward, pause;
            public Vector2  pos;
            public float    rot;    
            
            public bool     reversable;
            public Echo     echo;

            /// <summary>
            /// Start index of the current segment. CalcPos reads this index and the next one, so it
            /// must stay at or below count minus 2 when it is used.
            /// </summary>
            public int      m_waypoint;
            /// <summary>
            /// Only Hippy mode reads this: on the first update where the triggers count, the
            /// playback direction is set from the trigger sign.
            /// </summary>
            public bool     firstUpdate;

            public SnapshotTraverser(TimeSpan startTime, float scale, bool forward, bool canReverse, Echo owner)
            {
                time        = startTime;
                timeScale   = scale;
                playForward = forward;
                pause       = false;
                pos         = Vector2.Zero;
                rot         = 0.0f;

                reversable  = canReverse;
                echo        = owner;

                // A forward cursor starts on the first segment; a backward cursor starts on the
                // last snapshot index.
                m_waypoint  = (playForward) ? 0 : owner.GetPathCount() - 1;
                firstUpdate = true;
            }

            /// <summary>
            /// Turns the elapsed time into signed ticks, negative when playing backwards, so both
            /// update paths can add it to time directly.
            /// </summary>
            public void Update(TimeSpan t)
            {
                if (pause)
                    return;

                long ticks = t.Ticks;
                if (playForward == false)
                    ticks *= -1;

                if (Game.Instance.GetMode() == GameMode.Hippy)
                    UpdateHippy(t, ticks, false);
                else
                    UpdateNormal(t, ticks);
            }

            /// <summary>
            /// Same as Update, except that in Hippy mode the bounce and waypoint logic run even
            /// when the triggers are balanced. Update calls it with zero time during spawning to
            /// settle the trackers' waypoints and directions before playback starts.
            /// </summary>
            public void UpdateForce(TimeSpan t)
            {
                if (pause)
                    return;

                long ticks = t.Ticks;
                if (playForward == false)
                    ticks *= -1;

                if (Game.Instance.GetMode() == GameMode.Hippy)
                    UpdateHippy(t, ticks, true);
                else
                    UpdateNormal(t, ticks);
            }

            /// <summary>
            /// In Hippy mode the triggers scrub playback. Time advances by ticks times timeScale
            /// times the trigger difference, so holding the left trigger runs the path against
            /// playForward. Differences within 0.001 leave the cursor untouched unless force is
            /// set.
            /// </summary>
            private void UpdateHippy(TimeSpan t, long ticks, bool force)
            {
                float rightTrigger = Game.Instance.controller[Game.Instance.primaryPlayer].GetKeyValue(ControllerItem.RightShoulder);
                float leftTrigger = Game.Instance.controller[Game.Instance.primaryPlayer].GetKeyValue(ControllerItem.LeftShoulder);

                if (Math.Abs(rightTrigger - leftTrigger) > 0.001f || force)
                {
                    if (firstUpdate)
                    {
                        playForward = (rightTrigger - leftTrigger) >= 0.0f;
                        firstUpdate = false;
                    }

                    // For example, 1/60 s (166667 ticks) at timeScale 0.5 with the right trigger
                    // fully held and playForward true adds about 83333 ticks. If playForward is
                    // false, the same input subtracts them.
                    time += new TimeSpan((long)(ticks * timeScale * (rightTrigger - leftTrigger)));

                    TimeSpan pathEnd = echo.GetPathTime();

                    if (playForward)
                    {
                        // Past the end, the overshoot is reflected: with a 10 s path, a time of
                        // 10.2 s becomes 9.8 s and the direction flips. The waypoint moves to the
                        // last segment so that the backward search below can start there.
                        if (time >= pathEnd)
                        {
                            m_waypoint = echo.GetPathCount() - 2;
                            playForward = !playForward;
                            time = pathEnd + (pathEnd - time);
                        }
                        else if (time.Ticks < 0)
                        {
                            playForward = !playForward;
                            m_waypoint = 0;
                            time = -time;
                        }

                        // The search runs the way time actually moved: along playForward when the
                        // trigger difference is positive, and against it otherwise. A forward
                        // search cannot find earlier segments.
                        m_waypoint = GetNewWP(((rightTrigger - leftTrigger) >= 0.0f) ? playForward : !playForward);
                    }
                    else
                    {
                        if (time >= pathEnd)
                        {
                            m_waypoint = echo.GetPathCount() - 2;
                            playForward = !playForward;
                            time = pathEnd + (pathEnd - time);
                        }
                        else if (time.Ticks < 0)
                        {
                            playForward = !playForward;
                            m_waypoint = 0;
                            time = -time;
                        }

                        m_waypoint = GetNewWP(((rightTrigger - leftTrigger) >= 0.0f) ? playForward : !playForward);
                    }
                }
            }

            /// <summary>
            /// Plain ping-pong playback. Each branch checks only the end its direction can reach,
            /// and it reflects any overshoot as in UpdateHippy.
            /// </summary>
            private void UpdateNormal(TimeSpan t, long ticks)
            {
                time += new TimeSpan((long)(ticks * timeScale));

                TimeSpan pathEnd = echo.GetPathTime();

                if (playForward)
                {
                    if (time >= pathEnd)
                    {
                        m_waypoint = echo.GetPathCount() - 2;
                        playForward = !playForward;
                        // Reflection about the end: with a 4 s path and a time of 4.1 s, the new
                        // time is 3.9 s, now running backwards.
                        time = pathEnd + (pathEnd - time);
                    }

                    m_waypoint = GetNewWP(playForward);
                }
                else
                {
                    if (time.Ticks < 0)
                    {
                        playForward = !playForward;
                        m_waypoint = 0;
                        time = -time;
                    }

                    m_waypoint = GetNewWP(playForward);
                }
            }

            /// <summary>
            /// Converts the cursor time to an absolute snapshot time. It then scans from the
            /// current waypoint in the given direction for the segment i whose end times bracket
            /// it. Starting at the current waypoint keeps the scan short, because time moves only a
            /// little per frame. If no segment matches, the waypoint is unchanged. For example,
            /// with times 0, 100 and 200 ms, a time of 150 ms and a forward scan from 0 returns 1.
            /// </summary>
            private int GetNewWP(bool forward)
            {
                TimeSpan now = echo.PathGetTime(0) + time;

                if (forward)
                {
                    for (int i = m_waypoint; i < echo.GetPathCount() - 1; i++)
                    {
                        if (now >= echo.PathGetTime(i) && now <= echo.PathGetTime(i + 1))
                        {
                            return i;
                        }
                    }
                }
                else
                {
                    for (int i = m_waypoint; i >= 0; i--)
                    {
                        // On the last index, i + 1 is past the list; PathGetTime clamps it to the
                        // final snapshot's time.
                        if (now >= echo.PathGetTime(i) && now <= echo.PathGetTime(i + 1))
                        {
                            return i;
                        }
                    }
                }

                return m_waypoint;
            }
        }

        private EchoState   _state;
        public  EchoState state
        {
            get
            {
                return _state;
            }
            // Entering Dead from any other state removes the committed trail; assigning Dead again
            // does not uncommit it a second time.
            set
            {
                if (value == EchoState.Dead && value != _state)
                {
                    trail.Uncommit();
                }
                _state = value;
            }
        }
        /// <summary>
        /// Trackers kept at fixed path-time offsets from the main cursor. Activate creates them, so
        /// they are null before it runs.
        /// </summary>
        private SnapshotTraverser[] predictionTraversers = new SnapshotTraverser[numPredictionSteps];

        /// <summary>
        /// Animation frames filled by LoadContent; Draw picks one by animation time modulo the
        /// count.
        /// </summary>
        private static List<Texture2D> textureList;
        public static Texture2D defaultHatTexture;
        /// <summary>
        /// Drawn over each animation frame. LoadContent sets it, and defaultHatTexture keeps the
        /// loaded texture so hatTexture can be swapped and restored.
        /// </summary>
        public static Texture2D hatTexture;
        private static Texture2D predictionTexture;
        private static Texture2D swirlTexture;

        /// <summary>
        /// Advanced by elapsed time scaled by movement speed, so the frames step faster as the echo
        /// moves faster and stop when it is still.
        /// </summary>
        private TimeSpan    animTime;

        /// <summary>
        /// Footprints are added while recording, committed to the game's trail group when the spawn
        /// fade finishes, and uncommitted when the echo dies.
        /// </summary>
        private Trail       trail = new Trail();
        /// <summary>
        /// startRecordTime is the base subtracted from recorded times; AddSnapshot moves it forward
        /// over idle stretches so that they shrink or vanish. lastRecordTime is the time of the
        /// previous AddSnapshot call.
        /// </summary>
        private TimeSpan    startRecordTime, lastRecordTime;

        public float        rot;    

        public float        spawnTimer;
        private float       HarmlessTimer;

        private static Texture2D trailTexture;
        private static Texture2D freshTrailTexture;

        /// <summary>
        /// While true, DrawTrail cross-fades the fresh trail into the normal trail. m_fpAlpha is
        /// shared with Update's fade state machine, and both step it by 0.02 on each call.
        /// </summary>
        private bool        m_fadeUp;
        private float       m_fpAlpha = 1.0f;

        private enum FadeState
        {
            FadeUp,
            FadeDown,
            FadeFinished
        }

        /// <summary>
        /// Starts as FadeDown with alpha 1; Activate switches it to FadeUp from alpha 0, and Update
        /// only runs the fade after Activate.
        /// </summary>
        private FadeState   m_fadeState = FadeState.FadeDown;
        /// <summary>
        /// Draws the line from the echo to its closest player in Cooperative mode.
        /// </summary>
        private PrimitiveBatch renderLine;

        /// <summary>
        /// Running sum of straight-line distances between consecutive recorded positions; a
        /// footprint is added each time it crosses a multiple of 50.
        /// </summary>
        private float   TotalPathDist;

        private List<Snapshot> snapshotList = new List<Snapshot>();
        private SnapshotTraverser mainTraverser;
        private Vector2     pos;
        /// <summary>
        /// lastPos and vel hold the previous frame's position and per-frame displacement. Update
        /// uses the previous value for rotation and animation before it recomputes them at the end.
        /// </summary>
        private Vector2     lastPos; //for calcing velocity, yo

        private Vector2     vel; //current vel, let's see if we keeps

        /// <summary>
        /// Its centre follows pos after every path step; its radius stays at 20.
        /// </summary>
        private ColSphere   col;

        /// <summary>
        /// The first ring that poisoned the echo; Update waits for this ring's ReadyToClear before
        /// the echo dies.
        /// </summary>
        private PulseRing   poisonFromRing;

        public Echo()
        {
            pos = new Vector2(0, 0);
            lastPos = new Vector2(0, 0);
            vel = new Vector2(0, 0);
            col = new ColSphere(new Vector3(pos, 0.0f), 0.0f);
            col.radius = radius;

            animTime    = TimeSpan.Zero;

            spawnTimer  = 0.0f;
            HarmlessTimer = 0.0f;

            snapshotList = new List<Snapshot>();

            // Needs the game's graphics device, so an echo can only be built once that device
            // exists.
            renderLine = new PrimitiveBatch(Game.Instance.GraphicsDevice);
        }

        /// <summary>
        /// Must run before any echo is drawn. It loads the 15 animation frames in order, the hat,
        /// the tracker, the swirl and both trail textures.
        /// </summary>
        public static void LoadContent()
        {
            textureList = new List<Texture2D>();

            textureList.Add(Game.Instance.Content.Load<Texture2D>(@"Textures\Shoes0"));
            textureList.Add(Game.Instance.Content.Load<Texture2D>(@"Textures\Shoes1"));
            textureList.Add(Game.Instance.Content.Load<Texture2D>(@"Textures\Shoes2"));
            textureList.Add(Game.Instance.Content.Load<Texture2D>(@"Textures\Shoes3"));
            textureList.Add(Game.Instance.Content.Load<Texture2D>(@"Textures\Shoes4"));
            textureList.Add(Game.Instance.Content.Load<Texture2D>(@"Textures\Shoes5"));
            textureList.Add(Game.Instance.Content.Load<Texture2D>(@"Textures\Shoes6"));
            textureList.Add(Game.Instance.Content.Load<Texture2D>(@"Textures\Shoes7"));
            textureList.Add(Game.Instance.Content.Load<Texture2D>(@"Textures\Shoes8"));
            textureList.Add(Game.Instance.Content.Load<Texture2D>(@"Textures\Shoes9"));
            textureList.Add(Game.Instance.Content.Load<Texture2D>(@"Textures\Shoes10"));
            textureList.Add(Game.Instance.Content.Load<Texture2D>(@"Textures\Shoes11"));
            textureList.Add(Game.Instance.Content.Load<Texture2D>(@"Textures\Shoes12"));
            textureList.Add(Game.Instance.Content.Load<Texture2D>(@"Textures\Shoes13"));
            textureList.Add(Game.Instance.Content.Load<Texture2D>(@"Textures\Shoes14"));

            // Each load also resets any swapped hat to the default.
            defaultHatTexture = hatTexture = Game.Instance.Content.Load<Texture2D>(@"Textures\EchoHat");
            predictionTexture = Game.Instance.Content.Load<Texture2D>(@"Textures\Tracker");
            swirlTexture = Game.Instance.Content.Load<Texture2D>(@"Textures\Swirl");

            trailTexture = Game.Instance.Content.Load<Texture2D>(@"Textures\TutorialTrail");
            freshTrailTexture = Game.Instance.Content.Load<Texture2D>(@"Textures\FreshTrail");
        }

        public static void UnloadContent()
        {

        }

        /// <summary>
        /// Spawning holds the echo at the path start and counts down. Poisoned waits for its ring.
        /// All other non-Playing states stop early. A Playing echo checks players, close shaves and
        /// pulse rings, then moves, animates, updates the trackers, runs the fade and records its
        /// velocity.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            //if we're spawning, move the snapshot to spawn, and tick the spawn timer
            if (state == EchoState.Spawning)
            {
                // The main cursor is not advanced while spawning, so this keeps the echo on the
                // first snapshot's position.
                pos = CalcPos(ref mainTraverser);

                spawnTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;

                //if the timer is expired, start playing!
                if (spawnTimer <= 0.0f)
                {
                    // The change takes effect in this same call: execution carries on past the
                    // Playing check below, so the echo can move and collide on the frame its spawn
                    // ends.
                    state = EchoState.Playing;
                    HarmlessTimer = HARMLESS_TIME;
                    //achievements

                    if (Game.Instance.GetMode() == GameMode.Hippy)
                    {
                        int numEchoes = Game.Instance.GetNumActiveEchoes();

                        // Ranks are awarded only for an exact count at the moment this echo
                        // finishes spawning, so the rank goes to the echo that lands on 10, 25, 50
                        // or 100.
                        if (numEchoes == 100)
                        {
                            Achievements.Instance.AddAchievement(AchievementType.EchoCenturion, AchievementRank.JewelEncrusted);
                        }
                        else if (numEchoes == 50)
                        {
                            Achievements.Instance.AddAchievement(AchievementType.EchoCenturion, AchievementRank.Gold);
                        }
                        else if (numEchoes == 25)
                        {
                            Achievements.Instance.AddAchievement(AchievementType.EchoCenturion, AchievementRank.Silver);
                        }
                        else if (numEchoes == 10)
                        {
                            Achievements.Instance.AddAchievement(AchievementType.EchoCenturion, AchievementRank.Bronze);
                        }

                        ProgressRecord record = Progress.Instance.GetProgress();
                        record.SetAchievementStat(AchievementType.EchoCenturion, numEchoes);
                        Progress.Instance.SubmitProgress(record);
                    }
                }

                //spawn the prediction traversers to mimic the main traverser
                for (int i = 0; i < numPredictionSteps; i++)
                {
                    // Zero time moves nothing, but it lets the trackers bounce into range and pick
                    // their segments, so they are drawn in place during the spawn.
                    predictionTraversers[i].UpdateForce(TimeSpan.Zero);
                    CalcPos(ref predictionTraversers[i]);
                }

            }

            if (state == EchoState.Poisoned)
            {
                // A poisoned echo stays visible until its ring is ready to clear. It then splashes
                // and dies, and the kill goes to player 0 outside Multiplayer and Cooperative.
                if (poisonFromRing.ReadyToClear())
                {
                    ParticleEmitter e = Game.Instance.Particles.AddEmitter("Splash");
                    // Every emitter in this class is placed at the negated echo position with z
                    // set to 10.
                    e.SetPos(new Vector3(-pos, 10.0f));
                    state = EchoState.Dead;
                    if (Game.Instance.GetMode() != GameMode.Multiplayer && Game.Instance.GetMode() != GameMode.Cooperative)
                    {
                        Game.Instance.player[0].AddKill();
                    }
                }
            }
            // Only Playing echoes move or collide; Spawning, Poisoned and Dead echoes stop here.
            if (state != EchoState.Playing)
                return;

            if (HarmlessTimer > 0.0f)
            {
                HarmlessTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            }

            if (Game.Instance.IsFullyFrozen())
            {
                HarmlessTimer = 0.0f;
            }

            //check for collision with ALL NEW players (not dead ones or safe ones)
            for (int i = 0; i < Game.Instance.GetNumPlayers(); i++)
            {
                // Out-of-game and safe players are skipped; the first player in index order who
                // collides gets the kill.
                if (Game.Instance.player[i].IsOutOfGame() == false && Game.Instance.player[i].IsSafe() == false)
                {
                    if (HarmlessTimer <= 0.0f)
                    {
                        //ensure the player is in valid state
                        float playerRadius = Player.radius * Game.Instance.player[i].GetPlayerScale() * Game.Instance.player[i].GetHatScale();

                        // Squared player speed divided by 50, capped at 1. Faster players get a
                        // smaller kill radius: 10 + (1 - speedScale) * 10.
                        float speedScale = Game.Instance.player[i].vel.LengthSquared() / 50.0f;

                        if (speedScale > 1.0f)
                            speedScale = 1.0f;


                        // For example, a still player gives 20, speed 5 gives 25/50 = 0.5 and so
                        // 15, and any speed of about 7.07 or more gives 10.
                        float pulseRadius = cheapAssRadius + ((1 - speedScale) * cheapAssRadius);

                        //check for collision
                        if (Game.TestCollision(pos, pulseRadius, Game.Instance.player[i].pos, playerRadius))
                        {
                            Vector2 colPos = Game.GetCollisionPoint(pos, pulseRadius, Game.Instance.player[i].pos, playerRadius);

                            // Unit vector from the player towards the echo; it sets the crack's
                            // direction, speed and angle.
                            Vector2 edge = pos - Game.Instance.player[i].pos;
                            edge.Normalize();
                            // The angle from -Y to the edge, signed by edge.X: (0,-1) gives 0,
                            // (1,0) gives π/2 and (-1,0) gives -π/2.
                            float crackRot = (float)Math.Acos(Vector2.Dot(-Vector2.UnitY, edge));

                            if (edge.X < 0.0f)
                                crackRot = -crackRot;

                            Vector2 crackVel = edge * Math.Max(CRACK_VEL_MIN, Game.Instance.player[i].vel.Length() * CRACK_VEL_SCALE);

                            // The crack starts 32 units past the contact point along the edge,
                            // towards the echo.
                            Game.Instance.AddCrack(new Crack(colPos + (edge * 32), crackVel, crackRot));

                            Game.Instance.player[i].AddKill();
                            Game.Instance.player[i].OnEchoCollided(this);
                            Game.Instance.OnEchoCollided(this);
                            ParticleEmitter e = Game.Instance.Particles.AddEmitter("EchoJuice");
                            e.SetPos(new Vector3(-pos, 10.0f));
                            state = EchoState.Dead;
                            // Returning here skips close-shave, ring and movement handling for the
                            // echo that has just died.
                            return;
                        }
                    }
                }
            }
            // Here playerScale holds the player's collision radius, not a scale. The close-shave
            // check runs on every Playing frame, so it can report on consecutive frames.
            float playerScale;

            if (Game.Instance.GetMode() != GameMode.Multiplayer && Game.Instance.GetMode() != GameMode.Cooperative)
            {
                if (Game.Instance.player[0].IsSafe() == false && state != EchoState.Dead)
                {
                    playerScale = Player.radius * Game.Instance.player[0].GetPlayerScale() * Game.Instance.player[0].GetHatScale();

                    if (Game.GetCollisionOverlap(pos, col.radius, Game.Instance.player[0].pos, playerScale) >= -500.0f)
                    {
                        Game.Instance.player[0].AddCloseShave();
                    }
                }
            }
            //check collision with ALL pulserings

            PulseRing multiPulseRing = null;
            bool triggeredMulti = false;

            // Every overlapping ring calls PoisonedBy, but only the first switches the state.
            // Later calls find the echo Poisoned and return, so poisonFromRing keeps the first
            // ring in list order. multiPulseRing ends up as the last overlapping multi ring.
            foreach (PulseRing ring in Game.Instance.pulseRingList)
            {
                if (Game.TestCollision(pos, col.radius, ring.pos, ring.radius))
                {
                    PoisonedBy(ring);

                    if (ring.isMulti)
                    {
                        triggeredMulti = true;
                        multiPulseRing = ring;
                    }
                }
            }

            // One chained ring is spawned at the echo, credited to the last multi ring hit. The
            // rest of this frame still runs for the now-Poisoned echo.
            if (triggeredMulti)
            {
                PulseRing newRing = new PulseRing(pos, true, true, multiPulseRing.triggerPlayer, 1);

                multiPulseRing.AddChild(newRing);
                multiPulseRing.AddKill();

                Game.Instance.AddPulseRing(newRing);
            }

            UpdatePath(gameTime);

            // Rotation changes only while the echo moves more than 0.1 units per frame, so a
            // paused echo keeps its heading. Backward playback adds π because the recorded
            // rotations face forward.
            if (vel.LengthSquared() > 0.01f)
            {
                rot = mainTraverser.rot;

                if (!mainTraverser.playForward)
                    rot += (float)Math.PI;
            }

            // Moving at half the player's speed advances animTime at half the frame time, so each
            // frame lasts 60 ms instead of 30.
            float animSpeed = vel.Length() / Player.moveSpeed;
            animTime += new TimeSpan((long)(gameTime.ElapsedGameTime.Ticks * animSpeed));

            // The trackers get the same elapsed time and scale as the main cursor, so their
            // path-time offsets hold between bounces.
            for (int i = 0; i < numPredictionSteps; i++)
            {
                predictionTraversers[i].Update(gameTime.ElapsedGameTime);
                CalcPos(ref predictionTraversers[i]);
            }

            // Alpha steps by 0.02 per call, so a full fade takes 50 calls. The trail is committed
            // once, on the call that finishes the fade.
            if (m_fadeState != FadeState.FadeFinished)
            {
                switch (m_fadeState)
                {
                    case FadeState.FadeUp:
                        m_fpAlpha = MathHelper.Clamp(m_fpAlpha + 0.02f, 0.0f, 1.0f);
                        if (m_fpAlpha >= 1.0f)
                        {
                            m_fadeState = FadeState.FadeFinished;
                        }
                        break;
                    case FadeState.FadeDown:
                        m_fpAlpha = MathHelper.Clamp(m_fpAlpha - 0.02f, 0.0f, 1.0f);
                        if (m_fpAlpha <= 0.0f)
                        {
                            m_fadeState = FadeState.FadeFinished;
                        }
                        break;
                }

                if (m_fadeState == FadeState.FadeFinished)
                {
                    trail.Commit(Game.Instance.TrailGroup);
                }
            }

            // Displacement over this frame; it is read at the top of the next Playing update.
            vel = pos - lastPos;
            lastPos = pos;
        }

        /// <summary>
        /// Outside Cooperative, the echo simply advances along its path. In Cooperative it first
        /// decides whether to wait, keep going or turn back, based on the players near the echo and
        /// its trackers, and it does not move when no player is alive.
        /// </summary>
        private void UpdatePath(GameTime gameTime)
        {
            if (Game.Instance.GetMode() != GameMode.Cooperative)
            {
                mainTraverser.Update(gameTime.ElapsedGameTime);
                pos = CalcPos(ref mainTraverser);
                col.centre = new Vector3(pos, 0.0f);
                return;
            }

            if (Game.Instance.GetNumAlivePlayers() > 0)
            {
                //we're in COOP so we need to pick a player to try to kill

                // if we're closer to our only target, don't move at all
                // if the best target exists behind us, reverse direction
                // head that fucker off at the pass!!!! (predictionTraversers[3])

                //so the end goal is determining the best victim

                float myDist = Game.Instance.DistanceToClosestPlayer(pos);
                // In Cooperative, Activate leaves tracker 0 ahead of the echo and tracker 3 behind
                // it. Both are 0.1 s of path time away, and the swap below keeps them on those
                // sides.
                float forwardDist = Game.Instance.DistanceToClosestPlayer(predictionTraversers[0].pos);
                float fallBackDist = Game.Instance.DistanceToClosestPlayer(predictionTraversers[3].pos);

                // If the echo is already nearer a player than both trackers, every cursor is
                // paused. This stops the echo where it is.
                if (myDist < forwardDist && myDist < fallBackDist)
                {
                    //nothin' in sight - stop play
                    mainTraverser.pause = true;

                    for (int i = 0; i < numPredictionSteps; i++)
                    {
                        predictionTraversers[i].pause = true;
                    }
                }
                else
                {
                    //something's in sight! resume / continue play
                    mainTraverser.pause = false;

                    for (int i = 0; i < numPredictionSteps; i++)
                    {
                        predictionTraversers[i].pause = false;
                    }

                    //check to see if we should swap direction
                    if (fallBackDist < forwardDist)
                    {

                        mainTraverser.playForward = !mainTraverser.playForward;

                        for (int i = 0; i < numPredictionSteps; i++)
                        {
                            predictionTraversers[i].playForward = !predictionTraversers[i].playForward;
                        }

                        //also reverse our forward and reverse predictions
                        SnapshotTraverser swapper = predictionTraversers[0];
                        predictionTraversers[0] = predictionTraversers[3];
                        predictionTraversers[3] = swapper;

                        swapper = predictionTraversers[1];
                        predictionTraversers[1] = predictionTraversers[2];
                        predictionTraversers[2] = swapper;
                    }
                }

                // Paused cursors return at once from Update, so the echo stays still while CalcPos
                // rewrites the same position.
                mainTraverser.Update(gameTime.ElapsedGameTime);
                pos = CalcPos(ref mainTraverser);
                col.centre = new Vector3(pos, 0.0f);
            }
        }

        public void Draw()
        {
            switch (state)
            {
                case EchoState.Spawning:
                {
                    // The ratio runs from 1 down to 0 over the spawn. With punch 1, scale is 0.5 +
                    // 4.5 * 0.556 = 3.0, alpha is 0 and rotation is -4π. With punch 0, scale is
                    // 0.5, the swirl is opaque and unrotated.
                    float punch = Game.MakePunchy(spawnTimer / SPAWN_TIME);

                    float scale = MIN_SCALE + (MAX_SCALE - MIN_SCALE) * punch * IMAGE_SCALE;
                    float swirlRot = MAX_ROT * punch;
                    Color col = new Color((byte)MAX_ALPHA, (byte)MAX_ALPHA, (byte)MAX_ALPHA, (byte)(MAX_ALPHA * (1.0f - punch)));
                    Vector2 swirlCentre = new Vector2(swirlTexture.Width / 2, swirlTexture.Height / 2);

                    Game.Instance.spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, null, null, null, null, Game.Instance.SpriteScale);

                    Game.Instance.spriteBatch.Draw(swirlTexture, this.pos,
                        null, col, swirlRot, swirlCentre, scale,
                        SpriteEffects.None, 0);

                    Game.Instance.spriteBatch.End();
                    break;
                }

                case EchoState.Playing:
                {
                    // Whole 30 ms steps of animation time, wrapped by the frame count: for
                    // example, 475 ms gives step 15, which wraps to frame 0 of 15.
                    int texNumber = (int)(animTime.TotalMilliseconds / animTicksPerFrame) % textureList.Count;

                    Texture2D texture = textureList[texNumber];

                    Vector2 centre = new Vector2(texture.Width / 2, texture.Height / 2);

                    Game.Instance.spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, null, null, null, null, Game.Instance.SpriteScale);
            
                    // With Immediate sorting, each sprite is drawn as it is submitted, so this
                    // device blend state applies to the draws that follow it.
                    Game.Instance.GraphicsDevice.BlendState = new BlendState { ColorSourceBlend = Blend.SourceAlpha, ColorDestinationBlend = Blend.InverseSourceAlpha, AlphaDestinationBlend = Blend.Zero, AlphaSourceBlend = Blend.One };

                    Game.Instance.spriteBatch.Draw(texture, this.pos,
                        null, Color.White, rot, centre, IMAGE_SCALE, 
                        SpriteEffects.None, 0);

                    // Drawn at the frame's position, rotation, origin and scale, so the hat turns
                    // with the sprite.
                    Game.Instance.spriteBatch.Draw(hatTexture, this.pos,
                        null, Color.White, rot, centre, IMAGE_SCALE,
                        SpriteEffects.None, 0);

                    for (int i = 0; i < numPredictionSteps; i++)
                    {
                        // In Hippy mode the two nearer trackers (0 and 3) get alpha 220 and the
                        // outer pair 150. Elsewhere alpha falls with distance, from 115 + 4 * 35 =
                        // 255 for tracker 0 down to 115 for tracker 4.
                        Color trackCol = Color.White;
                        //Full Hippy Minigame - we need our black spinner behind the ghost, hence this first colour
                        if (Game.Instance.GetMode() == GameMode.Hippy)
                        {
                            switch (i)
                            {
                                case 0:
                                case 3:
                                    trackCol.A = 220;
                                    break;
                                case 1: 
                                case 2:
                                    trackCol.A = 150;
                                    break;
                            }
                        }
                        else
                        {
                            trackCol.A = (byte)(115 + ((4 - i) * 35));
                        }

                        // In Hippy mode, Activate's offsets put tracker 4 a whole back-and-forth
                        // cycle from the echo, on the echo's own position, so it is not drawn.
                        if (Game.Instance.GetMode() != GameMode.Hippy || i != 4)
                        {
                            // The position is shifted by half the scaled texture size with a zero
                            // origin, which centres the tracker on its cursor.
                            Game.Instance.spriteBatch.Draw(predictionTexture, 
                                predictionTraversers[i].pos - new Vector2(predictionTexture.Width * Echo.IMAGE_SCALE / 2, 
                                predictionTexture.Height * Echo.IMAGE_SCALE / 2),
                                null, trackCol, 0, Vector2.Zero, Echo.IMAGE_SCALE,
                                SpriteEffects.None, 0);
                        }
                    }

                    Game.Instance.spriteBatch.End();

                    // A line from blue at the echo to the target player's colour; player indexes
                    // above 3 keep green.
                    if (Game.Instance.GetMode() == GameMode.Cooperative &&
                        Game.Instance.GetNumAlivePlayers() > 0)
                    {
                        int player = Game.Instance.GetClosestPlayer(this.pos);
                        Vector2 player_pos = Game.Instance.player[player].pos;
                        Color first = Color.Blue;
                        Color last = Color.Green;
                        switch (player)
                        {
                            case 0:
                                last = Color.Green;
                                break;
                            case 1:
                                last = Color.Yellow;
                                break;
                            case 2:
                                last = Color.Red;
                                break;
                            case 3:
                                last = Color.Purple;
                                break;
                        }

                        renderLine.Begin(PrimitiveType.LineList);
                        renderLine.AddVertex(this.pos, first);
                        renderLine.AddVertex(player_pos, last);
                        renderLine.End();
                    }

                    break;
                }
            }

        }

        /// <summary>
        /// In the Overworld, trails are drawn only on the CrashCourse level before tutorial stage
        /// 5. While recording, the fresh trail is drawn at fixed spacing. After activation, the
        /// fresh and normal trails cross-fade on m_fpAlpha, first fading the normal trail in, then
        /// the fresh trail out.
        /// </summary>
        public void DrawTrail()
        {
            if (Game.Instance.GetMode() == GameMode.Overworld)
            {
                if ((Progress.Instance.GetProgress().TutorialStage >= 5) ||
                    (Game.Instance.GetLevelName().CompareTo("CrashCourse") != 0))
                {
                    return;
                }
            }

            if (state != EchoState.Recording &&
                state != EchoState.Playing &&
                state != EchoState.Spawning)
            {
                return; //are they even relevant why would you want to draw them??
            }

            if (state == EchoState.Recording)
            {
                DrawTrailTex(freshTrailTexture, Color.White, true);
                return;
            }

            if (m_fadeUp)
            {
                m_fpAlpha = MathHelper.Clamp(m_fpAlpha + 0.02f, 0.0f, 1.0f);
                DrawTrailTex(freshTrailTexture, Color.White, false);
                DrawTrailTex(trailTexture, new Color(1.0f, 1.0f, 1.0f, m_fpAlpha), false);

                if (m_fpAlpha >= 1.0f)
                {
                    m_fadeUp = false;
                }
            }
            else
            {
                //if we're fadingdown
                if (!m_fadeUp && m_fpAlpha > 0.0f)
                {
                        m_fpAlpha = MathHelper.Clamp(m_fpAlpha - 0.02f, 0.0f, 1.0f);
                        DrawTrailTex(freshTrailTexture, new Color(1.0f, 1.0f, 1.0f, m_fpAlpha), false);
                        DrawTrailTex(trailTexture, Color.White, false);
                }
                else
                {
                    DrawTrailTex(trailTexture, Color.White, false);
                }
            }
        }

        /// <summary>
        /// Places footprints along the recorded distance. A normal trail spreads them evenly over
        /// the full distance less 10, with one per 50 units; a fresh trail uses 50 exactly.
        /// lastPlaced grows by whole steps, so footprints stay on that grid. At most one is drawn
        /// per snapshot.
        /// </summary>
        private void DrawTrailTex(Texture2D texture, Color colour, bool fresh)
        {
            if (snapshotList.Count > 0)
            {
                Vector2 centre = new Vector2(texture.Width / 2, texture.Height / 2);

                Game.Instance.spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, null, null, null, null, Game.Instance.SpriteScale);

                int numFootprints = (int)(snapshotList[snapshotList.Count - 1].travelled / 50.0f);

                // For example, with a final travelled of 260 there are 5 steps of 50, so snapshots
                // near 0, 50, 100, 150, 200 and 250 each get a footprint.
                float distBetweenPlacements = (snapshotList[snapshotList.Count - 1].travelled - 10) / numFootprints;

                if (fresh == true)
                    distBetweenPlacements = 50.0f;

                float lastPlaced = -distBetweenPlacements;

                for (int i = 0; i < snapshotList.Count; i++)
                {
                    if (snapshotList[i].travelled - lastPlaced >= distBetweenPlacements)
                    {
                        lastPlaced += distBetweenPlacements;
                        Game.Instance.spriteBatch.Draw(texture, snapshotList[i].pos,
                        null, colour, snapshotList[i].rot, centre, Echo.IMAGE_SCALE,
                        SpriteEffects.None, 0);
                    
                    }
                }
                Game.Instance.spriteBatch.End();
            }
        }

        public void ClearSnapshots()
        {
            snapshotList.Clear();
        }

        /// <summary>
        /// Appends one sample while recording. In the Overworld, recording happens only at tutorial
        /// stage 3. Samples that would not move the path time forward are dropped. When the echo
        /// has not moved, recorded time is removed from the path: all of it in Cooperative, and
        /// otherwise all but the difficulty's speed fraction.
        /// </summary>
        public void AddSnapshot(TimeSpan time, Vector2 pos, float rot, float travelled)
        {
            if (Game.Instance.GetMode() == GameMode.Overworld &&
               Progress.Instance.GetProgress().TutorialStage != 3)
            {
               return;
            }

            if (snapshotList.Count == 0)
            {
                // The first sample sets both base times, so its relative time is zero.
                startRecordTime = time;
                lastRecordTime = time;
            }
            else if (time - startRecordTime <= snapshotList[snapshotList.Count - 1].time)
            {
                return;
            }

            if (Game.Instance.GetMode() == GameMode.Cooperative)
            {
                if (snapshotList.Count > 0)
                {
                    Vector2 dist = pos - snapshotList[snapshotList.Count - 1].pos;

                    if (dist.LengthSquared() < 0.001f)
                    {
                        // In Cooperative, idle time is removed completely and no sample is stored,
                        // so the echo replays without the pause.
                        startRecordTime = startRecordTime + time - lastRecordTime;
                        lastRecordTime = time;
                        return;
                    }
                }
            }
            else
            {
                if (snapshotList.Count > 0)
                {
                    Vector2 dist = pos - snapshotList[snapshotList.Count - 1].pos;

                    //if the echo position after the predicted position is in the same place as the last snapshot, we're not gaining
                    //any time because our predictions are no longer valid.
                    if (dist.LengthSquared() < 0.001f)
                    {
                        // For example, at echo speed 0.3 a 1 s idle gap moves the base forward by
                        // 0.7 s, so the gap is stored as 0.3 s of path time. The sample is still
                        // stored.
                        startRecordTime += new TimeSpan((long)((time - lastRecordTime).Ticks *
                            (1.0f - echoSpeed[(int)Game.Instance.difficulty])));
                    }
                }
            }

            Snapshot snapshot = new Snapshot(time - startRecordTime, pos, rot, travelled);
            float lastKnownPath = TotalPathDist;

            if (snapshotList.Count > 0)
            {
                TotalPathDist += (pos - snapshotList[snapshotList.Count - 1].pos).Length();
            }

            // A footprint is added when the running distance crosses a multiple of 50, as from 48
            // to 53, and always for the first sample.
            if ((int)(lastKnownPath / 50.0f) != (int)(TotalPathDist / 50.0f)
                || snapshotList.Count == 0)
            {
                trail.AddFootprint(snapshot.rot, snapshot.pos);
            }

            snapshotList.Add(snapshot);

            lastRecordTime = time;
        }

        /// <summary>
        /// With one snapshot the cursor sits on it, and with none it keeps its last position.
        /// Otherwise the cursor time selects a fraction of the waypoint's segment for linear
        /// interpolation. For example, segment times of 0 and 200 ms, positions (0,0) and (20,0),
        /// and a time of 50 ms give 0.25 and (5,0). Rotation is taken from the segment's end
        /// without blending.
        /// </summary>
        private Vector2 CalcPos(ref SnapshotTraverser traverser)
        {
            if (snapshotList.Count == 1)
            {
                traverser.pos = snapshotList[0].pos;
                traverser.rot = snapshotList[0].rot;
            }
            else if (snapshotList.Count > 1)
            {
                int last_node = traverser.m_waypoint;
                int next_node = last_node + 1;

                TimeSpan firstTime = (snapshotList[0].time + traverser.time);
                TimeSpan intoSegment = firstTime - snapshotList[last_node].time;
                TimeSpan segmentTime = snapshotList[next_node].time - snapshotList[last_node].time;

                float percentageInto = (float)intoSegment.TotalMilliseconds / (float)segmentTime.TotalMilliseconds;

                traverser.pos = (snapshotList[last_node].pos * (1.0f - percentageInto)) +
                                (snapshotList[next_node].pos * percentageInto);

                traverser.rot = snapshotList[next_node].rot;

                return traverser.pos;
            }

            return traverser.pos;
        }

        /// <summary>
        /// Playback time scales indexed by the game difficulty cast to int, so the difficulty must
        /// map to 0, 1 or 2.
        /// </summary>
        private static float[] echoSpeed = { 0.3f, 0.5f, 0.7f };

        /// <summary>
        /// TimeSpan ticks are 100 ns, so these offsets are 0.1 s and 0.5 s of path time.
        /// </summary>
        private static TimeSpan predictionOffset = new TimeSpan(1000000);
        private static TimeSpan fullPredictionOffset = new TimeSpan(5000000);

        /// <summary>
        /// An echo with fewer than two snapshots has no segment to play, so it dies at once.
        /// Otherwise it starts spawning, and the fade starts from alpha 0.
        /// </summary>
        public void Activate(TimeSpan now)
        {
            if (snapshotList.Count <= 1)
            {
                state = EchoState.Dead;
                return;
            }
            else
            {
                state = EchoState.Spawning;
                m_fpAlpha = 0.0f;
                m_fadeState = FadeState.FadeUp;
            }

            spawnTimer = SPAWN_TIME;

            float timeScale = echoSpeed[(int)Game.Instance.difficulty];

            mainTraverser = new SnapshotTraverser(TimeSpan.Zero, timeScale, true, false, this);
            TimeSpan predictions = TimeSpan.Zero;

            // Trackers sit 0.1 s to 0.5 s of path time ahead. In Cooperative and Hippy, after
            // tracker 1 the offset jumps by two path lengths minus 0.5 s. Because back-and-forth
            // playback repeats every two path lengths, trackers 2, 3 and 4 end up 0.2 s and 0.1 s
            // behind the echo and on the echo itself. For a 3 s path, tracker 2's offset is 5.8 s.
            for (int i = 0; i < numPredictionSteps; i++)
            {
                predictions += predictionOffset;
                predictionTraversers[i] = new SnapshotTraverser(predictions, timeScale, true, false, this);

                if (Game.Instance.GetMode() == GameMode.Cooperative || Game.Instance.GetMode() == GameMode.Hippy)
                {
                    if (i == 1)
                    {
                        predictions += snapshotList[snapshotList.Count - 1].time;
                        predictions += snapshotList[snapshotList.Count - 1].time;
                        predictions -= fullPredictionOffset;
                    }
                }
            }

            if (Game.Instance.GetMode() != GameMode.ShadowStalker)
            {
                MakeReversable();
            }
            m_fadeUp = true;
        }

        /// <summary>
        /// Sets the flag on the main cursor and every tracker; these are created in Activate, so
        /// this must run after it.
        /// </summary>
        public void MakeReversable()
        {
            mainTraverser.reversable = true;
            for (int i = 0; i < numPredictionSteps; i++)
            {
                predictionTraversers[i].reversable = true;
            }
        }

        /// <summary>
        /// Any echo not already dead explodes and dies, which also uncommits its trail.
        /// </summary>
        public void OnGameOver()
        {
            if (state != EchoState.Dead)
            {
                ParticleEmitter e = Game.Instance.Particles.AddEmitter("Explosion");
                e.SetPos(new Vector3(-pos, 10.0f));
                state = EchoState.Dead;
            }
        }

        public void TriggerPuff()
        {
            ParticleEmitter e = Game.Instance.Particles.AddEmitter("MiniExplosion");
            e.SetPos(new Vector3(-pos, 10.0f));
        }

        public Vector2 GetInitialPos()
        {
            return snapshotList[0].pos;
        }

        public int GetNumSnapshots()
        {
            return snapshotList.Count;
        }

        public bool IsActive()
        {
            return state == EchoState.Playing;
        }

        public EchoState GetState()
        {
            return state;
        }

        /// <summary>
        /// Only a Playing echo can be killed this way; in every other state the call does nothing.
        /// </summary>
        public void Kill()
        {
            if (state != EchoState.Playing)
                return;

            ParticleEmitter e = Game.Instance.Particles.AddEmitter("Splash");
            e.SetPos(new Vector3(-pos, 10.0f));
            state = EchoState.Dead;
        }

        public TimeSpan GetPathTime()
        {
            // Path length in path time; the first snapshot's time is zero, so this is the last
            // snapshot's time.
            return snapshotList[snapshotList.Count - 1].time - snapshotList[0].time;
        }

        /// <summary>
        /// Indexes past either end are clamped to the first or last snapshot, which lets GetNewWP
        /// read i + 1 on the final index.
        /// </summary>
        public TimeSpan PathGetTime(int way)
        {
            if (way >= GetPathCount())
                return snapshotList[GetPathCount() - 1].time;
            if (way < 0)
                return snapshotList[0].time;
            return snapshotList[way].time;
        }

        public int GetPathCount()
        {
            return snapshotList.Count;
        }

        /// <summary>
        /// A spawning echo dies at once with a juice burst, and the Playing check then returns. A
        /// Playing echo becomes Poisoned and remembers the ring. Any other state ignores the ring.
        /// </summary>
        public void PoisonedBy(PulseRing ring)
        {
            if (state == EchoState.Spawning)
            {
                state = EchoState.Dead;
                ParticleEmitter e = Game.Instance.Particles.AddEmitter("EchoJuice");
                e.SetPos(new Vector3(-pos, 10.0f));
            }

            if (state != EchoState.Playing)
                return;

            poisonFromRing = ring;

            state = EchoState.Poisoned;
        }
    }
}
