/*
 * A score record for one achievement, holding its type, its previous rank and its current rank.
 * Every record reports the fixed group "Achievements" and uses its type as the key. CompareTo
 * orders records by rank, and old rank breaks ties.
 */
using System;
using Ixrero;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Echoes
{
    public class AchievementRecord : XBaseScoreRecord
    {
        protected int m_type;
        protected int m_oldRank;
        protected int m_rank;

        public AchievementRecord()
        {
            m_type = 0;
            m_oldRank = 0;
            m_rank = 0;
        }

        public AchievementRecord(int type, int oldRank, int rank)
        {
            m_type = type;
            m_oldRank = oldRank;
            m_rank = rank;
        }

        public int Type
        {
            get { return m_type; }
            set { m_type = value; }
        }
        
        public int Rank
        {
            get { return m_rank; }
            set { m_rank = value; }
        }

        public int OldRank
        {
            get { return m_oldRank; }
            set { m_oldRank = value; }
        }

        public override int CompareTo(object other)
        {
            AchievementRecord otherScore = other as AchievementRecord;

            // Current rank decides first, and old rank only separates equal ranks. For example,
            // rank 2 with old rank 1 against rank 2 with old rank 0 returns 1, equal pairs return
            // 0, and every other case returns -1.
            if (this.m_rank > otherScore.m_rank)
                return 1;
            else if (this.m_rank == otherScore.m_rank && this.m_oldRank > otherScore.m_oldRank)
                return 1;
            else if (this.m_rank == otherScore.m_rank && this.m_oldRank == otherScore.m_oldRank)
                return 0;

            return -1;
        }

        public override string GetKeyIdentifier()
        {
            // The key is the type number written as decimal text, so type 3 gives "3".
            return m_type.ToString();
        }

        public override string GetGroupIdentifier()
        {
            return "Achievements";
        }
    }
}
