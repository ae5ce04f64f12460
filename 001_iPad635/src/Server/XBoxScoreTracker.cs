using System;
using System.Linq;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Ixrero.IO;
using Microsoft.Xna.Framework;
using Echoes;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using System.Collections.Generic;

namespace Server
{
	/// <summary>
	/// Keeps one sorted, capped list of records per group identifier and persists all groups as one
	/// XML file. Record order comes only from RecordClass.CompareTo.
	/// </summary>
	public class XBoxScoreTracker<RecordClass> where RecordClass : XBaseScoreRecord
	{
		FileContainer m_saveContainer;
		string m_localFallbackPath;

		bool m_profileSpecific = true;
		int m_maxRecordsPerGroup = 10;

		bool m_needsDataSave;
		ScoreData m_data;

		public XBoxScoreTracker(string localfallback, int maxRecordsPerGroup, bool profileSpecific)
		{
			m_saveContainer = new FileContainer(localfallback);

			m_maxRecordsPerGroup = maxRecordsPerGroup;
			m_localFallbackPath = localfallback;

			m_profileSpecific = profileSpecific;

			// Loads before first use. On any load failure the tracker starts with no groups
			// instead of throwing.
			LoadData();
		}

		public RecordClass FindRecordToDisplace(RecordClass newRecord)
		{
			ScoreData.ScoreGroup group = null;
			// There is no break, so if two groups share an identifier the last one is used. The
			// same holds in the other lookups below.
			foreach (ScoreData.ScoreGroup sg in m_data.m_groups)
				if (newRecord.GetGroupIdentifier() == sg.m_groupIdentifier)
					group = sg;

			if (group == null)
				return null;

			//only insert or modify into the set of records if the new record is worth saving
			for (int i = 0; i < group.m_records.Count; ++i)
			{
				RecordClass record = group.m_records[i];

				// Returns the first record the new one sorts at or ahead of. With descending
				// scores 50, 30, 10 and a new 30, that is the existing 30. Returns null when the
				// group is missing or no record qualifies.
				if (newRecord.CompareTo(record) <= 0)
				{
					return record;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the new record's index after sorting and trimming, or -1 when it was not kept,
		/// either because its key kept the old entry or because it fell past m_maxRecordsPerGroup.
		/// A cap of 0 empties the group, and a negative cap makes RemoveRange throw. This only
		/// marks the data dirty; SaveData must be called to write it.
		/// </summary>
		public int SubmitScore(RecordClass newRecord)
		{
			ScoreData.ScoreGroup group = null;
			foreach (ScoreData.ScoreGroup sg in m_data.m_groups)
				if (newRecord.GetGroupIdentifier() == sg.m_groupIdentifier)
					group = sg;

			if (group == null)
			{
				group = new ScoreData.ScoreGroup(newRecord.GetGroupIdentifier());
				m_data.m_groups.Add(group);
			}

			//track whether or not we had to insert into the list (we ended up inserting a new full record).
			bool inserted = false;

			//only insert or modify into the set of records if the new record is worth saving
			for (int i = 0; i < group.m_records.Count; ++i)
			{
				RecordClass record = group.m_records[i];

				//if the new record and the currently iterated record match on key identifers, we
				//know that its the same player so only insert if the new record is better
				if (newRecord.GetKeyIdentifier() == record.GetKeyIdentifier())
				{
					// Set before the comparison, so a matching key never adds a second entry,
					// whichever of the two records is kept.
					inserted = true;

					//if we failed to beat our own record, dont submit the new record
					if (newRecord.CompareTo(record) <= 0)
						break;

					group.m_records[i] = newRecord;

					break;
				}
			}

			//if this new record is worth being inserted because it isn't a duplicate of a previous (lower score)
			if(!inserted)
				group.m_records.Add(newRecord);

			//next potential optimisation would be to make this function insert the score
			//in order rather than expensively resorting the whole list again
			group.m_records.Sort();

			//remove the last bits of (now incorrect in order) highscore records. We lazily
			//can remove from the end on a range because of sorting that occurred above, so
			//the "worse" scores should now all be located at the end of the array.
			if (group.m_records.Count > m_maxRecordsPerGroup)
				group.m_records.RemoveRange(m_maxRecordsPerGroup, group.m_records.Count - m_maxRecordsPerGroup);
			
			//because we've determined that we've made changes that are worth keeping and saving we can
			//flag the request to persist the data to a file
			m_needsDataSave = true;

			//return the index of the newly submitted score as the return code to the caller function
			return group.m_records.IndexOf(newRecord);
		}

		/// <summary>
		/// Like SubmitScore, but a matching key is always overwritten without comparing, and the
		/// file is written at once.
		/// </summary>
		public int ForceSubmitScore(RecordClass newRecord)
		{
			ScoreData.ScoreGroup group = null;
			foreach (ScoreData.ScoreGroup sg in m_data.m_groups)
				if (newRecord.GetGroupIdentifier() == sg.m_groupIdentifier)
					group = sg;

			if (group == null)
			{
				group = new ScoreData.ScoreGroup(newRecord.GetGroupIdentifier());
				m_data.m_groups.Add(group);
			}

			//track whether or not we had to insert into the list (we ended up inserting a new full record).
			bool inserted = false;

			//replace any existing record in the set
			for (int i = 0; i < group.m_records.Count; ++i)
			{
				RecordClass record = group.m_records[i];

				//if the new record and the currently iterated record match on key identifers, we
				//know that its the same player so the new record replaces it
				if (newRecord.GetKeyIdentifier() == record.GetKeyIdentifier())
				{
					inserted = true;

					group.m_records[i] = newRecord;

					break;
				}
			}

			//if this new record isn't a duplicate of a previous one, add it
			if (!inserted)
				group.m_records.Add(newRecord);

			//next potential optimisation would be to make this function insert the score
			//in order rather than expensively resorting the whole list again
			group.m_records.Sort();

			//remove the last bits of (now incorrect in order) highscore records. We lazily
			//can remove from the end on a range because of sorting that occurred above, so
			//the "worse" scores should now all be located at the end of the array.
			if (group.m_records.Count > m_maxRecordsPerGroup)
				group.m_records.RemoveRange(m_maxRecordsPerGroup, group.m_records.Count - m_maxRecordsPerGroup);

			// Raised first because SaveData writes nothing unless this flag is set.
			m_needsDataSave = true;
			SaveData();

			//return the index of the newly submitted score as the return code to the caller function
			return group.m_records.IndexOf(newRecord);
		}

		/// <summary>
		/// Returns the stored list itself, so changes made by the caller alter the tracked data.
		/// Returns null when no record has been submitted for this group.
		/// </summary>
		public List<RecordClass> GetScores(bool refreshFromServer, string groupIdentifier)
		{
			foreach (ScoreData.ScoreGroup group in m_data.m_groups)
			{
				if (groupIdentifier == group.m_groupIdentifier)
					return group.m_records;
			}

			return null;
		}

		string LocalFileName
		{
			get
			{
				return Path.Combine(StorageContainer.TitleLocation,
					Path.Combine("Content", m_saveContainer.Name));
			}
		}

		Stream LoadStream
		{
			get
			{
				// If the container has no "file" yet, it is seeded from the copy under the title's
				// Content folder. Any exception here is caught by LoadData.
				m_saveContainer.Load(false, false);

				if (!m_saveContainer.FileExists("file"))
					m_saveContainer.ImportFile(LocalFileName, "file");

				return m_saveContainer.OpenFile("file", FileMode.Open);
			}
		}

		Stream SaveStream
		{
			get
			{
				// FileMode.Create truncates the previous save.
				return m_saveContainer.OpenFile("file", FileMode.Create);
			}
		}

		public bool SaveData()
		{
			// Skips the write when nothing was submitted since the last successful save.
			if (!m_needsDataSave)
				return false;

			XmlWriter writer = XmlWriter.Create(SaveStream);

			if (writer != null)
			{
				XmlSerializer serializer = new XmlSerializer(typeof(ScoreData));
				serializer.Serialize(writer, m_data);

				m_saveContainer.Save(true, true, false);

				// Cleared only after the container save returns, so a save that throws leaves the
				// data still flagged.
				m_needsDataSave = false;
				return true;
			}

			return false;
		}

		public bool LoadData()
		{
			try
			{
				XmlSerializer serializer = new XmlSerializer(typeof(ScoreData));
				XmlReaderSettings settings = new XmlReaderSettings();
				// DTD processing is refused, so the file cannot declare entities or external
				// references.
				settings.ProhibitDtd = true;
				m_data = (ScoreData)serializer.Deserialize(XmlReader.Create(LoadStream, settings));
				return true;
			}
			catch
			{
				// Any read or parse error yields empty data. m_needsDataSave stays false, so the
				// empty set is not written until something is submitted.
				m_data = new ScoreData();
			}

			return false;
		}

		[XmlRoot("ScoreRecords")]
		public class ScoreData
		{
			[XmlElement("ScoreGroup")]
			public List<ScoreGroup> m_groups = new List<ScoreGroup>();

			public class ScoreGroup
			{
				[XmlElement("GroupIdentifier")]
				public string m_groupIdentifier;

				[XmlElement("Record")]
				public List<RecordClass> m_records = new List<RecordClass>();

				/// <summary>
				/// XmlSerializer needs this public parameterless constructor to rebuild groups.
				/// </summary>
				public ScoreGroup()
				{
				}

				public ScoreGroup(string groupId)
				{
					m_groupIdentifier = groupId;
				}
			}
		}
	}
}
