/*
 * Draws a string inside a background box, with both anchored at a point set by bitwise alignment
 * flags. Draw first rewrites each <name> tag: a name that parses as a ControllerItem becomes the
 * player's key text, and a glyph from imgFont is queued at the tag's measured position. The box is
 * then sized from the scaled text, clamped to minSize and maxSize. The box is drawn at bgPosition
 * and the text is centred in an area of the same size at position, followed by the queued glyphs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;

namespace Echoes
{	
	public class TextBox
	{
		public Vector2			position = Vector2.Zero;
		public Vector2			bgPosition = Vector2.Zero;

		public Vector2			minSize = Vector2.Zero;
		public Vector2			maxSize = new Vector2 (float.MaxValue, float.MaxValue);

		public string			text;
		public SpriteFont		font;
		public Color			bkgColour = Color.White;
		public Color			txtColour = Color.White;
		/// <summary>
		/// The default, Left | Top (value 9), leaves both anchors unshifted.
		/// </summary>
		public int				alignment = Alignment.Left | Alignment.Top;
		public float			scale = 1.0f;

		public Texture2D		bgTexture;
		public SpriteEffects	effect;
		public bool				bgFlip = false;

		// Temp for text image.
		public SpriteFont imgFont;
		public List<TextImage> textImages = new List<TextImage> ();

		// Alignment constants - bitwise so horizontal and vertical flags can coexist.
		public struct Alignment
		{
			public const int Left		= 1;
			public const int CenterH	= 2;
			public const int Right		= 4;
			public const int Top		= 8;
			public const int CenterV	= 16;
			public const int Bottom		= 32;
		}

		/// <summary>
		/// Returns the offset of the character at index from the start of the text. X is the width
		/// of the text before it on the same line, and Y is the full height of the preceding text
		/// minus that last line's height. For "ab\ncd" at index 5, X is the width of "cd" and Y is
		/// about one line height, and both are multiplied by scale.
		/// </summary>
		public Vector2 GetCharacterPos(string parsedText, int index)
		{
			string textBefore = parsedText.Substring(0, index);
			float texty = font.MeasureString(textBefore).Y;
			int numLines = 0;
			int newlineIndex = textBefore.IndexOf("\n");
			while (newlineIndex != -1)
			{
				++numLines;
				textBefore = textBefore.Substring(newlineIndex + 1);
				newlineIndex = textBefore.IndexOf("\n");
			}
			Vector2 pos = font.MeasureString(textBefore);
			pos.Y = texty - pos.Y;
			pos *= scale;
			return pos;
		}

		public void Draw(SpriteBatch spriteBatch)
		{
			string parsedText = text;
			textImages.Clear();

			// Replace all tags with the appropriate images.
			int i = parsedText.IndexOf('<');
			// After each replacement the search restarts from the start of the string. A '<' with
			// no later '>' ends the loop and leaves the rest of the text as it is.
			while(i >= 0)
			{
				int j = parsedText.IndexOf('>', i);
				if(j > i)
				{
					string imgFrame = parsedText.Substring(i + 1, j - i - 1); 
					ControllerItem controllerItem = ControllerItem.Ok;
					try
					{
						// A tag that does not parse, or whose key lookup throws, leaves its inner
						// text in the string without the brackets.
						controllerItem = (ControllerItem)Enum.Parse(typeof(ControllerItem), imgFrame, true);
						imgFrame = Controller.Instance[Game.Instance.primaryPlayer].TranslateKey(controllerItem);
					}
					catch (Exception) {}					
					// For example, "Press <ok>" with i at 6 becomes "Press " plus the key text,
					// and the glyph is placed at the measured position of index 6.
					parsedText = parsedText.Substring(0, i) + imgFrame + parsedText.Substring(j + 1);
					AddTextImage (controllerItem, GetCharacterPos(parsedText, i));
					i = parsedText.IndexOf('<');
				}
				else
					break;
			}

			// calc the bounding box
			Vector2 textDim = font.MeasureString( parsedText );
			textDim *= scale;

			// Only the box is clamped, so text larger than maxSize is still drawn at full size.
			Vector2 clampedDim = new Vector2();
			clampedDim.X = MathHelper.Clamp( textDim.X, minSize.X, maxSize.X);
			clampedDim.Y = MathHelper.Clamp(textDim.Y, minSize.Y, maxSize.Y);

			DrawBox(spriteBatch, textDim, clampedDim);
			DrawText(spriteBatch, textDim, clampedDim, parsedText);
		}


		/// <summary>
		/// Bottom takes priority over CenterV, and Right over CenterH. With neither set, the top or
		/// left edge sits on bgPosition, and the rectangle is truncated to whole pixels.
		/// </summary>
		private void DrawBox( SpriteBatch spriteBatch, Vector2 textDim, Vector2 clampedDim )
		{
			// get the top left
			Vector2 bgBoxPos = bgPosition;

			if ((alignment & Alignment.Bottom) != 0)
				bgBoxPos.Y -= clampedDim.Y;
			else if ((alignment & Alignment.CenterV) != 0)
				bgBoxPos.Y -= (clampedDim.Y * 0.5f);
			if ((alignment & Alignment.Right) != 0)
				bgBoxPos.X -= clampedDim.X;
			else if ((alignment & Alignment.CenterH) != 0)
				bgBoxPos.X -= (clampedDim.X * 0.5f);

			GUIBox.Default.Draw(spriteBatch, new Rectangle((int)bgBoxPos.X, (int)bgBoxPos.Y,
																	(int)clampedDim.X, (int)clampedDim.Y),
																	bkgColour, bgTexture, alignment, effect);
		}

		private void DrawText( SpriteBatch spriteBatch, Vector2 textDim, Vector2 clampedDim, string parsedText )
		{
			Vector2 topLeft = position;

			if ((alignment & Alignment.Bottom) != 0)
				topLeft.Y -= clampedDim.Y;
			else if ((alignment & Alignment.CenterV) != 0)
				topLeft.Y -= (clampedDim.Y * 0.5f);
			if ((alignment & Alignment.Right) != 0)
				topLeft.X -= clampedDim.X;
			else if ((alignment & Alignment.CenterH) != 0)
				topLeft.X -= (clampedDim.X * 0.5f);

			// Centres the text within the clamped area, so a 200-wide box with 150-wide text gives
			// a 25-pixel inset. Text wider than the box gets a negative inset and spills over both
			// sides.
			Vector2 origin = topLeft + ((clampedDim - textDim) / 2.0f);


			spriteBatch.DrawString (font, parsedText, origin, txtColour, 0.0f, Vector2.Zero, scale, SpriteEffects.None, 0);

			foreach(TextImage ti in textImages)
			{
				// Glyphs draw at half size, or at 0.4 for the space, plus and comma glyphs, and
				// are vertically centred on their offset.
				float size = 0.5f;
				if (ti.img.CompareTo(" ") == 0)
					size = 0.4f;
				else if (ti.img.CompareTo("+") == 0 || ti.img.CompareTo(",") == 0)
					size = 0.4f;
				Vector2 textCentre = new Vector2(0, imgFont.MeasureString(ti.img).Y / 2);
				textCentre *= size;
				spriteBatch.DrawString (imgFont, ti.img, origin + ti.pos, Color.White, 0.0f, textCentre, scale * size, SpriteEffects.None, 0);
			}
		}

		public struct TextImage
		{
			public Vector2 pos;
			public string img;
		};
		
		/// <summary>
		/// Maps each supported item to one glyph string in imgFont. Other items, such as the
		/// directions, trip the assertion and add nothing.
		/// </summary>
		private void AddTextImage(ControllerItem item, Vector2 imgPos)
		{
			TextImage ti;
			ti.pos = imgPos;
			switch (item)
			{
			case ControllerItem.Ok:
				ti.img = "'";
				textImages.Add (ti);
				break;
			case ControllerItem.Cancel:
				ti.img = ")";
				textImages.Add (ti);
				break;
			case ControllerItem.LeftShoulder:
				ti.img = ",";
				textImages.Add (ti);
				break;
			case ControllerItem.RightShoulder:
				ti.img = "+";
				textImages.Add (ti);
				break;
			case ControllerItem.Pause:
				ti.img = "%";
				textImages.Add (ti);
				break;
			case ControllerItem.Replay:
				ti.img = "(";
				textImages.Add (ti);
				break;
			case ControllerItem.Reset:
				ti.img = "&";
				textImages.Add (ti);
				break;
			case ControllerItem.MovementString:
				ti.img = " ";
				textImages.Add (ti);
				break;
			case ControllerItem.MovementString2:
				ti.img = "\"";
				textImages.Add (ti);
				break;
			default:
				Trace.Assert (false);
				break;
			}
		}
	}
}
