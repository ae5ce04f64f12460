/*
 * A focusable push button that draws a filled, outlined rectangle with centred text and turns
 * keyboard or first-gamepad input into ButtonPress events and focus moves. Input is read only
 * while the button is enabled, visible, focused and Manager.KeyboardTimeout is zero. Each accepted
 * action sets that timeout to 250 ms, and Manager.Update counts it down, so a held key does not
 * fire again on every frame. Up and down go through Manager.NextComponent and PreviousComponent,
 * which look for the neighbouring focus target in the parent panel.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Ixrero.Shapes;

namespace Ixrero.GUI
{
    public class Button : FocusableControl
    {
        /// <summary>
        /// Raised with this button and the UIButtons value matching the input; several inputs held
        /// at once raise it several times in one Update.
        /// </summary>
        public event ButtonPressEventHandler ButtonPress;
        public string Text = "";
        public Color BackgroundColor = Color.White;
        public Color TextColor = Color.Black;
        // kept from one Draw to the next
        private PrimitiveBatch buffer;
        /// <summary>
        /// Like buffer, created from the device passed to the first Draw, and reused on later calls
        /// even if a different device is passed.
        /// </summary>
        private SpriteBatch spriteBatcher;
        public override void Update()
        {
            // A disabled or hidden button ignores all input, focus navigation included.
            if (!Enabled || !Visible)
            {
                return;
            }
            // The timeout is tested only here and each check below is independent, so Enter and X
            // held together both fire in the same call; the timer only blocks the calls that
            // follow.
            if (Focused && Manager.KeyboardTimeout == 0)
            {
                // Enter or gamepad A maps to BUTTON_A; the pad's connection is tested first, so a
                // disconnected pad never counts as pressed.
                if (Keyboard.GetState().IsKeyDown(Keys.Enter) ||
                    (GamePad.GetState(PlayerIndex.One).IsConnected && GamePad.GetState(PlayerIndex.One).IsButtonDown(Buttons.A)))
                {
                    if (ButtonPress != null)
                    {
                        ButtonPress(this, UIButtons.BUTTON_A);
                    }
                    Manager.SetKeyboardTimer(250);
                }
                
                // Backspace or gamepad B maps to BUTTON_B.
                if (Keyboard.GetState().IsKeyDown(Keys.Back) ||
                    (GamePad.GetState(PlayerIndex.One).IsConnected && GamePad.GetState(PlayerIndex.One).IsButtonDown(Buttons.B)))
                {
                    if (ButtonPress != null)
                    {
                        ButtonPress(this, UIButtons.BUTTON_B);
                    }
                    Manager.SetKeyboardTimer(250);
                }

                if (Keyboard.GetState().IsKeyDown(Keys.X) ||
                    (GamePad.GetState(PlayerIndex.One).IsConnected && GamePad.GetState(PlayerIndex.One).IsButtonDown(Buttons.X)))
                {
                    if (ButtonPress != null)
                    {
                        ButtonPress(this, UIButtons.BUTTON_X);
                    }
                    Manager.SetKeyboardTimer(250);
                }

                if (Keyboard.GetState().IsKeyDown(Keys.Y) ||
                    (GamePad.GetState(PlayerIndex.One).IsConnected && GamePad.GetState(PlayerIndex.One).IsButtonDown(Buttons.Y)))
                {
                    if (ButtonPress != null)
                    {
                        ButtonPress(this, UIButtons.BUTTON_Y);
                    }
                    Manager.SetKeyboardTimer(250);
                }


                // The down arrow, or the left stick pushed below -0.5 (stick Y is negative when
                // pushed down), moves focus forward; focus may already have moved by the time the
                // Up checks below run.
                if (Keyboard.GetState().IsKeyDown(Keys.Down))
                {
                    Manager.NextComponent(this);
                    Manager.SetKeyboardTimer(250);
                }
                if (GamePad.GetState(PlayerIndex.One).IsConnected &&
                    GamePad.GetState(PlayerIndex.One).ThumbSticks.Left.Y < -0.5f)
                {
                    Manager.NextComponent(this);
                    Manager.SetKeyboardTimer(250);
                }
                if (Keyboard.GetState().IsKeyDown(Keys.Up))
                {
                    Manager.PreviousComponent(this);
                    Manager.SetKeyboardTimer(250);
                }
                // A stick Y above 0.5 moves focus back; values between -0.5 and 0.5 count as a
                // dead zone.
                if (GamePad.GetState(PlayerIndex.One).IsConnected &&
                    GamePad.GetState(PlayerIndex.One).ThumbSticks.Left.Y > 0.5f)
                {
                    Manager.PreviousComponent(this);
                    Manager.SetKeyboardTimer(250);
                }
            }
        }
        public override void Draw(Microsoft.Xna.Framework.Graphics.GraphicsDevice device)
        {
            if (!Visible)
            {
                return;
            }
            if (buffer == null)
                buffer = new PrimitiveBatch(device);
            // Two triangles cover the rectangle: top-left, top-right, bottom-left, then
            // bottom-left, top-right, bottom-right.
            buffer.Begin(Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleList);
            buffer.AddVertex(new Vector2(Left, Top), BackgroundColor);
            buffer.AddVertex(new Vector2((Left + Width), Top), BackgroundColor);
            buffer.AddVertex(new Vector2(Left, (Top + Height)), BackgroundColor);
            buffer.AddVertex(new Vector2(Left, (Top + Height)), BackgroundColor);
            buffer.AddVertex(new Vector2((Left + Width), Top), BackgroundColor);
            buffer.AddVertex(new Vector2((Left + Width), (Top + Height)), BackgroundColor);
            buffer.End();
            // Unlike the cached batches, the black outline is created and disposed on every Draw.
            using (OutlineRectangle outline = new OutlineRectangle(device, new Vector2(Left, Top), new Vector2((Left + Width), Top), new Vector2((Left + Width), (Top + Height)), new Vector2(Left, (Top + Height)))
            {
                Colour = Color.Black
            })
                outline.Render(null, BlendState.Opaque);
            if (spriteBatcher == null)
                spriteBatcher = new SpriteBatch(device);
            spriteBatcher.Begin();
            // Manager.Font must be set before the first Draw. Text is centred: with a Width of 100
            // and a measured width of 40, it starts 30 units right of Left. Text wider than the
            // button gets a negative offset and spills past both edges.
            Vector2 textsize = Manager.Font.MeasureString(Text);
            spriteBatcher.DrawString(Manager.Font, this.Text, new Vector2(Left + (Width - textsize.X) / 2, Top + (Height - textsize.Y) / 2), TextColor);
            spriteBatcher.End();
        }
    }
}
