/*
 * Loads the template in the constructor, before any graphics device exists, so the back buffer can
 * be sized from the stage. The instance is built in LoadContent once GraphicsDevice exists, then
 * advanced by elapsed seconds in Update and drawn in Draw.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SwfSharp;
using SwfSharp.XNA;

// Plays the .swf named on the command line in a window the size of its stage.
class SwfPlayer : Game
{
	readonly SwfTemplate template;
	IRoot root;

	SwfPlayer(string path)
	{
		template = SwfTemplate.LoadSwf(path);
		// The stage is measured in twips, 20 per pixel, so a width of 11000 gives 550 pixels.
		new GraphicsDeviceManager(this) { PreferredBackBufferWidth = template.StageArea.Width / 20, PreferredBackBufferHeight = template.StageArea.Height / 20,
			PreferredDepthStencilFormat = DepthFormat.Depth24Stencil8 };
	}

	protected override void LoadContent()
	{
		root = template.Create(new Renderer(GraphicsDevice));
	}

	protected override void Update(GameTime gameTime)
	{
		root.Update((float)gameTime.ElapsedGameTime.TotalSeconds);
	}

	protected override void Draw(GameTime gameTime)
	{
		root.Draw();
	}

	static void Main(string[] args)
	{
		using (var game = new SwfPlayer(args[0]))
			game.Run();
	}
}
