/*
 * Keeps the player's trophy ranks and supplies the art and text the game uses to show them.
 * LoadContent must run first: it fills the static texture tables that the static getters index by
 * the integer value of an AchievementType or AchievementRank. The single instance, created on
 * first use, stores one record per trophy type in m_achievementTracker. Each record holds the
 * current rank and the previous one. AddAchievement only raises a rank and leaves the two values
 * different. AddAchievementSeen makes them equal again, and GetAchievementSeen reports whether
 * they match. GetInfo builds the goal text for the next rank, using live stats from Progress.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Server;
using Microsoft.Xna.Framework.Graphics;

namespace Echoes
{
    public class Achievements
    {
        /// <summary>
        /// Holds the display name, scale and five textures for one trophy type. GetTypeTexture
        /// chooses between the textures: ETexture for None, BTexture for Bronze, STexture for
        /// Silver, GTexture for Gold and JTexture for JewelEncrusted.
        /// </summary>
        private class AchievementContent
        {
            public readonly Texture2D ETexture;
            public readonly Texture2D BTexture;
            public readonly Texture2D STexture;
            public readonly Texture2D GTexture;
            public readonly Texture2D JTexture;
            public readonly string name;
            public readonly float scale;

            /// <summary>
            /// Loads all five textures right away through the game's content manager, so
            /// Game.Instance and its Content must already exist. A missing asset name makes the
            /// load throw, and the whole LoadContent call stops at that point.
            /// </summary>
            public AchievementContent(string TypeName, float TypeScale, string ETypeTextureFileName, string BTypeTextureFileName, string STypeTextureFileName, string GTypeTextureFileName, string JTypeTextureFileName)
            {
                name            = TypeName;
                scale           = TypeScale;

                ETexture        = Game.Instance.Content.Load<Texture2D>(ETypeTextureFileName);
                BTexture        = Game.Instance.Content.Load<Texture2D>(BTypeTextureFileName);
                STexture        = Game.Instance.Content.Load<Texture2D>(STypeTextureFileName);
                GTexture        = Game.Instance.Content.Load<Texture2D>(GTypeTextureFileName);
                JTexture        = Game.Instance.Content.Load<Texture2D>(JTypeTextureFileName);
            }

        }

        /// <summary>
        /// Stores the per-instance achievement records. Every read and write in this class goes
        /// through it, and it is bound to the file path that the constructor chooses.
        /// </summary>
        private XBoxScoreTracker<AchievementRecord> m_achievementTracker;

        /// <summary>
        /// Static and shared by every caller. It is null until LoadContent runs, so GetTypeTexture,
        /// GetTypeScale and GetTypeName throw if they are called earlier.
        /// </summary>
        private static AchievementContent[] content;
        /// <summary>
        /// Rank icons in load order. GetRankTexture indexes this list by rank value, so the Add
        /// calls in LoadContent must follow the order of AchievementRank's values.
        /// </summary>
        private static List<Texture2D> rankTextures;

        private static Achievements instance;

        /// <summary>
        /// Creates the instance lazily on first access. The tracker file path is therefore fixed to
        /// whatever player 0's name is at that moment. Later name changes do not move it unless a
        /// new instance is built.
        /// </summary>
        public static Achievements Instance
        {
            get
            {
                if (instance == null)
                    instance = new Achievements();

                return instance;
            }
        }

        private Achievements()
        {
            // Gives each player name its own folder. For a player named Sam the path becomes
            // "Players/Sam/Achievements.xml".
            string fileName = "Players/" + Game.Instance.GetPlayerName(0) + "/Achievements.xml";
            m_achievementTracker = new XBoxScoreTracker<AchievementRecord>(fileName, 10, true);
        }

        public static void LoadContent()
        {
            // The array is sized by NUM_TROPHIES, but the entries are filled by fixed position 0
            // to 9. Each position must match the integer value of the AchievementType it
            // describes, because every getter indexes with (int)type.
            content = new AchievementContent[(int)AchievementType.NUM_TROPHIES];

            content[0] = new AchievementContent("Cool Cat",       1f, "Textures\\E_Coolcat", "Textures\\B_Coolcat", "Textures\\S_Coolcat", "Textures\\G_Coolcat", "Textures\\J_Coolcat");
            content[1] = new AchievementContent("Speed Demon",    1f, "Textures\\E_Speeddemon", "Textures\\B_Speeddemon", "Textures\\S_Speeddemon", "Textures\\G_Speeddemon", "Textures\\J_Speeddemon");
            content[2] = new AchievementContent("Dare Devil",     1f, "Textures\\E_Daredevil", "Textures\\B_Daredevil", "Textures\\S_Daredevil", "Textures\\G_Daredevil", "Textures\\J_Daredevil");
            content[3] = new AchievementContent("Treasure Seeker",1f, "Textures\\E_Secretcredits", "Textures\\B_Secretcredits", "Textures\\S_Secretcredits", "Textures\\G_Secretcredits", "Textures\\J_Secretcredits");
            content[4] = new AchievementContent("Echo Centurion", 1f, "Textures\\E_Echocenturim", "Textures\\B_Echocenturim", "Textures\\S_Echocenturim", "Textures\\G_Echocenturim", "Textures\\J_Echocenturim");
            content[5] = new AchievementContent("Ghost Hunter",   1f, "Textures\\E_Ghosthunter", "Textures\\B_Ghosthunter", "Textures\\S_Ghosthunter", "Textures\\G_Ghosthunter", "Textures\\J_Ghosthunter");            
            content[6] = new AchievementContent("Pulse King",     1f, "Textures\\E_Pulseking", "Textures\\B_Pulseking", "Textures\\S_Pulseking", "Textures\\G_Pulseking", "Textures\\J_Pulseking");
            content[7] = new AchievementContent("Jackpot Wizard", 1f, "Textures\\E_Jackpot", "Textures\\B_Jackpot", "Textures\\S_Jackpot", "Textures\\G_Jackpot", "Textures\\J_Jackpot");
            content[8] = new AchievementContent("Veteran",        1f, "Textures\\E_Veterean", "Textures\\B_Veterean", "Textures\\S_Veterean", "Textures\\G_Veterean", "Textures\\J_Veterean");
            content[9] = new AchievementContent("Champion",       1f, "Textures\\E_Champion", "Textures\\B_Champion", "Textures\\S_Champion", "Textures\\G_Champion", "Textures\\J_Champion");

            // Rebuilds the list on each call rather than appending to an old one, so calling
            // LoadContent twice does not leave duplicate entries.
            rankTextures = new List<Texture2D>();
            rankTextures.Add(Game.Instance.Content.Load<Texture2D>("Textures\\EchoTrophy"));
            rankTextures.Add(Game.Instance.Content.Load<Texture2D>("Textures\\BronzeTrophy"));
            rankTextures.Add(Game.Instance.Content.Load<Texture2D>("Textures\\SilverTrophy"));
            rankTextures.Add(Game.Instance.Content.Load<Texture2D>("Textures\\GoldTrophy"));
            rankTextures.Add(Game.Instance.Content.Load<Texture2D>("Textures\\JewellTrophy"));
        }

        public static void UnloadContent()
        {
        }

        public static Texture2D GetTypeTexture(AchievementRank rank, AchievementType type)
        {
            // Indexes by the enum's integer value with no bounds check. A type at or beyond the
            // array length throws, and an unassigned slot gives a null c.
            AchievementContent c = content[(int)type];

            switch(rank)
            {
                case AchievementRank.None:
                           return c.ETexture;
                case AchievementRank.Bronze:
                           return c.BTexture;
                case AchievementRank.Silver:
                           return c.STexture;
                case AchievementRank.Gold:
                           return c.GTexture;
                case AchievementRank.JewelEncrusted:
                           return c.JTexture;
            }

            // Reached only for a rank value outside the five named cases. Callers then receive
            // null rather than a texture.
            return null;
        }

        public static Texture2D GetRankTexture(AchievementRank rank)
        {
            // A rank whose integer value is outside the list's range throws
            // ArgumentOutOfRangeException.
            return rankTextures[(int)rank];
        }

        public static float GetTypeScale(AchievementType type)
        {
            return content[(int)type].scale;
        }

        public static string GetTypeName(AchievementType type)
        {
            return content[(int)type].name;
        }

        /// <summary>
        /// Returns a fixed offset per rank that grows more negative as the rank rises. None and
        /// Bronze share -6. Silver gives -14, Gold -22 and JewelEncrusted -38. Any other value
        /// falls through to 0.
        /// </summary>
        public static float GetRankOffset(AchievementRank rank)
        { 
            switch(rank)
            {
                case AchievementRank.None:
                case AchievementRank.Bronze:
                return -6f;

                case AchievementRank.Silver:
                return -14f;

                case AchievementRank.Gold:
                return -22f;

                case AchievementRank.JewelEncrusted:
                return -38f;
            }
            return 0;
        }

        /// <summary>
        /// Only raises a rank, because the enum comparison uses underlying values. For example,
        /// with Bronze stored, a call for Gold submits (type, Bronze, Gold) and shows the pop-up. A
        /// second call for Gold, or one for Silver, does nothing.
        /// </summary>
        public void AddAchievement(AchievementType type, AchievementRank rank)
        {
            AchievementRank old = GetAchievement(type);
            if (old < rank)
            {
                // The record keeps the previous rank as OldRank next to the new Rank. While the
                // two differ, GetAchievementSeen returns false for this type.
                m_achievementTracker.SubmitScore(new AchievementRecord((int)type, (int)old, (int)rank));
                // The pop-up fires only when the rank actually went up, so repeated reports of the
                // same rank stay silent.
                Game.Instance.TriggerAchievementPopUp(type, rank);
            }
        }

        /// <summary>
        /// Marks the current rank as acknowledged by writing a record whose OldRank equals its
        /// Rank. If rank is not the stored rank, nothing is written, so a stale call cannot change
        /// the stored rank.
        /// </summary>
        public void AddAchievementSeen(AchievementType type, AchievementRank rank)
        {
            AchievementRank old = GetAchievement(type);
            if (old == rank)
            {
                m_achievementTracker.SubmitScore(new AchievementRecord((int)type, (int)rank, (int)rank));
            }
        }

        /// <summary>
        /// Skips the old &lt; rank check that AddAchievement makes and does not trigger a pop-up.
        /// OldRank is set equal to Rank, so GetAchievementSeen treats the written rank as already
        /// seen.
        /// </summary>
        public void ForceAddAchievement(AchievementType type, AchievementRank rank)
        {
            m_achievementTracker.ForceSubmitScore(new AchievementRecord((int)type, (int)rank, (int)rank));
        }
        
        /// <summary>
        /// Finds the first record whose Type matches. Types with no record, and a null list, both
        /// read as None. That makes None the starting point for AddAchievement's comparison.
        /// </summary>
        public AchievementRank GetAchievement(AchievementType type)
        {
            // GetOldAchievement and GetAchievementSeen make this same GetScores call and the same
            // linear scan. They differ only in which field of the matched record they read.
            List<AchievementRecord> recordList = m_achievementTracker.GetScores(true, "Achievements");

            if(recordList == null)
            {
                return AchievementRank.None;
            }

            for (int i = 0; i < recordList.Count; ++i)
            {
                if (recordList[i].Type == (int)type)
                {
                    return (AchievementRank)recordList[i].Rank;
                }
            }

            return AchievementRank.None;
        }

        /// <summary>
        /// Returns the rank held before the latest raise. GetAchievement's example leaves Bronze
        /// here after an upgrade to Gold, until AddAchievementSeen makes the two values equal.
        /// </summary>
        public AchievementRank GetOldAchievement(AchievementType type)
        {
            List<AchievementRecord> recordList = m_achievementTracker.GetScores(true, "Achievements");

            if (recordList == null)
            {
                return AchievementRank.None;
            }

            for (int i = 0; i < recordList.Count; ++i)
            {
                if (recordList[i].Type == (int)type)
                {
                    return (AchievementRank)recordList[i].OldRank;
                }
            }

            return AchievementRank.None;
        }

        /// <summary>
        /// Returns true when there is nothing to flag: a null list, no record for the type, or a
        /// record whose OldRank equals its Rank. It is false only between an AddAchievement raise
        /// and the matching AddAchievementSeen.
        /// </summary>
        public bool GetAchievementSeen(AchievementType type)
        {
            List<AchievementRecord> recordList = m_achievementTracker.GetScores(true, "Achievements");

            if (recordList == null)
            {
                return true;
            }

            for (int i = 0; i < recordList.Count; ++i)
            {
                if (recordList[i].Type == (int)type)
                {
                    return recordList[i].OldRank == recordList[i].Rank;
                }
            }

            return true;
        }

        /// <summary>
        /// The rank passed in is the one the player already holds; each helper describes the goal
        /// for the next rank. Any type not listed in this switch returns an empty string.
        /// </summary>
        public string GetInfo(AchievementType type, AchievementRank rank)
        {
            string ainfo = "";
            switch (type)
            {
                case AchievementType.CoolCat:
                    ainfo = GetCoolCatInfo(rank);
                    break;
                case AchievementType.SpeedDemon:
                    ainfo = GetSpeedDemonInfo(rank);
                    break;
                case AchievementType.DareDevil:
                    ainfo = GetDareDevilInfo(rank);
                    break;
                case AchievementType.TreasureSeeker:
                    ainfo = GetTreasureSeekerInfo(rank);
                    break;
                case AchievementType.GhostHunter:
                    ainfo = GetGhostHunterInfo(rank);
                    break;
                case AchievementType.EchoCenturion:
                    ainfo = GetEchoCenturionInfo(rank);
                    break;
                case AchievementType.PulseKing:
                    ainfo = GetPulseKingInfo(rank);
                    break;
                case AchievementType.CandyWizard:
                    ainfo = GetCandyWizardInfo(rank);
                    break;
                case AchievementType.Veteran:
                    ainfo = GetVeteranInfo(rank);
                    break;                                   
                case AchievementType.Champion:
                    ainfo = GetChampionInfo(rank);
                    break;
            }
            return ainfo;
        }

        private string GetCoolCatInfo(AchievementRank rank)
        {
            // Each helper starts with the same three leading newlines before the goal text. This
            // keeps all the info strings starting at the same vertical position.
            string ainfo = "\n"+"\n"+"\n";

            switch (rank)
            {
                // Each case holds the goal needed to move up from the given rank. The required
                // lives rise 3, 5, 7, 9, ending with the case for the rank above Gold.
                case AchievementRank.None:
                    ainfo += "To win a Bronze Trophy:" + "\n";
                    ainfo += "  In Arcade Mode, finish a level" + "\n";
                    ainfo += "  with at least 3 spare lives." + "\n";
                    break;
                case AchievementRank.Bronze:
                    ainfo += "To win a Silver Trophy:" + "\n";
                    ainfo += "  In Arcade Mode, finish a level" + "\n";
                    ainfo += "  with at least 5 spare lives." + "\n";
                    break;
                case AchievementRank.Silver:
                    ainfo += "To win a Gold Trophy:" + "\n";
                    ainfo += "  In Arcade Mode, finish a level" + "\n";
                    ainfo += "  with at least 7 spare lives." + "\n";
                    break;
                case AchievementRank.Gold:
                    ainfo += "To win a Ixrero Trophy:" + "\n";
                    ainfo += "  In Arcade Mode, finish a level" + "\n";
                    ainfo += "  with at least 9 spare lives." + "\n";
                    break;
                // The top rank has no header line and lists no number. It only restates the kind
                // of feat involved.
                case AchievementRank.JewelEncrusted:
                    ainfo += "In Arcade Mode, finish a level" + "\n";
                    ainfo += "with many spare lives." + "\n";
                    break;
            }

            // The stat comes from Progress, not from the achievement records. It is appended for
            // every rank, including the top one.
            int best = Progress.Instance.GetProgress().GetAchievementStat(AchievementType.CoolCat);
            ainfo += "\n"+"  Current Best: " + best.ToString() + " Lives.";

            return ainfo;
        }

        private string GetSpeedDemonInfo(AchievementRank rank)
        {
            string ainfo = "\n" + "\n" + "\n";

            switch (rank)
            {
                case AchievementRank.None:
                    ainfo += "To win a Bronze Trophy:" + "\n";
                    ainfo += "  Get 1st place on the high score" + "\n";
                    ainfo += "  tables in any 4 Arcade Levels." + "\n";
                    break;
                case AchievementRank.Bronze:
                    ainfo += "To win a Silver Trophy:" + "\n";
                    ainfo += "  Get 1st place on the high score" + "\n";
                    ainfo += "  tables in any 8 Arcade Levels." + "\n";
                    break;
                case AchievementRank.Silver:
                    ainfo += "To win a Gold Trophy:" + "\n";
                    ainfo += "  Get 1st place on the high score" + "\n";
                    ainfo += "  tables in any 16 Arcade Levels." + "\n";
                    break;
                case AchievementRank.Gold:
                    ainfo += "To win a Ixrero Trophy:" + "\n";
                    ainfo += "  Get 1st place on the high score" + "\n";
                    ainfo += "  tables in all 32 Arcade Levels." + "\n";
                    break;
                // The top rank adds an extra newline and then two lines, matching the three-line
                // body of the other cases. Those lines say the goal is done rather than giving a
                // target.
                case AchievementRank.JewelEncrusted:
                    ainfo += "\n";
                    ainfo += "You rank 1st on the high score" + "\n";
                    ainfo += "table in every Arcade Level!" + "\n";
                    break;
            }

            // The running total is left off at the top rank. By then the body above already says
            // every level is taken, so a count adds nothing.
            if (rank != AchievementRank.JewelEncrusted)
            {
                int best = Progress.Instance.GetProgress().GetAchievementStat(AchievementType.SpeedDemon);
                ainfo += "\n  Current Total: " + best.ToString() + " Levels.";
            }

            return ainfo;
        }

        private string GetDareDevilInfo(AchievementRank rank)
        {
            string ainfo = "\n" + "\n" + "\n";

            // The echoes to avoid at once step 1, 2, 3, 4 as the held rank goes from None to Gold.
            switch (rank)
            {
                case AchievementRank.None:
                    ainfo += "To win a Bronze Trophy:" + "\n";
                    ainfo += "  In any mode, narrowly avoid" + "\n";
                    ainfo += "  hitting 1 echo." + "\n";
                    break;
                case AchievementRank.Bronze:
                    ainfo += "To win a Silver Trophy:" + "\n";
                    ainfo += "  In any mode, narrowly avoid" + "\n";
                    ainfo += "  hitting 2 echoes at once." + "\n";
                    break;
                case AchievementRank.Silver:
                    ainfo += "To win a Gold Trophy:" + "\n";
                    ainfo += "  In any mode, narrowly avoid" + "\n";
                    ainfo += "  hitting 3 echoes at once." + "\n";
                    break;
                case AchievementRank.Gold:
                    ainfo += "To win a Ixrero Trophy:" + "\n";
                    ainfo += "  In any mode, narrowly avoid" + "\n";
                    ainfo += "  hitting 4 echoes at once." + "\n";
                    break;
                case AchievementRank.JewelEncrusted:
                    ainfo += "In any mode, narrowly avoid" + "\n";
                    ainfo += "hitting multiple echoes at once." + "\n";
                    break;
            }

            int best = Progress.Instance.GetProgress().GetAchievementStat(AchievementType.DareDevil);
            ainfo += "\n  Current Best: " + best.ToString() + " Echoes.";

            return ainfo;
        }

        private string GetTreasureSeekerInfo(AchievementRank rank)
        {
            // Starts with four newlines rather than the three used by the other helpers. The
            // riddle and the hint line that follow are the same for every rank passed in.
            string ainfo = "\n" + "\n" + "\n" + "\n";
            ainfo       += "For one you'll need to pay your due,"             + "\n";
            ainfo       += "Another turns just out of view,"                  + "\n";
            ainfo       += "The third you draw from far away,"                + "\n";
            ainfo       += "And an omen marks the final play."                + "\n";
            ainfo       += "\n";
            ainfo       += "        For more hints visit:"                    + "\n";
            ainfo       += "     www.ixrero.example/forum";
            
            return       ainfo;
        }

        private string GetGhostHunterInfo(AchievementRank rank)
        {
            string ainfo = "\n" + "\n" + "\n";

            // The run of echoes destroyed without a hit steps 10, 25, 50, 100. The best run from
            // Progress is then appended on the next line.
            switch (rank)
            {
                case AchievementRank.None:
                    ainfo += "To win a Bronze Trophy:" + "\n";
                    ainfo += "  In Survival Mode, destroy 10 Echoes" + "\n";
                    ainfo += "  in a row without hitting any." + "\n";
                    break;
                case AchievementRank.Bronze:
                    ainfo += "To win a Silver Trophy:" + "\n";
                    ainfo += "  In Survival Mode, destroy 25 Echoes" + "\n";
                    ainfo += "  in a row without hitting any." + "\n";
                    break;
                case AchievementRank.Silver:
                    ainfo += "To win a Gold Trophy:" + "\n";
                    ainfo += "  In Survival Mode, destroy 50 Echoes" + "\n";
                    ainfo += "  in a row without hitting any." + "\n";
                    break;
                case AchievementRank.Gold:
                    ainfo += "To win a Ixrero Trophy:" + "\n";
                    ainfo += "  In Survival Mode, destroy 100 Echoes" + "\n";
                    ainfo += "  in a row without hitting any." + "\n";
                    break;
                case AchievementRank.JewelEncrusted:
                    ainfo += "In Survival Mode, destroy multiple" + "\n";
                    ainfo += "Echoes in a row without hitting any." + "\n";
                    break;
            }

            int best = Progress.Instance.GetProgress().GetAchievementStat(AchievementType.GhostHunter);
            ainfo += "\n  Current Best: " + best.ToString() + " Echoes.";

            return ainfo;
        }

        private string GetEchoCenturionInfo(AchievementRank rank)
        {
            string ainfo = "\n" + "\n" + "\n";

            // The echoes on screen at once step 10, 25, 50, 100 for Clockwork Mode. The best count
            // from Progress is then appended.
            switch (rank)
            {
                case AchievementRank.None:
                    ainfo += "To win a Bronze Trophy:" + "\n";
                    ainfo += "  In Clockwork Mode, get 10 Echoes" + "\n";
                    ainfo += "  on screen at the same time." + "\n";
                    break;
                case AchievementRank.Bronze:
                    ainfo += "To win a Silver Trophy:" + "\n";
                    ainfo += "  In Clockwork Mode, get 25 Echoes" + "\n";
                    ainfo += "  on screen at the same time." + "\n";
                    break;
                case AchievementRank.Silver:
                    ainfo += "To win a Gold Trophy:" + "\n";
                    ainfo += "  In Clockwork Mode, get 50 Echoes" + "\n";
                    ainfo += "  on screen at the same time." + "\n";
                    break;
                case AchievementRank.Gold:
                    ainfo += "To win a Ixrero Trophy:" + "\n";
                    ainfo += "  In Clockwork Mode, get 100 Echoes" + "\n";
                    ainfo += "  on screen at the same time." + "\n";
                    break;
                case AchievementRank.JewelEncrusted:
                    ainfo += "In Clockwork Mode, get multiple" + "\n";
                    ainfo += "Echoes on screen at the same time." + "\n";
                    break;
            }

            int best = Progress.Instance.GetProgress().GetAchievementStat(AchievementType.EchoCenturion);
            ainfo += "\n  Current Best: " + best.ToString() + " Echoes.";

            return ainfo;
        }

        private string GetPulseKingInfo(AchievementRank rank)
        {
            string ainfo = "\n" + "\n" + "\n";

            // The echoes destroyed by one Pulse Chain step 3, 5, 8, 12.
            switch (rank)
            {
                case AchievementRank.None:
                    ainfo += "To win a Bronze Trophy:" + "\n";
                    ainfo += "  In Survival Mode, destroy at least" + "\n";
                    ainfo += "  3 Echoes with a single Pulse Chain." + "\n";
                    break;
                case AchievementRank.Bronze:
                    ainfo += "To win a Silver Trophy:" + "\n";
                    ainfo += "  In Survival Mode, destroy at least" + "\n";
                    ainfo += "  5 Echoes with a single Pulse Chain." + "\n";
                    break;
                case AchievementRank.Silver:
                    ainfo += "To win a Gold Trophy:" + "\n";
                    ainfo += "  In Survival Mode, destroy at least" + "\n";
                    ainfo += "  8 Echoes with a single Pulse Chain." + "\n";
                    break;
                case AchievementRank.Gold:
                    ainfo += "To win a Ixrero Trophy:" + "\n";
                    ainfo += "  In Survival Mode, destroy at least" + "\n";
                    ainfo += "  12 Echoes with a single Pulse Chain." + "\n";
                    break;
                case AchievementRank.JewelEncrusted:
                    ainfo += "In Survival Mode, destroy multiple" + "\n";
                    ainfo += "Echoes with a single Pulse Chain." + "\n";
                    break;
            }

            int best = Progress.Instance.GetProgress().GetAchievementStat(AchievementType.PulseKing);
            ainfo += "\n  Current Best: " + best.ToString() + " Echoes.";

            return ainfo;
        }

        private string GetCandyWizardInfo(AchievementRank rank)
        {
            string ainfo = "\n" + "\n" + "\n";

            // The crystal run without hitting an echo steps 10, 15, 20, 30. The stat is read under
            // the CandyWizard key, the same type that GetInfo routes here.
            switch (rank)
            {
                case AchievementRank.None:
                    ainfo += "To win a Bronze Trophy:" + "\n";
                    ainfo += "  In Jackpot Mode, get a run of 10" + "\n";
                    ainfo += "  crystals without hitting an Echo." + "\n";
                    break;
                case AchievementRank.Bronze:
                    ainfo += "To win a Silver Trophy:" + "\n";
                    ainfo += "  In Jackpot Mode, get a run of 15" + "\n";
                    ainfo += "  crystals without hitting an Echo." + "\n";
                    break;
                case AchievementRank.Silver:
                    ainfo += "To win a Gold Trophy:" + "\n";
                    ainfo += "  In Jackpot Mode, get a run of 20" + "\n";
                    ainfo += "  crystals without hitting an Echo." + "\n";
                    break;
                case AchievementRank.Gold:
                    ainfo += "To win a Ixrero Trophy:" + "\n";
                    ainfo += "  In Jackpot Mode, get a run of 30" + "\n";
                    ainfo += "  crystals without hitting an Echo." + "\n";
                    break;
                case AchievementRank.JewelEncrusted:
                    ainfo += "In Jackpot Mode, get a run of" + "\n";
                    ainfo += "crystals without hitting an Echo." + "\n";
                    break;
            }

            int best = Progress.Instance.GetProgress().GetAchievementStat(AchievementType.CandyWizard);
            ainfo += "\n  Current Best: " + best.ToString() + " Crystals.";

            return ainfo;
        }

        private string GetVeteranInfo(AchievementRank rank)
        {
            string ainfo = "\n" + "\n" + "\n";

            // The rounds played step evenly by 50, from 50 up to 200.
            switch (rank)
            {
                case AchievementRank.None:
                    ainfo += "To win a Bronze Trophy:" + "\n";
                    ainfo += "  Play through 50 rounds in any" + "\n";
                    ainfo += "  combination of levels or modes." + "\n";
                    break;
                case AchievementRank.Bronze:
                    ainfo += "To win a Silver Trophy:" + "\n";
                    ainfo += "  Play through 100 rounds in any" + "\n";
                    ainfo += "  combination of levels or modes." + "\n";
                    break;
                case AchievementRank.Silver:
                    ainfo += "To win a Gold Trophy:" + "\n";
                    ainfo += "  Play through 150 rounds in any" + "\n";
                    ainfo += "  combination of levels or modes." + "\n";
                    break;
                case AchievementRank.Gold:
                    ainfo += "To win a Ixrero Trophy:" + "\n";
                    ainfo += "  Play through 200 rounds in any" + "\n";
                    ainfo += "  combination of levels or modes." + "\n";
                    break;
                case AchievementRank.JewelEncrusted:
                    ainfo += "Play through many rounds in any" + "\n";
                    ainfo += "combination of levels or modes." + "\n";
                    break;
            }

            int best = Progress.Instance.GetProgress().GetAchievementStat(AchievementType.Veteran);
            ainfo += "\n  Current Total: " + best.ToString() + " Rounds.";

            return ainfo;
        }

        private string GetChampionInfo(AchievementRank rank)
        {
            string ainfo = "\n" + "\n" + "\n";

            // The area to complete moves from first to final as the held rank goes from None to
            // Gold. The top rank states that all areas are done.
            switch (rank)
            {
                case AchievementRank.None:
                    ainfo += "To win a Bronze Trophy:" + "\n";
                    ainfo += "  Complete the first area" + "\n";
                    ainfo += "  in Arcade Mode." + "\n";
                    break;
                case AchievementRank.Bronze:
                    ainfo += "To win a Silver Trophy:" + "\n";
                    ainfo += "  Complete the second area" + "\n";
                    ainfo += "  in Arcade Mode." + "\n";
                    break;
                case AchievementRank.Silver:
                    ainfo += "To win a Gold Trophy:" + "\n";
                    ainfo += "  Complete the third area" + "\n";
                    ainfo += "  in Arcade Mode." + "\n";
                    break;
                case AchievementRank.Gold:
                    ainfo += "To win a Ixrero Trophy:" + "\n";
                    ainfo += "  Complete the final area" + "\n";
                    ainfo += "  in Arcade Mode." + "\n";
                    break;
                case AchievementRank.JewelEncrusted:
                    ainfo += "\n";
                    ainfo += "You have completed every" + "\n";
                    ainfo += "area in Arcade Mode!" + "\n";
                    break;
            }

            // Unlike the other helpers, this one appends no stat from Progress. The text ends with
            // the rank's goal lines.
            return ainfo;
        }

        /// <summary>
        /// Only forwards to the tracker, so callers decide when the records built by the Add
        /// methods are written out.
        /// </summary>
        public void SaveData()
        {
            m_achievementTracker.SaveData();
        }
    
        /// <summary>
        /// Adds up trophy points across all types: Bronze 1, Silver 2, Gold 3, JewelEncrusted 4,
        /// and None 0. For example, one Gold, two Bronze and the rest None total 3 + 1 + 1 = 5.
        /// </summary>
        public int GetTotalAchievementValue()
        {
            int score = 0;

            for (int i = 0; i < (int)AchievementType.NUM_TROPHIES; ++i)
            {
                // Each iteration calls GetAchievement, which repeats the tracker lookup and list
                // scan. The total therefore costs one fetch per trophy type.
                AchievementRank r = GetAchievement((AchievementType)i);    
                switch(r)
                {
                    case AchievementRank.Bronze:
                        ++score;
                        break;
                    case AchievementRank.Silver:
                        score += 2;
                        break;
                    case AchievementRank.Gold:
                        score += 3;
                        break;
                    case AchievementRank.JewelEncrusted:
                        score += 4;
                        break;
                }
            }

            return score;
        }

    }
}
