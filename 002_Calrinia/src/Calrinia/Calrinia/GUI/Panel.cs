using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Ixrero.Shapes;

namespace Ixrero.GUI
{
    public class Panel : Control
    {
        public Color BackgroundColor = Color.White;
        public List<Control> Controls = new List<Control>();
        public override void Update()
        {
            if (!Enabled || !Visible)
            {
                return;
            }
            foreach (Control con in Controls)
            {
                con.Update();
            }
        }
        internal override bool CanFocus()
        {
            return true;
        }
        public void AddControl(Control control)
        {
            Controls.Add(control);
            control.parent = this;
        }
        public override void Draw(Microsoft.Xna.Framework.Graphics.GraphicsDevice device)
        {
            if (!Visible)
            {
                return;
            }
            PrimitiveBatch buffer = new PrimitiveBatch(device);
            buffer.Begin(Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleList);
            buffer.AddVertex(new Vector2(Left, Top), BackgroundColor);
            buffer.AddVertex(new Vector2((Left + Width), Top), BackgroundColor);
            buffer.AddVertex(new Vector2(Left, (Top + Height)), BackgroundColor);
            buffer.AddVertex(new Vector2(Left, (Top + Height)), BackgroundColor);
            buffer.AddVertex(new Vector2((Left + Width), Top), BackgroundColor);
            buffer.AddVertex(new Vector2((Left + Width), (Top + Height)), BackgroundColor);
            buffer.End();
            new OutlineRectangle(device, new Vector2(Left, Top), new Vector2((Left + Width), Top), new Vector2((Left + Width), (Top + Height)), new Vector2(Left, (Top + Height)))
            {
                Colour = Color.Black
            }.Render(null, BlendState.Opaque);
            foreach (Control con in Controls)
            {
                con.Left += Left;
                con.Top += Top;
                con.Draw(device);
                con.Left -= Left;
                con.Top -= Top;
            }
        }
        internal override FocusableControl NextControl(Control caller)
        {
            for (int i = Controls.IndexOf(caller) + 1; i < Controls.Count; i++)
            {
                if (Controls[i].CanFocus() && Controls[i].Visible && Controls[i].Enabled)
                    return (FocusableControl)Controls[i];
            }
            return null;
        }
        internal override FocusableControl PreviousControl(Control caller)
        {
            for (int i = Controls.IndexOf(caller) - 1; i >= 0; i--)
            {
                if (Controls[i].CanFocus() && Controls[i].Visible && Controls[i].Enabled)
                    return (FocusableControl)Controls[i];
            }
            return null;
        }
    }
}
