using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

namespace Echoes
{
	/// <summary>
	/// For books it is important we give level authors a nice clean way of assembling levels in proper order without
	/// dealing with the level codes and all that.  This class uses a feature of XML called serialization and deserialization
	/// to store the data for such an object since its all in a nice language friendly format.
	/// </summary>
	[XmlRoot ("EchoesLevelProgression")]
	public class LevelProgresser
	{
		public string Title;

		//This struct acts as the data definition for any level contained with this LevelProgresser
		public struct LevelDef
		{
			public string Name;
			public string File;
		}

		//array of LevelDefs defining the order in which the levels appear with the data defining just enough to
		//then go ahead and call Level.LoadLevel.
		public LevelDef[] Levels;

		//empty default constructor that lets you create a LevelProgresser
		public LevelProgresser()
		{
		}

		//On top of the regular constructor, I've added a constructor which takes a single path
		public LevelProgresser(string filepath)
		{

			//we open the file and assign it to a FileStream object for safe keeping
			using (FileStream zfileStream = File.OpenRead(filepath))
			if(zfileStream != null)
			{
				//we instantiate an xml serializer for 
				XmlSerializer zSerializer = new XmlSerializer(typeof(LevelProgresser));
				// With ProhibitDtd set, a file that contains a DTD makes reading throw instead of
				// having its DTD processed.
				XmlReaderSettings zSettings = new XmlReaderSettings();
				zSettings.ProhibitDtd = true;
				// A constructor cannot replace its own instance, so the file is read into a second
				// LevelProgresser and its fields are copied across. Levels is the deserialized
				// array itself, not a copy of it.
				LevelProgresser zLevelProgresser = (LevelProgresser)zSerializer.Deserialize(XmlReader.Create(zfileStream, zSettings));

				Title = zLevelProgresser.Title;

				Levels = zLevelProgresser.Levels;
			}
		}

	}
}
