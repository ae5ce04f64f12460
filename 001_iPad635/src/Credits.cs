/*
 * Credits data loaded by XmlSerializer: a Credits root holds Title entries, and each Title holds
 * Person entries, all named by a Name attribute.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Echoes
{
	[XmlRoot("Credits")]
	public class Credits
	{
		public List<Title> m_titles = new List<Title>();
	};

	public class Title
	{
		/// <summary>
		/// Position and colour are not serialized, so they start at default values after loading.
		/// </summary>
		[XmlIgnore] public Vector2 m_Position;
		[XmlIgnore] public Color m_Colour;
		[XmlAttribute] public string Name;
		public List<Person> m_people = new List<Person>();
	};

	public class Person
	{
		[XmlIgnore] public Vector2 m_Position;
		[XmlIgnore] public Color m_Colour;
		[XmlAttribute] public string Name;
	};
}
