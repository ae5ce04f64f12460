/*
 * Builds one window from the Ixrero library: a GUI panel of two buttons and a status field, four
 * outline shapes, a flat-shaded pyramid mesh, and a sprite read back from a file the demo writes
 * itself. HBUpdate reads the Input mask, flips or applies the spin, moves the sprite and updates
 * the GUI Manager, and Draw renders all of it plus a line listing the input masks. Profile slot 0
 * times HBUpdate and slot 1 times Draw. One frame's loop is opened in HBUpdate and closed at the
 * end of Draw, so the two must keep running in that order. Main writes both slots' stats only
 * after Run has returned.
 */
using System;
using System.IO;
using Ixrero;
using Ixrero.GUI;
using Ixrero.Shapes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

// Sets Calrinia's parts the game does not use going in one window: a GUI panel, outline shapes, a turning mesh, an
// animated sprite, the Input mask, and Profile timings written to CalriniaDemo.profile.txt on exit.
class CalriniaDemo : IxreroGame
{
	/// <summary>
	/// Shared by HBUpdate, which updates it, and Draw, which prints its down, pressed and released
	/// masks from that frame's update.
	/// </summary>
	Input input = new Input(PlayerIndex.One, true);
	/// <summary>
	/// Built as a field initializer so the button handlers created in LoadContent can capture it.
	/// It is added to the panel after both buttons, so it sits below them.
	/// </summary>
	TextField status = new TextField { Left = 10, Top = 130, Width = 240, Height = 30, Text = "Enter presses a button" };
	PrimitiveOutlineShape[] shapes;
	BasicRenderable mesh;
	Sprite sprite;
	SpriteBatch spriteBatch;
	/// <summary>
	/// Kept at 1 or -1; its sign sets the mesh's turning direction, and it is scaled by elapsed
	/// seconds each update.
	/// </summary>
	float spin = 1;

	CalriniaDemo()
	{
		Content.RootDirectory = "Content";
		GraphicsManager.PreferredBackBufferWidth = 800;
		GraphicsManager.PreferredBackBufferHeight = 600;
	}

