using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Server;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Echoes.Tests
{
    /// <summary>
    /// The one Game of the test run, started as Program.Main starts it (over a storage folder of its own, whose
    /// shared options are seeded), and driven by frames and by keys pressed on MonoGame's keyboard.
    /// </summary>
    public class GameFixture
    {
        /// <summary>
        /// Echo's position is private; MeetEcho reads it through this field.
        /// </summary>
        static readonly FieldInfo EchoPos = typeof(Echo).GetField("pos", BindingFlags.NonPublic | BindingFlags.Instance);
        public Game Game { get; private set; }
        public readonly GameState StartState;
        public readonly string StartLevel;
        public readonly float StartTVScreenScale;
        public readonly bool StartPlayerSignedIn;

        public GameFixture()
        {
            // A folder of its own for each run, so no saves of an earlier run are read.
            string storage = Path.Combine(Path.GetTempPath(), "echoes-tests-" + Guid.NewGuid());
            // Set before the game starts; the seeded path below is this folder, then the game
            // name, then the container path.
            Environment.SetEnvironmentVariable("STORAGE_DEVICE_FOLDER", storage);
            Ixrero.IxreroGame.GameName = "Echoes";
            // Seeding a 0.9 scale lets StartTVScreenScale show whether the saved value was read at
            // start.
            SeedSharedOptions(Path.Combine(storage, "Echoes", "containers", "HighScores", "SharedOptions.xml"), 0.9f);

            // Relative paths resolve against the test build's output folder, whichever folder the
            // runner started in.
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            Start();
            // Kept so tests can compare with, or put back, what the game started with.
            StartState = Game.GetState();
            StartLevel = Game.GetLevelName();
            StartTVScreenScale = Game.TVScreenScale;
            StartPlayerSignedIn = Game.IsControllerSignedIn(Game.primaryPlayer);
        }

        /// <summary>Starts the game as Program.Main does, and presses Ok on the splash until the first map plays.</summary>
        void Start()
        {
            Game = Game.Instance;
            Frames(90);
            Press(Keys.Space);
            // At most 600 frames for the first map to start playing after Ok.
            for (int i = 0; i < 600 && Game.GetState() != GameState.Playing; i++)
            {
                Game.RunOneFrame();
            }
        }

        /// <summary>Starts a new Game on the same storage folder, as the program's next run would: the game and its stores,
        /// which the process keeps in static fields, are made anew and read what the last run saved.</summary>
        public void Restart()
        {
            foreach (Type type in new[] { typeof(Game), typeof(Progress), typeof(Achievements), typeof(HighScores), typeof(SharedOptions), typeof(MultiplayerStats) })
            {
                // Clearing each instance field lets the next Start make these objects anew,
                // reading what the last run saved.
                type.GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            }
            foreach (string signInEvent in new[] { "SignedIn", "SignedOut" })
            {
                // Clearing the events drops the old game's handlers, so only the new game hears
                // sign-ins and sign-outs.
                typeof(SignedInGamer).GetField(signInEvent, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            }
            Start();
        }

        /// <summary>A container of the storage device as FileContainer writes it, holding one shared options record.</summary>
        static void SeedSharedOptions(string path, float tvScreenScale)
        {
            var data = new XBoxScoreTracker<SharedOptionsRecord>.ScoreData();
            data.m_groups.Add(new XBoxScoreTracker<SharedOptionsRecord>.ScoreData.ScoreGroup("SharedOptions"));
            data.m_groups[0].m_records.Add(new SharedOptionsRecord { TVScreenScale = tvScreenScale });
            var xml = new MemoryStream();
            new XmlSerializer(data.GetType()).Serialize(xml, data);

            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                // Layout: a bool, the file count, then each file's name, length as an Int32 and
                // bytes; the name "file" is the one the stores open.
                writer.Write(false);
                writer.Write(1);
                writer.Write("file");
                writer.Write((int)xml.Length);
                writer.Write(xml.ToArray());
            }
        }

        public void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Game.RunOneFrame();
            }
        }

        /// <summary>Runs frames until done, or until the given frames have run; tells whether it is done.</summary>
        public bool Until(Func<bool> done, int frames)
        {
            // done is checked before each frame and once more after the last, so the last frame
            // counts.
            for (int i = 0; i < frames && !done(); i++)
            {
                Game.RunOneFrame();
            }
            return done();
        }

        /// <summary>Steps off into the middle of the map, then onto the zone, as walking there would.</summary>
        public void StepOn(Predicate<Level.ZoneMarker> zone)
        {
            Game.player[0].pos = new Vector2(400, 300);
            Frames(1);
            // Standing elsewhere for a frame first makes stepping on the zone a new arrival.
            Game.player[0].pos = Game.level.zoneMarkers.Find(zone).Position;
            Frames(2);
        }

        /// <summary>Walks onto the next crystal that has appeared (until it is collected, or until done).</summary>
        public void Collect(Func<bool> done = null)
        {
            int collected = Game.GetTotalCrystalsCollected();
            // The first crystal not yet collected whose spawn score has been reached, that is one
            // that has appeared.
            Crystal crystal = Game.crystalList.Find(c => !c.IsCollected() && c.GetScoreToSpawn() <= Game.GetCrystalsCollected());
            Assert.True(Until(() =>
            {
                Vector2 way = crystal.GetPos() - Game.player[0].pos;
                // At most 10 a frame toward the crystal: 25 away takes steps of 10, 10, then 5.
                Game.player[0].pos += way.Length() > 10 ? Vector2.Normalize(way) * 10 : way;
                return done != null ? done() : Game.GetTotalCrystalsCollected() > collected;
            }, 120));
        }

        /// <summary>Stands where an echo is, until it runs into the player.</summary>
        public void MeetEcho(int echoNum = -1, int playerNum = 0)
        {
            // -1 picks the last echo of the list.
            Echo echo = Game.echoList[echoNum < 0 ? Game.echoList.Count - 1 : echoNum];
            Assert.True(Until(() =>
            {
                // Set every frame, as the echo keeps moving; up to 600 frames for it to reach the
                // player and die.
                Game.player[playerNum].pos = (Vector2)EchoPos.GetValue(echo);
                return echo.GetState() == EchoState.Dead;
            }, 600));
        }

        public static void SetKeys(params Keys[] keys)
        {
            // MonoGame's keyboard state is set through its non-public SetKeys.
            typeof(Keyboard).GetMethod("SetKeys", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new List<Keys>(keys) });
        }

        /// <summary>Holds the keys down for a frame, then lets them go for a frame.</summary>
        public void Press(params Keys[] keys)
        {
            Hold(1, keys);
        }

        /// <summary>Holds the keys down for the given frames, then lets them go for a frame.</summary>
        public void Hold(int frames, params Keys[] keys)
        {
            SetKeys(keys);
            Frames(frames);
            // The frame with the keys up lets the next hold be a new press.
            SetKeys();
            Game.RunOneFrame();
        }
    }

    /// <summary>
    /// Every test of the collection shares this one fixture and game; tests are not run in
    /// parallel, since the game and its stores are static.
    /// </summary>
    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
