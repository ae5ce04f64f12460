using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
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
        public Game Game { get; private set; }
        public readonly GameState StartState;
        public readonly string StartLevel;
        public readonly float StartTVScreenScale;
        public readonly bool StartPlayerSignedIn;

        public GameFixture()
        {
            string storage = Path.Combine(Path.GetTempPath(), "echoes-tests-" + Guid.NewGuid());
            Environment.SetEnvironmentVariable("STORAGE_DEVICE_FOLDER", storage);
            Ixrero.IxreroGame.GameName = "Echoes";
            SeedSharedOptions(Path.Combine(storage, "Echoes", "containers", "HighScores", "SharedOptions.xml"), 0.9f);

            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            Start();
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
                type.GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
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

        static void SetKeys(params Keys[] keys)
        {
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
            SetKeys();
            Game.RunOneFrame();
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
