/*
 * Draws a nine-slice box: a centre texture stretched over fillArea, with corners and edges placed
 * outside it, so the framed result is larger than the given rectangle. A second overload draws one
 * texture, scaled and aligned inside the rectangle, and falls back to the box when no texture is
 * given. Calls must fall inside an active SpriteBatch Begin/End.
 */
namespace Echoes;

using Ixrero;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

internal class GUIBox
{
    public Rectangle	fillArea = new(0,0,10,10);
	Texture2D[,] textures;

	static GUIBox ?defaultBox;
	public static GUIBox Default {
		get
		{
			// Built on first access, which loads its textures, so the content manager must be
			// ready by then.
			if (defaultBox == null)
			{
				defaultBox = new GUIBox("Textures\\Box");
			}

			return defaultBox;
		}
	}

    public GUIBox(string LoadFrom)
    {
		// Indexed [column,row]: column 0 is left and 2 is right, row 0 is top and 2 is bottom, as
		// the loaded suffixes show.
		textures = new Texture2D[3,3];
		textures[0,0] = Game.Instance.Content.Load<Texture2D>(LoadFrom+"TL");
		textures[0,1] = Game.Instance.Content.Load<Texture2D>(LoadFrom+"L1");
		textures[0,2] = Game.Instance.Content.Load<Texture2D>(LoadFrom+"BL");
		textures[1,0] = Game.Instance.Content.Load<Texture2D>(LoadFrom+"T1");
		textures[1,1] = Game.Instance.Content.Load<Texture2D>(LoadFrom+"C1");
		textures[1,2] = Game.Instance.Content.Load<Texture2D>(LoadFrom+"B1");
		textures[2,0] = Game.Instance.Content.Load<Texture2D>(LoadFrom+"TR");
		textures[2,1] = Game.Instance.Content.Load<Texture2D>(LoadFrom+"R1");
		textures[2,2] = Game.Instance.Content.Load<Texture2D>(LoadFrom+"BR");

    }

  	public void	Draw(SpriteBatch spriteBatch, Color colour)
	{
		Draw(spriteBatch, fillArea, colour);
	}

  	public void	Draw(SpriteBatch spriteBatch, Rectangle fillArea, Color colour)
	{
		// Inside
		spriteBatch.Draw(textures[1,1],fillArea,colour);

		// Corners
		spriteBatch.Draw(textures[0,0],new Vector2(fillArea.Left-textures[0,0].Width,fillArea.Top-textures[0,0].Height),colour);
		spriteBatch.Draw(textures[2,0],new Vector2(fillArea.Right,fillArea.Top-textures[2,0].Height),colour);
		spriteBatch.Draw(textures[0,2],new Vector2(fillArea.Left-textures[0,2].Width,fillArea.Bottom),colour);
		spriteBatch.Draw(textures[2,2],new Vector2(fillArea.Right,fillArea.Bottom),colour);

		// Edges
		Rectangle area = fillArea;
		// Each edge spans the area's length on its side and the texture's thickness: with fillArea
		// (100,50,200,80) and an 8 wide left edge, the left edge fills (92,50,8,80).
		area.Width = textures[0,1].Width;
		area.X = area.X-area.Width;
		spriteBatch.Draw(textures[0,1],area,colour);
		area = fillArea;
		area.X = area.X+area.Width;
		area.Width = textures[2,1].Width;
		spriteBatch.Draw(textures[2,1],area,colour);
		area = fillArea;
		area.Height = textures[1,0].Height;
		area.Y = area.Y-area.Height;
		spriteBatch.Draw(textures[1,0],area,colour);
		area = fillArea;
		area.Y = area.Y+area.Height;
		area.Height = textures[1,2].Height;
		spriteBatch.Draw(textures[1,2],area,colour);
	}

	public void Draw(SpriteBatch spriteBatch, Rectangle fillArea, Color colour, Texture2D texture, int alignment, SpriteEffects effect)
	{
		// Draw a texture onto a GUIBox
		if (texture != null)
		{
			// Scaled by the same factor Flyer uses; a 90x36 texture becomes 50x20 after
			// truncation.
			int width = (int)(texture.Width*0.5555556F);
			int height = (int)(texture.Height*0.5555556F);

			Vector2 pos = new (fillArea.X, fillArea.Y);

			// Bottom with Left or Right sits on the bottom edge. Bottom alone, or CenterV, centres
			// vertically; otherwise the top edge is kept.
			if ((alignment & TextBox.Alignment.Bottom) != 0)
			{
				if ((alignment & TextBox.Alignment.Left) != 0 || (alignment & TextBox.Alignment.Right) != 0)
				{
					pos.Y = fillArea.Y+fillArea.Height-height;
				}
				else
				{
					pos.Y = fillArea.Center.Y-(height/2);
				}
			}
			else if ((alignment & TextBox.Alignment.CenterV) != 0)
			{
				pos.Y = fillArea.Center.Y-(height/2);
			} 

			// Right takes precedence over CenterH, and with neither the image stays at the left: a
			// 50x20 image with Right|Bottom in (0,0,100,60) lands at (50,40).
			if ((alignment & TextBox.Alignment.Right) != 0)
			{
				pos.X = fillArea.X+fillArea.Width-width;
			} 
			else if ((alignment & TextBox.Alignment.CenterH) != 0)
			{
				pos.X = fillArea.Center.X-(width/2);
			}

			var alignedFillArea = new Rectangle((int)pos.X, (int)pos.Y, width, height);
			spriteBatch.Draw(texture,alignedFillArea, null, colour, 0f, new (0,0), effect, 0f);
		}
		else
		{
        	Draw(spriteBatch,fillArea, colour);
		}
	}
}