	protected override void LoadContent()
	{
		spriteBatch = new SpriteBatch(GraphicsDevice);
		Manager.Font = Content.Load<SpriteFont>("Font");
		Panel panel = new Panel { Left = 20, Top = 20, Width = 260, Height = 170, BackgroundColor = Color.LightGray };
		foreach (string name in new[] { "Hello", "Goodbye" })
		{
			// Top is derived from how many controls the panel already holds: the first button gets
			// 10 + 0 * 60 = 10 and the second gets 10 + 1 * 60 = 70. The status field, added last
			// at 130, ends up under them.
			Button button = new Button { Left = 10, Top = 10 + panel.Controls.Count * 60, Width = 240, Height = 50, Text = name };
			button.FocusGained += control => ((Button)control).BackgroundColor = Color.Gold;
			button.FocusLost += control => ((Button)control).BackgroundColor = Color.White;
			// The sender is cast back to Button to read its label, so pressing the first button
			// sets the status to "Hello: " followed by the buttons value.
			button.ButtonPress += (control, buttons) => status.Text = ((Button)control).Text + ": " + buttons;
			panel.AddControl(button);
		}
		panel.AddControl(status);
		Manager.AddControl(panel);
		((Button)panel.Controls[0]).Focused = true;

		// Nine keys at positions 0, 1/8 … 1. X runs from 320 to 320 + 8 * 55 = 760, and Y
		// alternates 60, 140, 60 …, giving a zigzag. Only Y's tangents are smoothed.
		Curve3d wave = new Curve3d();
		for (int i = 0; i <= 8; i++)
		{
			wave.X.Keys.Add(new CurveKey(i / 8f, 320 + i * 55));
			wave.Y.Keys.Add(new CurveKey(i / 8f, i % 2 == 0 ? 60 : 140));
		}
		wave.Y.ComputeTangents(CurveTangent.Smooth);
		shapes = new PrimitiveOutlineShape[]
		{
			new OutlineCircle(GraphicsDevice, 60, 24) { Position = new Vector2(110, 300), Colour = Color.Orange },
			new OutlineRectangle(GraphicsDevice, new Vector2(200, 240), new Vector2(360, 240), new Vector2(360, 360), new Vector2(200, 360)) { Colour = Color.LightGreen },
			new SimpleLine(GraphicsDevice, new Vector2(20, 420), new Vector2(360, 400)) { Colour = Color.Red },
			new OutlineCurve3D(GraphicsDevice, wave, 0.01f) { Colour = Color.Cyan },
		};

		Vector3 top = new Vector3(0, 1, 0), a = new Vector3(-1, -1, 1), b = new Vector3(1, -1, 1), c = new Vector3(1, -1, -1), d = new Vector3(-1, -1, -1);
		// Eighteen corners make six triangles: four sides meeting at top, and the square base
		// split into a,c,b and a,d,c.
		Vector3[] corners = { top, a, b, top, b, c, top, c, d, top, d, a, a, c, b, a, d, c };
		BasicVertex[] vertices = new BasicVertex[corners.Length];
		for (int i = 0; i < corners.Length; i += 3)
		{
			// One normal per triangle is shared by its three vertices, which gives flat faces. For
			// top,a,b the edges are (-1,-2,1) and (1,-2,1), whose cross product is (0,2,4);
			// normalized, that is about (0,0.45,0.89), pointing out of the +z side.
			Vector3 normal = Vector3.Normalize(Vector3.Cross(corners[i + 1] - corners[i], corners[i + 2] - corners[i]));
			for (int j = i; j < i + 3; j++)
			{
				vertices[j] = new BasicVertex { Position = corners[j], Normal = normal };
			}
		}
		mesh = new BasicRenderable(GraphicsDevice, vertices, PrimitiveType.TriangleList) { Position = new Vector3(1.6f, -0.6f, 0) };

		// The file is written next to the executable on every run and read straight back.
		// WriteSprite's using block has closed the file before LoadFromFile opens it.
		string file = Path.Combine(AppContext.BaseDirectory, "walker.sprite");
		WriteSprite(file);
		SpriteData data = new SpriteData();
		data.LoadFromFile(file);
		sprite = new Sprite(data) { pos = new Vector2(420, 420), scale = 8 };
		sprite.PlayAnimation(0);
	}

	/// <summary>A 16x16 sprite in SpriteData's format: two frames (a square and a diamond), one box, one looping animation.</summary>
	static void WriteSprite(string file)
	{
		using (BinaryWriter writer = new BinaryWriter(File.Create(file)))
		{
			foreach (int value in new[] { 16, 16, 2, 1, 1 })
				writer.Write(value);
			for (int frame = 0; frame < 2; frame++)
				for (int y = 0; y < 16; y++)
					for (int x = 0; x < 16; x++)
					{
						// Frame 0 keeps pixels whose larger axis distance from the centre 7.5 is
						// under 6, so x and y run 2..13, a 12x12 square. Frame 1 uses the summed
						// distance under 8: (7,1) gives 0.5 + 6.5 = 7 and is kept, while (7,0)
						// gives 8 and is dropped.
						bool inside = frame == 0 ? Math.Max(Math.Abs(x - 7.5f), Math.Abs(y - 7.5f)) < 6 : Math.Abs(x - 7.5f) + Math.Abs(y - 7.5f) < 8;
						// Each pixel takes four bytes. Inside pixels differ between the frames
						// only in the second byte (0 or 255), and outside pixels are four zero
						// bytes.
						writer.Write(inside ? new byte[] { 255, (byte)(frame * 255), 64, 255 } : new byte[4]);
					}
			foreach (int value in new[] { 15, 0, 0, 15, 2, 1 })
				writer.Write(value);
			// One record per frame: the frame index, a float, then six zero ints.
			for (int frame = 0; frame < 2; frame++)
			{
				writer.Write(frame);
				writer.Write(20f);
				foreach (int box in new[] { 0, 0, 0, 0, 0, 0 })
					writer.Write(box);
			}
		}
	}

