/*
 * Loads a list of titles and names from Credits.xml in the content folder, lays them out in one
 * vertical column and scrolls it upward each frame, restarting from the bottom once the last name
 * has left the top. The constructor does the loading and layout. Update moves every entry by the
 * same amount and Draw renders each entry centred on its position. Both do nothing once m_finished
 * is set.
 */
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.IO.Compression;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;

namespace Echoes
{
    class CreditsScreen
    {
        Credits m_credits;
        public bool m_finished;

		public CreditsScreen()
		{
			m_finished = false;
			SetupCreditsText();
        }

        protected string GetLocalFileName()
        {
          return Path.Combine( Game.Instance.Content.RootDirectory, "Credits.xml" );
        }

		/// <summary>
		/// An empty name, an absent file or a zero-length file each leave the empty default Credits
		/// in place. Only a deserialized file goes on to SetCreditsPosition.
		/// </summary>
		public void SetupCreditsText() 
		{
			bool useDefault = true;		
			
			string localFileName = GetLocalFileName();

            if (localFileName == "")
            {
                m_credits = new Credits();
                return;
            }
	
            if (File.Exists(localFileName))   
			{
				using (FileStream stream = File.Open(localFileName, FileMode.Open, FileAccess.Read))
				{
					if(stream.Length > 0) 
					{
						XmlSerializer serializer = new XmlSerializer(typeof(Credits));
						XmlReaderSettings settings = new XmlReaderSettings();
						settings.ProhibitDtd = true;
						using (XmlReader reader = XmlReader.Create(stream, settings))
						{
							m_credits = (Credits)serializer.Deserialize(reader);
						}
						useDefault = false;					
					}
				}
			}
			
            if (useDefault) 
            {
				m_credits = new Credits();
				return;
			}

            SetCreditsPosition();
		}

		/// <summary>
		/// Stacks entries from (400, 600) in 32-pixel steps, with an extra 32-pixel gap after each
		/// title's people. For example, a title at 600 with two people puts them at 632 and 664,
		/// and the next title lands at 728.
		/// </summary>
		void SetCreditsPosition()
		{
			Vector2 p = new Vector2(400, 600);
			foreach(Title title in m_credits.m_titles) 
			{
				title.m_Position = p;
				title.m_Colour = Color.Yellow;

				p += new Vector2(0,32);

                foreach (Person person in title.m_people)
                {
					person.m_Position = p;
					person.m_Colour = Color.White;

					p += new Vector2(0,32);
				}
				p += new Vector2( 0, 32 );
			}
		}

		/// <summary>
		/// The origin is half the string's width and zero height, so each line is centred
		/// horizontally on X 400 with its top at its Y. Like any SpriteBatch drawing, this must run
		/// between Begin and End of the shared batch.
		/// </summary>
		public void Draw(GameTime gameTime)
		{
			if(m_finished) return;

			Color c;
			Vector2 origin; 
			foreach( Title title in m_credits.m_titles ) 
			{
				c = title.m_Colour;
				origin = Game.Instance.font.MeasureString(title.Name) * new Vector2(0.5f, 0);
				Game.Instance.spriteBatch.DrawString( Game.Instance.font, title.Name, title.m_Position, c, 0, origin, 1, SpriteEffects.None, 0);

                foreach (Person person in title.m_people)
                {
					c = person.m_Colour;
					origin = Game.Instance.font.MeasureString( person.Name ) * new Vector2(0.5f, 0);
					Game.Instance.spriteBatch.DrawString( Game.Instance.font, person.Name, person.m_Position, c, 0, origin, 1, SpriteEffects.None, 0 );
				}
			}
		}
		
		/// <summary>
		/// Scrolls up at 0.075 pixels per millisecond, so a 16 ms frame moves everything 1.2
		/// pixels. Nothing moves while the system Guide is showing.
		/// </summary>
		public void Update( GameTime gameTime )
		{
			if( m_finished || Guide.IsVisible ) return;

			Vector2 delta = new Vector2( 0, 0.075f ) * gameTime.ElapsedGameTime.Milliseconds;

			foreach( Title title in m_credits.m_titles )
			{
				title.m_Position -= delta;

                foreach (Person person in title.m_people)
                {
					person.m_Position -= delta;
				}
			}

			// Reset credits at end.
			Title lastTitle = m_credits.m_titles[m_credits.m_titles.Count - 1];
			// Requires at least one title, and the last title must have at least one person. Once
			// that final name is 60 pixels above the top of the screen, the whole layout is reset
			// to start at Y 600 again.
			Person lastPerson = lastTitle.m_people[lastTitle.m_people.Count - 1];
			if( lastPerson.m_Position.Y <= -60.0f )
				SetCreditsPosition();
		}
    }
}
