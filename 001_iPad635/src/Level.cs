/*
 * Holds one game level: markers for crystals, player starts and zones read from an XML file, a
 * background texture, collision line groups and the screen bounds used to keep objects on screen.
 * Init must run before LoadFromFile or Collision, because it creates the lineGroups list that both
 * of them use. Collision pushes an object back inside screen_bounds and then tests it against
 * every line group. Draw advances two shared effect timers and draws the background.
 * DrawSafeZoneEffect reads those timers and uses GetSrcRectangle and GetDstRectangle to map a zone
 * onto the background texture and onto the screen.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Ixrero;

namespace Echoes
{
	/// <summary>
	/// Game Level class
	/// Here we load the scene geometry from a file and draw/collide these.
	/// </summary>
	public class Level
	{
		#region Picker
		/// <summary>
		/// Selection sphere to use for hit-testing.
		/// 
		/// Singleton pattern, too
		/// </summary>
		public class Picker : CollidableObject
		{
			/// <summary>
			/// The only instance, since the constructor is private.
			/// </summary>
			public static Picker Instance = new Picker();


			ColSphere col = new ColSphere(Vector3.Zero, 3.0f);


			Picker()
			{ }

			public Vector2 Position
			{
				get { return new Vector2(col.centre.X, col.centre.Y); }
				// Setting Position always resets the sphere's z to 0, so it is tested in the 2D
				// plane.
				set { col.centre = new Vector3(value.X, value.Y, 0); }
			}

			public float Radius
			{
				get { return col.radius; }
				set { col.radius = value; }
			}


			public override Col CollisionObj
			{
				get { return col; }
			}

			public Vector2 lastProjection;
			/// <summary>
			/// Each call overwrites the stored vector, so after Level.Collision it holds only the
			/// last push, even if the screen edges and line groups pushed it several times.
			/// </summary>
			public override void OnCollide(Vector2 projection)
			{
				lastProjection = projection;
			}

		}
		#endregion

		#region Marker
		public abstract class Marker
		{
			/// <summary>
			/// The field is ignored by XmlSerializer so the position is written once, through the
			/// Position property.
			/// </summary>
			[XmlIgnore()]
			public Vector2 position;

			public Vector2 Position
			{
				get { return position; }
				set { position = value; }
			}

			public abstract float GetRadius();
		}
		#endregion

		#region Crystal Marker
		public class CrystalMarker : Marker
		{
			private string name;
			public string Name
			{
				get { return name; }
				set { name = value; }
			}

			private int createAfter;
			public int CreateAfter
			{
				get { return createAfter; }
				set { createAfter = value; }
			}

			Texture2D texture;

			PowerupType power;
			public PowerupType Power
			{
				get { return power; }
				set { power = value; }
			}

			public override string ToString()
			{
				return "Crystal Marker (" + name + ")";
			}

			public CrystalMarker()
			{
				// XmlSerializer builds each marker through this constructor, so the content
				// manager must be ready before LoadFromFile deserializes markers.
				this.texture = Game.Instance.Content.Load<Texture2D>("Textures\\crystal");
			}

			public void Draw()
			{
				// Half the text size, so the CreateAfter number is centred on the marker position.
				Vector2 textMidSize = Game.Instance.font.MeasureString(createAfter.ToString()) / 2.0f;

				// Each Draw opens and closes its own batch, so it must not be called while
				// spriteBatch is already between Begin and End.
				Game.Instance.spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, null, null, null, null, Game.Instance.SpriteScale);

				Game.Instance.spriteBatch.Draw(texture, position - new Vector2(texture.Width / 2, texture.Height / 2), Color.White);
				Game.Instance.spriteBatch.DrawString(Game.Instance.font, createAfter.ToString(), position - textMidSize, Color.Black);

				Game.Instance.spriteBatch.End();
			}

			public override float GetRadius()
			{
				// Integer division: a 33x20 texture gives max(16, 10) = 16.
				return Math.Max(texture.Width / 2, texture.Height / 2);
			}

			public bool HitTest(float x, float y)
			{
				Vector2 topLeft = position - new Vector2(texture.Width / 2, texture.Height / 2);
				Vector2 bottomRight = position + new Vector2(texture.Width / 2, texture.Height / 2);

				// Strict comparisons, so a point exactly on the texture's edge does not count as a
				// hit.
				return x > topLeft.X && x < bottomRight.X && y > topLeft.Y && y < bottomRight.Y;
			}

		}
		#endregion

		#region Player Marker
		public class PlayerMarker : Marker
		{
			Texture2D texture;

			public override string ToString()
			{
				return "PlayerMarker";
			}

			public PlayerMarker()
			{
				this.texture = Game.Instance.Content.Load<Texture2D>("Textures\\player");
			}

			public void Draw()
			{				
				Game.Instance.spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, null, null, null, null, Game.Instance.SpriteScale);

				Game.Instance.spriteBatch.Draw(texture, position - new Vector2(texture.Width / 2, texture.Height / 2), Color.White);

				Game.Instance.spriteBatch.End();
			}

			public override float GetRadius()
			{
				return Math.Max(texture.Width / 2, texture.Height / 2);
			}

			public bool HitTest(float x, float y)
			{
				Vector2 topLeft = position - new Vector2(texture.Width / 2, texture.Height / 2);
				Vector2 bottomRight = position + new Vector2(texture.Width / 2, texture.Height / 2);

				return x > topLeft.X && x < bottomRight.X && y > topLeft.Y && y < bottomRight.Y;
			}
		}
		#endregion

		#region Safe Zone
		public enum ZoneType
		{
			SafeZone,
			LinkZone,
			AchievementZone,
			PlayerNumZone,
			MultiplayerModeZone
		}

		public class ZoneMarker : Marker
		{
			Texture2D texture;

			private ZoneType type;
			public ZoneType Type
			{
				get { return type; }
				set { type = value; }
			}

			private float radius = 32.0f;
			public float Radius
			{
				get { return radius; }
				set { radius = value; }
			}

			private string name = "";
			public string Name
			{
				get { return name; }
				set { name = value; }
			}

			private GameMode mode;
			public GameMode Mode
			{
				get { return mode; }
				set { mode = value; }
			}

			private MultiplayerType multiplayerMode;
			public MultiplayerType MultiplayerMode
			{
				get { return multiplayerMode; }
				set { multiplayerMode = value; }
			}

			private AchievementType achievement = AchievementType.NA;
			public AchievementType Achievement
			{
				get { return achievement; }
				set { achievement = value; }
			}

			private int number = 1;
			public int Number
			{
				get { return number; }
				set { number = value; }
			}

			public override string ToString()
			{
				return "ZoneMarker";
			}

			public ZoneMarker()
			{
				this.texture = Game.Instance.Content.Load<Texture2D>("Textures\\SafeZone");
			}

			public void Draw()
			{
				float scale = 1.0f;

				if (radius > 0)
				{
					// Scales the texture so that its half width equals the radius, e.g. radius 32
					// on a 128-wide texture gives 32 / 64 = 0.5; a radius of 0 or less draws at
					// full size.
					scale = radius / (texture.Width / 2);
				}

				Game.Instance.spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, null, null, null, null, Game.Instance.SpriteScale);

				// The origin is zero, so the scaled half size is subtracted to centre the sprite
				// on position.
				Game.Instance.spriteBatch.Draw(texture, position - new Vector2(scale * texture.Width / 2.0f, scale * texture.Height / 2.0f), null, Color.White, 0.0f, Vector2.Zero, scale, SpriteEffects.None, 0.0f);

				Game.Instance.spriteBatch.End();
			}

			public override float GetRadius()
			{
				return radius;
			}

			public bool HitTest(float x, float y)
			{
				Vector2 topLeft = position - new Vector2(radius, radius);
				Vector2 bottomRight = position + new Vector2(radius, radius);

				// The hit area is a square of side 2 * radius around position, not a circle.
				return x > topLeft.X && x < bottomRight.X && y > topLeft.Y && y < bottomRight.Y;
			}

		}
		#endregion

		#region Editor
		public List<CrystalMarker> crystalMarkers = new List<CrystalMarker>();
		public List<PlayerMarker> playerMarkers = new List<PlayerMarker>();
		public List<ZoneMarker> zoneMarkers = new List<ZoneMarker>();

		private string backgroundFile = "";

		private Texture2D backgroundTexture;

		string levelFilename;
		public string LevelFilename
		{
			get { return levelFilename; }
		}

		public string background
		{
			get 
			{ 
				return backgroundFile;
			}
			set
			{
				// Tries the path as given, then with ".bmp" and ".png" removed, then with "_image"
				// appended; each try passes if the file or a matching ".xnb" exists. If all three
				// fail, the setter returns and keeps the previous background.
				string filename = Path.GetFullPath(value);

				string noExt = filename;
				if (!File.Exists(noExt) && !File.Exists(noExt + ".xnb"))
				{
					noExt = noExt.Replace(".bmp", "").Replace(".png", "");

					if (!File.Exists(noExt) && !File.Exists(noExt + ".xnb"))
					{
						noExt += "_image";

						if (!File.Exists(noExt) && !File.Exists(noExt + ".xnb"))
							return;
					}
				}					


				Texture2D newTex;
				
				{
					try
					{
						// The content manager loads by asset name relative to its root directory
						// and without an extension, which is why noExt is used here; any load
						// failure keeps the old background.
						newTex = Game.Instance.Content.Load<Texture2D>(Path.GetRelativePath(Game.Instance.Content.RootDirectory, noExt));
					}
					catch
					{
						return;
					}
				}

				if (newTex != null)
				{
					// backgroundFile keeps the full path that was passed in, not the resolved
					// asset name.
					backgroundFile = filename;
					backgroundTexture = newTex;
				}
			}
		}

		public void UpdateScreenAdjustment()
		{
			Viewport vp = Game.Instance.GraphicsDevice.Viewport;
			// The game works in an 800x600 virtual screen; this is the virtual width at the
			// current aspect ratio.
			float width = vp.AspectRatio * 600.0f;		// real screen width
			// Distance that we are shifting the screen to the left by.
			int adjustment = (int)(width - 800.0f) / 2;

			// Example: at 1920x1080 the width is 1066.67, (int)266.67 / 2 = 133, so bounds are x
			// -133, width 1066. An aspect narrower than 4:3 gives a negative adjustment and bounds
			// narrower than 800.
			screen_bounds = new Rectangle(-adjustment, 0, 800 + adjustment * 2, 600);

		}

		public Rectangle screen_bounds;

		#endregion

		public List<ColLineList> lineGroups;

		public void Init()
		{
			// Init must come before LoadFromFile, which clears lineGroups, and before Collision,
			// which iterates it.
			UpdateScreenAdjustment();

			//init collision stuff
			lineGroups = new List<ColLineList>(16);

			alphaEffect = Game.Instance.Content.Load<Effect>("Effects\\alphaMap");

			//editor stuff
			InitEditor();
		}

		#region EDITOR
		public enum EditingMode
		{
			EM_NONE,
			EM_VERTEX,
			EM_ENTITY,
		}

		PrimitiveBatch primativeDrawer;

		bool inputValid;

		int currGroupIdx;
		int currLineIdx;

		MouseState oldMouse, mouse;
		Vector2 dragOffset;
		KeyboardState keys, oldKeys;


		private void InitEditor()
		{
		}


		public Effect alphaEffect;

		public float m_effect_time = 0;
		public float m_effect_time2 = 0;

		public void LoadContent()
		{
		}


		public void UnloadContent()
		{
		}



		/// <summary>
		/// Used for the game to check collisions against the environment.
		/// Is usually called by the rope or the player.
		/// </summary>
		/// <param name="with">CollidableObject that this function is testing me against</param>
		/// <returns>true if any collision occurred</returns>
		public bool Collision(CollidableObject with)
		{
			// The four edge checks are independent, so an object larger than the bounds can be
			// pushed from two sides. Example: bottom at 610 with bounds bottom 600 calls OnCollide
			// with (0, -10).
			bool col = false;
			//CHECK AGAINST SCREEN BOUNDS
			Col cObj = with.CollisionObj;
            if(cObj.Bottom > screen_bounds.Bottom)
            {
                with.OnCollide(new Vector2(0.0f, screen_bounds.Bottom - cObj.Bottom));
                col = true;
            }

            if(cObj.Top < screen_bounds.Top)
            {
                with.OnCollide(new Vector2(0.0f, screen_bounds.Top - cObj.Top));
                col = true;
            }

            if(cObj.Left < screen_bounds.Left)
            {
                with.OnCollide(new Vector2(screen_bounds.Left - cObj.Left, 0.0f));
                col = true;
            }

            if(cObj.Right > screen_bounds.Right)
            {
                with.OnCollide(new Vector2(screen_bounds.Right - cObj.Right, 0.0f));
                col = true;
            }


			// Line groups are tested even after a screen-edge hit; the result is true if any test
			// hit.
			foreach(ColLineList lineGroup in lineGroups)
			{
				if(lineGroup.Collision(with))
					col = true;			
			}

			return col;
		}

		public void Update(GameTime gameTime)
		{
			inputValid = true;

			// Keeps the previous frame's state so that changes between frames can be detected.
			oldMouse = mouse;
			mouse = Mouse.GetState();
			oldKeys = keys;
			keys = Keyboard.GetState();

			Viewport vp = Game.Instance.GraphicsDevice.Viewport;
			if (Game.Instance.active && Mouse.GetState().X >= 0 && Mouse.GetState().X < vp.Width && Mouse.GetState().Y >= 0 && Mouse.GetState().Y < vp.Height)
			{
			}
			else
			{
				// When the game is inactive or the cursor is outside the viewport, old and new
				// states are made equal so no change is seen, and input is marked invalid.
				oldMouse = mouse;
				oldKeys = keys;
				inputValid = false;
			}

			switch (mode)
			{

			}


		}

		public void Draw(GameTime gameTime)
		{
			// Both timers advance only here, so the zone effect stops moving if Draw is not
			// called. The second runs backwards at 1.5 times the rate, and both wrap into [0, 2π].
			float effectStep = (float)(gameTime.ElapsedGameTime.TotalSeconds * 1.3962634f);
			m_effect_time = MathUtil.Wrap(m_effect_time + effectStep, 0, 2.0f * (float)Math.PI);

			m_effect_time2 = MathUtil.Wrap(m_effect_time2 - effectStep * 1.5f, 0, 2.0f * (float)Math.PI);

			if (backgroundTexture != null)
			{
				Game.Instance.spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

				//foreground
				float actualScale = (float)Game.Instance.GraphicsDevice.Viewport.Height / backgroundTexture.Height;
				float imageWidth = backgroundTexture.Width * actualScale;
				float screenHeight = Game.Instance.GraphicsDevice.Viewport.Height;
				float scale = Game.Instance.TVScreenScale;
				Vector2 tvOffset = Game.Instance.TVScreenOffset;
				
				int adjustment = (int)((imageWidth - Game.Instance.GraphicsDevice.Viewport.Width) / 2.0f);
				Rectangle destinationFg = new Rectangle(-adjustment, 0, (int)(imageWidth * scale), (int)(screenHeight * scale));
				// Moves the rectangle by half of the size removed by the scale, keeping it
				// centred.
				destinationFg.Offset((int)(imageWidth * (1.0f - scale) / 2.0f), (int)(screenHeight * (1.0f - scale) / 2.0f));
				destinationFg.Offset((int)tvOffset.X, (int)tvOffset.Y);

				Game.Instance.spriteBatch.Draw(backgroundTexture, destinationFg, Color.White);

				Game.Instance.spriteBatch.End();
			}
		}

		/// <summary>
		/// Area of the background texture covered by the zone.
		/// </summary>
		public Rectangle GetSrcRectangle(Texture2D zone, Vector2 pos, float zoneScale)
		{
			// backShift is the background width in 600-high virtual units; halfShift is how far it
			// extends past 800 on each side, and backgroundScale converts virtual units to texels.
			// Needs backgroundTexture to be set.
			float backShift = backgroundTexture.Width * (600.0f / backgroundTexture.Height);
			Vector3 halfShift = new Vector3((backShift - 800.0f) / 2.0f, 0, 0);

			float backgroundScale = backgroundTexture.Height / 600.0f;
			// Integer division before the float conversion, so odd sizes lose half a unit.
			float halfWidthf = zone.Width / 2;
			float halfHeightf = zone.Height / 2;

			// Example: background 1600x1200, zone 64x64 at (100, 100), scale 1: backShift 800,
			// halfShift 0, backgroundScale 2, xPos = yPos = 68, giving (136, 136, 128, 128).
			float xPos = pos.X + (int)halfShift.X - halfWidthf*zoneScale;
			float yPos = pos.Y - halfHeightf * zoneScale;

			return new Rectangle( (int)(xPos * backgroundScale), (int)(yPos * backgroundScale), (int)(zone.Width * zoneScale * backgroundScale), (int)(zone.Height * zoneScale * backgroundScale));
		}

		/// <summary>
		/// Screen area covered by the zone.
		/// </summary>
		public Rectangle GetDstRectangle(Texture2D zone, Vector2 pos, float zoneScale)
		{
			Vector2 tvOffset = Game.Instance.TVScreenOffset;
			float scale = Game.Instance.TVScreenScale;

			// Converts virtual units to pixels using the viewport height and shifts by the
			// viewport's overhang past 800. Then it scales about the viewport centre by
			// TVScreenScale and adds TVScreenOffset, matching what Draw does to the background.
			float SCREEN_SCALE = Game.Instance.GraphicsDevice.Viewport.Height / 600.0f;
			float SCREEN_WIDTH = Game.Instance.GraphicsDevice.Viewport.AspectRatio * 600.0f;

			Vector3 halfShift = new Vector3((SCREEN_WIDTH - 800.0f) / 2.0f, 0, 0);

			float halfWidth = zone.Width / 2;
			float halfHeight = zone.Height / 2;
			float xPos = pos.X + (int)halfShift.X - halfWidth * zoneScale;
			float yPos = pos.Y - halfHeight * zoneScale;

			Vector2 newPos = new Vector2( xPos, yPos ) * SCREEN_SCALE;

			Vector2 centre = new Vector2(Game.Instance.GraphicsDevice.Viewport.Width / 2, Game.Instance.GraphicsDevice.Viewport.Height / 2);
			newPos -= centre;
			newPos *= scale;
			newPos += centre;
			newPos += tvOffset;

			// Example: 800x600 viewport, scale 1, no offset, zone 64x64 at (100, 100): the result
			// is (68, 68, 64, 64).
			return new Rectangle( (int)newPos.X, (int)newPos.Y, (int)(zone.Width * zoneScale * SCREEN_SCALE * scale), (int)(zone.Height * zoneScale * SCREEN_SCALE * scale));
		}

		public void DrawSafeZoneEffect(Texture2D zone, Vector2 pos, float zoneScale)
		{
			if (backgroundTexture != null)
			{
				Rectangle source = GetSrcRectangle( zone, pos, zoneScale );
				Rectangle dstRect = GetDstRectangle( zone, pos, zoneScale );

				// Maps the source rectangle to the whole texture for the shader. With source (136,
				// 136, 128, 128) on 1600x1200 this gives dx -0.085, dy -0.113, sx 12.5 and sy
				// 9.375.
				float dx = (float)(-source.X) / (float)(backgroundTexture.Width);			//how much to shift the orig bg texture by
				float dy = (float)(-source.Y) / (float)(backgroundTexture.Height);
				float sx = (float)(backgroundTexture.Width) / (float)(source.Width);		//how much to scale the orig bg image by
				float sy = (float)(backgroundTexture.Height) / (float)(source.Height);

				Vector4 alphaInfo = new Vector4( dx, dy, sx, sy );

				// Binds the zone texture to slot 1 for the effect, while SpriteBatch binds the
				// drawn background to slot 0.
				Game.Instance.GraphicsDevice.Textures[1] = zone;

				// Blends as src * destAlpha + dest * (1 - destAlpha), so the alpha already in the
				// render target decides where the warped background shows.
				Game.Instance.spriteBatch.Begin(SpriteSortMode.Deferred, new BlendState { ColorSourceBlend = Blend.DestinationAlpha, AlphaSourceBlend = Blend.DestinationAlpha,
					ColorDestinationBlend = Blend.InverseDestinationAlpha, AlphaDestinationBlend = Blend.InverseDestinationAlpha }, null, null, null, alphaEffect);
				// In Deferred mode the batch is drawn at End, so parameters set after Begin are in
				// place when the effect runs.
				alphaEffect.CurrentTechnique = alphaEffect.Techniques["warpAlpha"];
				alphaEffect.Parameters["alphaInfo"].SetValue(alphaInfo);
				alphaEffect.Parameters["time"].SetValue(m_effect_time);
				alphaEffect.Parameters["timeReverse"].SetValue(m_effect_time2);
				Game.Instance.spriteBatch.Draw(backgroundTexture, dstRect, source, Color.White);
				Game.Instance.spriteBatch.End();
			}
		}

		#endregion

		#region EDITOR LOADING FUNCTION

		/// <summary>
		/// Parses with the invariant culture so "1.5" reads the same under any locale. On failure
		/// the result is 0, and LoadFromFile ignores the return value, so a bad coordinate becomes
		/// 0.
		/// </summary>
		bool TryParse(string Value, out float result)
		{
			try
			{
				result = float.Parse(Value, System.Globalization.CultureInfo.InvariantCulture);
				return true;
			}
			catch
			{
				result = 0;
				return false;
			}
		}

		public void LoadFromFile(string filename)
		{
			// Markers are cleared first, so a missing or unreadable file leaves them empty while
			// levelFilename still changes.
			crystalMarkers.Clear();
			playerMarkers.Clear();
			zoneMarkers.Clear();

			levelFilename = filename;

			if (File.Exists(filename))
			{
				XmlDocument lev_xml = new XmlDocument();
				// With no resolver, external DTDs and entities are not fetched while loading.
				lev_xml.XmlResolver = null;
				try
				{
					lev_xml.Load(filename);
				}
				catch (Exception xmle)
				{
					// On a parse error, lineGroups and the background keep their previous values.
					Program.ShowMessage("Failed to load Level", "XML Error: " + xmle.Message);
					return;
				}

				// Everything before the last occurrence of the file name, including the trailing
				// separator, e.g. "levels/a.xml" gives "levels/".
				string foldername = filename.Substring(0, filename.LastIndexOf(Path.GetFileName(filename)));

				XmlNode level = lev_xml["EchoesLevel"];
				if (level != null)
				{
					XmlNode backgroundNode = level["Background"];
					if (backgroundNode != null)
					{						
						XmlAttribute filenameAttr = backgroundNode.Attributes["filename"];

						if (Path.IsPathRooted(filenameAttr.Value))
						{
							// Goes through the background setter, so the extension fallbacks above
							// apply; relative paths are resolved against the level's folder.
							background = filenameAttr.Value;
						}
						else
						{
							string fullFile = Path.Combine(foldername, filenameAttr.Value);

							background = fullFile;
						}
					}

					XmlNode entities = level["Entities"];
					if (entities != null)
					{

						XmlNode crystalMarkersNode = entities["ArrayOfCrystalMarker"];
						if (crystalMarkersNode != null)
						{
							XmlSerializer serializer = new XmlSerializer(crystalMarkers.GetType());
							StringReader stringReader = new StringReader(crystalMarkersNode.OuterXml);
							// Deserialization replaces the list objects, so references to the old
							// lists held elsewhere no longer see the level's markers.
							crystalMarkers = (List<CrystalMarker>)serializer.Deserialize(stringReader);
						}

						
						XmlNode playerMarkersNode = entities["ArrayOfPlayerMarker"];
						if (playerMarkersNode != null)
						{
							XmlSerializer serializer = new XmlSerializer(playerMarkers.GetType());
							StringReader stringReader = new StringReader(playerMarkersNode.OuterXml);
							playerMarkers = (List<PlayerMarker>)serializer.Deserialize(stringReader);
						}

						// A single PlayerMarker element replaces anything read from
						// ArrayOfPlayerMarker with a one-item list.
						XmlNode playerMarkerNode = entities["PlayerMarker"];
						if (playerMarkerNode != null)
						{
							XmlSerializer serializer = new XmlSerializer(typeof(PlayerMarker));
							StringReader stringReader = new StringReader(playerMarkerNode.OuterXml);
							playerMarkers = new List<PlayerMarker>();
							playerMarkers.Add((PlayerMarker)serializer.Deserialize(stringReader));
						}

						XmlNode zoneMarkersNode = entities["ArrayOfZoneMarker"];
						if (zoneMarkersNode != null)
						{
							XmlSerializer serializer = new XmlSerializer(zoneMarkers.GetType());
							StringReader stringReader = new StringReader(zoneMarkersNode.OuterXml);
							zoneMarkers = (List<ZoneMarker>)serializer.Deserialize(stringReader);
						}

					}

					lineGroups.Clear();

					// A missing Collision section becomes an empty element, so the loop adds
					// nothing and lineGroups stays empty.
					XmlNode collision = level["Collision"] ?? lev_xml.CreateElement("Collision");
					foreach (XmlNode lineGroupNode in collision.ChildNodes)
					{
						// Element names are matched case-insensitively.
						if (lineGroupNode.Name.ToLower() == "LineGroup".ToLower())
						{
							ColLineList lineGroup = new ColLineList();
							XmlAttribute colTypeAttr = lineGroupNode.Attributes["ColType"];
							if (colTypeAttr != null)
							{
								// Parsed ignoring case; a value that names no ShapeType makes
								// Enum.Parse throw out of LoadFromFile.
								lineGroup.ColType = (ColSimpleShape2D.ShapeType)Enum.Parse(typeof(ColSimpleShape2D.ShapeType), colTypeAttr.Value, true);
							}
							else
							{
								lineGroup.ColType = ColSimpleShape2D.ShapeType.Solid;
							}

							foreach (XmlNode pointNode in lineGroupNode.ChildNodes)
							{
								if (pointNode.Name.ToLower() == "Point".ToLower())
								{
									XmlAttribute xAttr = pointNode.Attributes["x"];
									XmlAttribute yAttr = pointNode.Attributes["y"];

									Vector2 v = new Vector2();
									TryParse(xAttr.Value, out v.X);
									TryParse(yAttr.Value, out v.Y);

									lineGroup.AddPoint(-1, v);
								}
								else
								{
									// Any other child node, an XML comment included, shows a
									// message and is skipped.
									Program.ShowMessage("Unrecognised LineGroup Item:\n\t" + pointNode.Name + "\n\nIgnoring", "XML Error");
								}
							}
							// A group needs at least two points to form a segment.
							if (lineGroup.Count > 1) //ignore invalid lines
								lineGroups.Add(lineGroup);
						}
					}
				}
				else
				{
					// Reached when the file exists but has no EchoesLevel root element.
					throw new Exception("File not found");
				}
			}
		}
		#endregion

		/// <summary>
		/// Read by the switch in Update.
		/// </summary>
		public EditingMode mode;

		public class HighScore
		{
			public string name;
			public TimeSpan time;
			public int rank;

			/// <summary>
			/// Rank starts at 0 for every new score.
			/// </summary>
			public HighScore(string n, TimeSpan t)
			{
				name = n;
				time = t;
				rank = 0;
			}
		}
	}
}