	protected override void HBUpdate(GameTime gameTime)
	{
		Profile.BeginProfileUpdateLoop();
		Profile.BeginProfile(0);
		input.Update(gameTime);
		if (input.IsPressed(Input.ButtonValues.BUTTON_LEFT_BUMPER) || input.IsPressed(Input.ButtonValues.BUTTON_RIGHT_BUMPER))
			spin = -spin;
		// Multiplying by (1,0) drops the vertical part, so the sprite only slides left and right.
		sprite.pos += input.GetDownDirectionVector(3) * new Vector2(1, 0);
		// TimeSpan.Milliseconds is only the millisecond component (0–999) of the elapsed time, so
		// a 16.7 ms frame passes 16.
		Manager.Update(gameTime.ElapsedGameTime.Milliseconds);
		if (Keyboard.GetState().IsKeyDown(Keys.Escape))
			Exit();
		// At 60 frames per second, turn is about ±0.0167. Pitch gets half of it and roll a
		// quarter, so the three axes turn at different rates.
		float turn = spin * (float)gameTime.ElapsedGameTime.TotalSeconds;
		mesh.Yaw += turn;
		mesh.Pitch += turn * 0.5f;
		mesh.Roll += turn * 0.25f;
		sprite.Update(gameTime, GraphicsManager);
		BaseUpdate(gameTime);
		Profile.EndProfile(0);
	}

	protected override void Draw(GameTime gameTime)
	{
		Profile.BeginProfile(1);
		GraphicsDevice.Clear(Color.DarkSlateBlue);
		// SpriteBatch leaves the device's depth state off after the previous frame's sprite
		// drawing, so depth is switched back on before the mesh. With culling off, both windings
		// of every triangle show.
		GraphicsDevice.DepthStencilState = DepthStencilState.Default;
		GraphicsDevice.RasterizerState = RasterizerState.CullNone;
		// The camera sits at z = 6 looking at the origin, with a 45° field of view and a depth
		// range of 0.1 to 100.
		mesh.Draw(Matrix.Identity, Matrix.CreateLookAt(new Vector3(0, 0, 6), Vector3.Zero, Vector3.Up),
			Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, GraphicsDevice.Viewport.AspectRatio, 0.1f, 100));
		mesh.Effect.EnableDefaultLighting();
		Manager.Draw(GraphicsDevice);
		foreach (PrimitiveOutlineShape shape in shapes)
			shape.Render(spriteBatch, BlendState.NonPremultiplied);
		sprite.Draw(GraphicsManager);
		spriteBatch.Begin();
		spriteBatch.DrawString(Manager.Font, "Input down " + input.GetAllDown() + "  pressed " + input.GetAllPressed() + "  released " + input.GetAllReleased()
			+ "\nUp/Down: focus  Enter/Back/X/Y: press  Left/Right: sprite  Q/E: spin  Escape: quit", new Vector2(20, 530), Color.White);
		spriteBatch.End();
		base.Draw(gameTime);
		Profile.EndProfile(1);
		// This closes the frame loop opened by BeginProfileUpdateLoop in HBUpdate.
		Profile.EndProfileUpdateLoop();
	}

	static void Main()
	{
		using (CalriniaDemo demo = new CalriniaDemo())
			demo.Run();
		// Runs after the using block has disposed the game, so the stats cover every frame.
		Profile.OutputProfileStatsToFile(0, "Update", "CalriniaDemo.profile.txt");
		Profile.OutputProfileStatsToFile(1, "Draw", "CalriniaDemo.profile.txt");
		Console.WriteLine("Profile written to " + Path.GetFullPath("CalriniaDemo.profile.txt"));
	}
}
