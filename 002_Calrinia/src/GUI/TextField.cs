/*
 * A non-focusable text label: Update does nothing, and Control's defaults keep focus navigation
 * from ever stopping on it. Draw fills the rectangle only when the background has nonzero alpha,
 * which by default it does not. The text is then centred with the shared Manager.Font the same way
 * Button does it, but without an outline.
 */
using Microsoft.Xna.Framework;
using Ixrero.Shapes;
using Microsoft.Xna.Framework.Graphics;

namespace Ixrero.GUI
{
    public class TextField : Control
    {
        public string Text = "";
        public Color BackgroundColor = Color.Transparent;
        public Color TextColor = Color.Black;
        // kept from one Draw to the next
        private PrimitiveBatch buffer;
        private SpriteBatch spriteBatcher;
        public override void Update()
        {
            return;
        }
        public override void Draw(Microsoft.Xna.Framework.Graphics.GraphicsDevice device)
        {
            if (!Visible)
            {
                return;
            }
            // Only alpha is tested, so a colour with zero alpha skips the fill even when its other
            // channels are set.
            if (BackgroundColor.A != 0)
            {
                if (buffer == null)
                    buffer = new PrimitiveBatch(device);
                buffer.Begin(Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleList);
                buffer.AddVertex(new Vector2(Left, Top), BackgroundColor);
                buffer.AddVertex(new Vector2((Left + Width), Top), BackgroundColor);
                buffer.AddVertex(new Vector2(Left, (Top + Height)), BackgroundColor);
                buffer.AddVertex(new Vector2(Left, (Top + Height)), BackgroundColor);
                buffer.AddVertex(new Vector2((Left + Width), Top), BackgroundColor);
                buffer.AddVertex(new Vector2((Left + Width), (Top + Height)), BackgroundColor);
                buffer.End();
            }
            if (spriteBatcher == null)
                spriteBatcher = new SpriteBatch(device);
            spriteBatcher.Begin();
            // Manager.Font must be assigned first; text wider or taller than the field gets a
            // negative offset and overflows on both sides.
            Vector2 textsize = Manager.Font.MeasureString(Text);
            spriteBatcher.DrawString(Manager.Font, this.Text, new Vector2(Left + (Width - textsize.X) / 2, Top + (Height - textsize.Y) / 2), TextColor);
            spriteBatcher.End();
        }
    }
}
