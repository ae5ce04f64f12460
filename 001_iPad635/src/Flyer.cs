/*
 * A collectible sprite that travels from a start point to a destination, then credits its score to
 * a player once and stays done until it is cleared. LoadContent must run before any Draw, since
 * the texture is static and shared.
 */
namespace Echoes;

using Ixrero;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public class Flyer
{
	const float	IMAGE_SCALE = 0.5555556F;

    static Texture2D ?flyerTexture;

	FlyerType	type;

	public Vector2	pos;
	public Vector2	dest;
	public float	speed;
	public bool		done;
	public Player	?player;
	public int		score;

    public Flyer(FlyerType flyerType, Vector2 start, Vector2 end, float rate, Player receiver, int value)
    {
		type   = flyerType;
		pos    = start;
		dest   = end;
		speed  = rate;
		done   = false;
		player = receiver;
		score  = value;
    }


    public static void LoadContent()
	{
		flyerTexture= Game.Instance.Content.Load<Texture2D>("Textures\\Crystal_Normal");
    }

    public static void UnloadContent()
	{
    }

    public void Update(GameTime gameTime)
    {
		if (done == false)
		{
			Vector2 dir = dest-pos;
			float dist = dir.Length();

			// Moves speed units per call, not scaled by gameTime: pos (0,0), dest (3,4) and speed
			// 2 give a step of (1.2,1.6). Once speed reaches the remaining distance, the whole gap
			// is added and the sprite lands on dest.
			if (speed < dist)
			{
				dir /= dist;
				dir *= speed;
			}
			else
			{
				player!.AddScore(score);
				done = true;
			}
			pos += dir;
		}
    }

    public void Draw()
    {
		if (done == false)
		{
			Vector2 origin = new Vector2(flyerTexture!.Width / 2, flyerTexture.Height / 2);
			Game.Instance.spriteBatch.Draw(flyerTexture, pos, null, Color.White, 0.0f, origin, IMAGE_SCALE, SpriteEffects.None, 0.0f);	
		}
    }

    public bool ReadyToClear()
	{
		return done;
	}
}
