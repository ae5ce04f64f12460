using System.Linq;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Echoes;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

namespace Server
{
	/// <summary>
	/// This class is a basic implementation of the serializable score record that we can
	/// use for a whole raft of different types of levels and high scores tables that have been
	/// sensitively designed to cater to our needs.  By enabling such a feature we drastically
	/// reduce the repetition of code that we have to otherwise do since everything can be extremely
	/// generic using the .NET framework (C# syntax).
	/// </summary>
	public class XBasicScoreRecord : XBaseScoreRecord
	{
		//member objects that we maintain solely for XBoxScoreTracker as the default base score
		//record, we can then override this if we're after anything more particular in our level/project
		protected string m_name;
		protected string m_level;
		protected float m_score;

		//constructor that initially assigns default values to each of the members.
		public XBasicScoreRecord()
		{
			// XmlSerializer needs this public parameterless constructor to rebuild records from
			// the saved file, so it has to stay.
			m_name = "Default";
			m_score = 0f;
			m_level = "None";
		}

		//Alternative constructor that is able to do all of the assignments in one line of code for
		//simplicity within our game class.
		public XBasicScoreRecord(string name, float score, string level)
		{
			m_name = name;
			m_score = score;
			m_level = level;
		}

		//string object getter that returns the current m_name value
		public string Name
		{
			// XmlSerializer writes these public get/set properties, not the protected fields
			// behind them. A value with no such property is lost on save.
			get { return m_name; }
			set { m_name = value; }
		}

		//float numerical value that can represent anything depending on the level, for racers
		//it will be time, others it may be score, other it may be the lowest moves etc.
		public float Score
		{
			get { return m_score; }
			set { m_score = value; }
		}

		//a string value that denotes the appropriate identifier for the 
		public string Level
		{
			get { return m_level; }
			set { m_level = value; }
		}

		//compare to implementation for the high scores table, since the backend tables that I'm writing will run
		//on external server not with the compiled XBox source code, we have to manually implement this method,
		//when we define it as being sorted, it will always be sorted, we could almost view it as a custom type of
		//linked list
		public override int CompareTo(object other)
		{
			//convert the generic object reference passed in to a XBasicScoreRecord type, we dont need
			//to validate the conversion since we can only make this class comparable to itself, otherwise
			//we won't compile
			XBasicScoreRecord o = other as XBasicScoreRecord;

			// Higher scores sort first: 25 against 10 returns -1, so List.Sort gives descending
			// order. other must be a non-null XBasicScoreRecord, because o is used without a
			// check.
			if (m_score < o.m_score)
				return 1;
			else if (m_score > o.m_score)
				return -1;

			// Equal scores return 0, and List.Sort is unstable, so tied records may swap places on
			// any re-sort.
			return 0;
		}

		//identifier used to distinguish this high score record from others, typically we'll go with
		//player name, this is definitely guaranteed to be unique and ONLY the player that achieved the
		//high score will potentially smash it.
		public override string GetKeyIdentifier()
		{
			// The tracker compares keys with == on strings, which is case-sensitive, so "ABC" and
			// "abc" count as different players.
			return m_name;
		}

		//Identifier that distinguishes which level this high score will belong to, so that the high
		//score tracker automatically sorts everything into groups.  As we have new levels created, we
		//can be certain that the identifier returned here will set them safely in the right place.
		public override string GetGroupIdentifier()
		{
			// Records are grouped by the exact level string. A level not seen before starts a new
			// group on submit.
			return m_level;
		}
	}
}
