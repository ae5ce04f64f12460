/*
 * Records position and rotation snapshots keyed by elapsed level time, writes them to a binary
 * file as tick deltas, and reads a saved file back as the fastest replay. AddSnapshot records only
 * in Normal mode. StartReplay picks either the loaded data or the current recording as the
 * playback source, and GetSnapshot looks up entries in it. LoadReplay creates the file container,
 * so it must run before SaveReplay and before StartReplay(true).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Microsoft.Xna.Framework;
using Ixrero.IO;

namespace Echoes
{
    public class ReplayManager
    {
        public struct Snapshot
        {
            public Vector2 pos;
            public float rot;

            public Snapshot( Vector2 position, float rotation )
            {
                pos = position;
                rot = rotation;
            }
        }

        /// <summary>
        /// m_fastestData is filled only by LoadReplay and m_replayData only by AddSnapshot.
        /// m_playData points at one of them during playback and is null otherwise, which is what
        /// IsReplaying tests.
        /// </summary>
        Dictionary<TimeSpan, Snapshot> m_fastestData;
        Dictionary<TimeSpan, Snapshot> m_replayData;
        Dictionary<TimeSpan, Snapshot> m_playData;

        FileContainer m_filecontainer = null;
        
        bool m_fastestPlay;

        private static bool IsValidReplayMode( GameMode mode )
        {
            return mode == GameMode.Normal;
        }

        public bool IsReplaying
        {
            get
            {
                return m_playData != null;
            }
        }

        public bool IsReplayingFastest
        {
            get
            {
                return m_fastestPlay && IsReplaying;
            }
        }

        public void AddSnapshot( Snapshot snapShot, TimeSpan totalLevelTime )
        {
            if( IsValidReplayMode( Game.Instance.GetMode() ))
            {
                if( m_replayData == null )
                    m_replayData = new Dictionary<TimeSpan, Snapshot>();
                // A second snapshot at the same level time throws, because Dictionary.Add rejects
                // duplicate keys.
                m_replayData.Add( totalLevelTime, snapShot );
            }
        }

        public void ClearSnapshots()
        {
            // don't clear replay data when restarting the replay, only when going back to the menu
            if( Game.Instance.GetState() == GameState.Replay )
                return;

            m_replayData = null;
            m_playData = null;
        }

        /// <summary>
        /// Call only while IsReplaying; with m_playData null the foreach throws.
        /// </summary>
        public Snapshot GetSnapshot( TimeSpan totalLevelTime )
        {
            Snapshot snapshot = new Snapshot();
            // This walks entries in enumeration order and stops at the first key after
            // totalLevelTime. With keys added in time order, such as 0, 16 and 33 ms, a request at
            // 20 ms returns the 16 ms snapshot, and a request before the first key returns a
            // default snapshot.
            foreach( KeyValuePair<TimeSpan, Snapshot> pair in m_playData )
            {
                if( pair.Key > totalLevelTime )
                    break;
                snapshot = pair.Value;
            }
            return snapshot;
        }

        public void StartReplay( bool fastest )
        {
            m_fastestPlay = fastest;
            // Passing false plays back the run just recorded, not the saved file.
            m_playData = fastest ? m_fastestData : m_replayData;
        }

        public void SaveReplay()
        {
            Stream stream = m_filecontainer.OpenFile( FILENAME, FileMode.Create );
            BinaryWriter bw = new BinaryWriter( stream );

            long previous = 0;

            // saving out the total snapshot count first, as a performance enhancement when loading the replay
            bw.Write( m_replayData.Count );

            foreach( KeyValuePair<TimeSpan, Snapshot> pair in m_replayData )
            {
                // Deltas are stored in 100-nanosecond ticks as an int, so one gap may span at most
                // about 214 seconds. For example, keys at 0.500 s and 0.516 s give a delta of
                // 160000.
                int delta = (int) ( pair.Key.Ticks - previous );
                bw.Write( delta );
                bw.Write( pair.Value.pos.X );
                bw.Write( pair.Value.pos.Y );
                bw.Write( pair.Value.rot );
                previous = pair.Key.Ticks;
            }

            m_filecontainer.Save( true, true, false );
        }

        public bool LoadReplay()
        {
            // Each mode and level pair gets its own container, holding a single entry named
            // FILENAME.
            m_filecontainer = new FileContainer( Path.Combine( "HighScores/ReplayData_", Game.Instance.GetMode().ToString() + "_" + Game.Instance.GetLevelName() + ".bin" ));
            if (m_filecontainer.Load( false, false ).Result == IOResult.Succeeded && m_filecontainer.FileExists(FILENAME))
            {
                Stream stream = m_filecontainer.OpenFile(FILENAME, FileMode.Open);
                BinaryReader br = new BinaryReader(stream);
                TimeSpan totalTime = TimeSpan.Zero;

                // The count written first lets the dictionary be presized and tells the loop when
                // to stop.
                int totalSnapshots = br.ReadInt32();

                m_fastestData = new Dictionary<TimeSpan, Snapshot>( totalSnapshots );

                while( m_fastestData.Count < totalSnapshots )
                {
                    Snapshot snapShot = new Snapshot();

                    // Fields are read in the order SaveReplay writes them (delta, X, Y, rotation).
                    // Summing the deltas rebuilds the absolute level times.
                    totalTime = totalTime + new TimeSpan( br.ReadInt32() );
                    snapShot.pos.X = br.ReadSingle();
                    snapShot.pos.Y = br.ReadSingle();
                    snapShot.rot = br.ReadSingle();
                    m_fastestData.Add( totalTime, snapShot );
                }
				return true;
            }
			return false;
        }

        private const string FILENAME = "file";
    }

}
