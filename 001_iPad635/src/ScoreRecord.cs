namespace Echoes
{
  /// <summary>
  /// Score record whose lower scores sort first in an ascending sort. GetKeyIdentifier and
  /// GetGroupIdentifier key records by uid and group them by level.
  /// </summary>
  public class FloatScoreRecord : XBaseScoreRecord
  {
    /// <summary>
    /// Parameterless constructor of a time based score record
    /// </summary>
    public FloatScoreRecord()
    {
      m_name = "Default";
      m_score = 0.0f;
      m_level = "None";
      m_uid = 0;
      // -1 means no trophy, matching AchievementType.NA.
      m_trophy = -1;
    }

    /// <summary>
    /// Initializes all member variables of the time based score record
    /// </summary>
    public FloatScoreRecord(string name, float score, string level, int uid)
    {
      m_name = name;
      m_score = score;
      m_level = level;
      m_uid = uid;
      m_trophy = -1;
    }

    /// <summary>
    /// This function returns the name of the player who owns this score
    /// </summary>
    public string Name
    {
      get { return m_name;  }
      set { m_name = value;  }
    }

    /// <summary>
    /// This function returns the time based score of the current record
    /// </summary>
    public float Score
    {
      get { return m_score; }
      set { m_score = value; }
    }

    public string Level
    {
      get { return m_level; }
      set { m_level = value; }
    }


    /// <summary>
    /// This function returns the unique identifier attached to this score.
    /// </summary>
    public int Uid
    {
      get { return m_uid; }
      set { m_uid = value; }
    }

    public int Trophy
    {
      get { return m_trophy; }
      set { m_trophy = value; }
    }

    /// <summary>
    /// Compares the time scores between two records. Function returns the information of the two records.
    /// 1: When current record score value is greater than the other score.
    /// -1: When the current record score value is less than the other score.
    /// </summary>
    public override int CompareTo(object other)
    {
      // other must be a non-null FloatScoreRecord. Any other argument makes this null, and the
      // next line throws.
      FloatScoreRecord otherScoreRecord = other as FloatScoreRecord;

      // Ascending order puts lower scores first: 12.5 against 9.0 returns 1, so 9.0 sorts ahead.
      // On a tie the higher uid comes first. This never returns 0, not even for the same record.
      if (m_score > otherScoreRecord.m_score)
        return 1;
      else if (m_score < otherScoreRecord.m_score)
        return -1;
      else if (m_uid > otherScoreRecord.m_uid)
        return -1;
      else
        return 1;
    }

    protected string m_name;
    protected string m_level;
    protected float m_score;
    protected int m_uid;
    protected int m_trophy;

    public override string GetKeyIdentifier()
    {
      // The uid, not the name, identifies a record, so two records with the same uid share a key.
      return m_uid.ToString();
    }

    public override string GetGroupIdentifier()
    {
      // Records are grouped per level string.
      return m_level;
    }
  }

  /// <summary>
  /// This class represents score that will kept in the Xbox score tracker class. This score record
  /// is int based score record.
  /// </summary>
  public class IntScoreRecord : XBaseScoreRecord
  {
    /// <summary>
    /// Parameterless constructor of a int based score record
    /// </summary>
    public IntScoreRecord()
    {
      m_name = "Default";
      m_score = 0;
      m_level = "None";
      m_uid = 0;
      m_trophy = -1;
    }

    /// <summary>
    /// Initializes all member variables of the int based score record
    /// </summary>
    public IntScoreRecord(string name, int score, string level, int uid)
    {
      m_name = name;
      m_score = score;
      m_level = level;
      m_uid = uid;
      m_trophy = -1;
    }

    /// <summary>
    /// This function returns the name of the player who owns this score.
    /// </summary>
    public string Name
    {
      get { return m_name; }
      set { m_name = value; }
    }

    public int Score
    {
      get { return m_score; }
      set { m_score = value; }
    }

    public string Level
    {
      get { return m_level; }
      set { m_level = value; }
    }

    /// <summary>
    /// This function returns the unique identifier attached to this score.
    /// </summary>
    public int Uid
    {
      get { return m_uid; }
      set { m_uid = value; }
    }

    public int Trophy
    {
      get { return m_trophy; }
      set { m_trophy = value; }
    }

    /// <summary>
    /// Compares the int scores between two records. Function returns the information of the two records.
    /// 1: When the score for current record is smaller than the other score
    /// -1: When the current record score value is greater than the other score.
    /// </summary>
    public override int CompareTo(object other)
    {
      // other must be a non-null IntScoreRecord, or the next line throws.
      IntScoreRecord otherScoreRecord = other as IntScoreRecord;

      // This runs opposite to FloatScoreRecord, so higher scores come first. 500 against 300
      // returns -1, so 500 sorts ahead. Ties put the higher uid first, and this never returns 0.
      if (m_score < otherScoreRecord.m_score)
        return 1;
      else if (m_score > otherScoreRecord.m_score)
        return -1;
      else if (m_uid > otherScoreRecord.m_uid)
        return -1;
      else
        return 1;
    }

    protected string m_name;
    protected string m_level;
    protected int m_score;
    protected int m_uid;
    protected int m_trophy;

    public override string GetKeyIdentifier()
    {
      return m_uid.ToString();
    }

    public override string GetGroupIdentifier()
    {
      return m_level;
    }
  }
}
