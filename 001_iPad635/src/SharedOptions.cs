/*
 * Stores the TV screen offset and scale as one record through a generic tracker that persists to
 * an XML path. SharedOptionsRecord supplies the key and group identifiers the tracker asks for.
 * SharedOptions is a lazily created singleton that submits records, reads back the first record of
 * the SharedOptions group and saves. When nothing is stored, callers get a fresh record with
 * default values.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Server;

namespace Echoes
{
    //--------------------------------------------------------------------------------
    //
    //	Shared Options Retrieval Mechanism
    //
    //--------------------------------------------------------------------------------
    public abstract class XBaseScoreRecord : IComparable
    {
        /// <summary>
        /// Each record type must supply an ordering plus key and group identifiers.
        /// </summary>
        public abstract int CompareTo( object other );
        public abstract string GetKeyIdentifier();
        public abstract string GetGroupIdentifier();
    }

    public class SharedOptionsRecord : XBaseScoreRecord
    {
        protected Vector2 m_tvScreenOffset;
        protected float m_tvScreenScale;

        public SharedOptionsRecord()
        {
            m_tvScreenOffset = new Vector2(0.0f, 0.0f);
            // These defaults, zero offset and 0.77 scale, are what GetSharedOptions returns when
            // nothing is stored.
            m_tvScreenScale = 0.77f;
        }

        public override int CompareTo( object other )
        {
            // This returns 1 for any argument, so no record ever compares equal to or less than
            // another.
            return 1;
        }

        public Vector2 TVScreenOffset
        {
            get
            {
                return m_tvScreenOffset;
            }
            set
            {
                m_tvScreenOffset = value;
            }
        }

        public float TVScreenScale
        {
            get
            {
                return m_tvScreenScale;
            }
            set
            {
                m_tvScreenScale = value;
            }
        }

        public override string GetKeyIdentifier()
        {
            // Every options record shares this constant key.
            return "Key";
        }

        public override string GetGroupIdentifier()
        {
            // This must match the group name GetSharedOptions passes to GetScores, or stored
            // options won't be found.
            return "SharedOptions";
        }
    }

    public class SharedOptions
    {
        private XBoxScoreTracker<SharedOptionsRecord> m_sharedOptionsTracker;

        private static SharedOptions instance;
        public static SharedOptions Instance
        {
            get
            {
                // The instance and its tracker are created on first access.
                if( instance == null )
                    instance = new SharedOptions();
                return instance;
            }
        }

        private SharedOptions()
        {
            m_sharedOptionsTracker = new XBoxScoreTracker<SharedOptionsRecord>("HighScores/SharedOptions.xml", 1, true);
        }

        public void SubmitSharedOptions( SharedOptionsRecord record )
        {
            m_sharedOptionsTracker.SubmitScore( record );
        }

        public SharedOptionsRecord GetSharedOptions()
        {
            List<SharedOptionsRecord> records = m_sharedOptionsTracker.GetScores( true, "SharedOptions" );
            // A null or empty result yields a defaults record; otherwise the first record is
            // returned.
            if( records == null || records.Count == 0 )
                return new SharedOptionsRecord();
            else
                return records[0];
        }

        public void SaveData()
        {
            m_sharedOptionsTracker.SaveData();
        }
    }
}
