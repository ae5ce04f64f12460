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
        public readonly Game Game;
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
            Game = Game.Instance;
            Frames(90);
            Press(Keys.Space);
            for (int i = 0; i < 600 && Game.GetState() != GameState.Playing; i++)
            {
                Game.RunOneFrame();
            }
            StartState = Game.GetState();
            StartLevel = Game.GetLevelName();
            StartTVScreenScale = Game.TVScreenScale;
            StartPlayerSignedIn = Game.IsControllerSignedIn(Game.primaryPlayer);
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
            SetKeys(keys);
            Game.RunOneFrame();
            SetKeys();
            Game.RunOneFrame();
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
