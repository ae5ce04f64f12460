/*
 * A container that fills and outlines its own rectangle and holds child controls placed relative
 * to its top-left corner. Update and Draw pass down to the children; Draw shifts each child into
 * screen space for the call and then shifts it back. For focus moves it reports CanFocus as true
 * and searches its children forward or backward for the next enabled, visible target, descending
 * into nested panels. When this search returns null, Manager climbs to the parent panel.
 */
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
        // kept from one Draw to the next
        private PrimitiveBatch buffer;
        public override void Update()
        {
            if (!Enabled || !Visible)
            {
                return;
            }
            // Children are updated only while the panel itself is enabled and visible.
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
            // Navigation that starts from this child searches this panel's list.
            control.parent = this;
        }
        public override void Draw(Microsoft.Xna.Framework.Graphics.GraphicsDevice device)
        {
            if (!Visible)
            {
                return;
            }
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
            using (OutlineRectangle outline = new OutlineRectangle(device, new Vector2(Left, Top), new Vector2((Left + Width), Top), new Vector2((Left + Width), (Top + Height)), new Vector2(Left, (Top + Height)))
            {
                Colour = Color.Black
            })
                outline.Render(null, BlendState.Opaque);
            // Offsets add up through nested panels: a panel at (100, 50) holding a child at (10,
            // 10) draws it at (110, 60). The subtraction restores the stored relative position.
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
            // With a null caller, IndexOf gives -1, so the search starts at the first child; this
            // is how focus enters a nested panel.
            for (int i = Controls.IndexOf(caller) + 1; i < Controls.Count; i++)
            {
                if (Controls[i].CanFocus() && Controls[i].Visible && Controls[i].Enabled)
                {
                    // a nested panel hands the focus to its first focusable control
                    FocusableControl next = Controls[i] as FocusableControl ?? Controls[i].NextControl(null);
                    // A nested panel with no focus target yields null, and the search moves on to
                    // the next child.
                    if (next != null)
                        return next;
                }
            }
            return null;
        }
        internal override FocusableControl PreviousControl(Control caller)
        {
            // Null needs its own case here because IndexOf(null) - 1 would start at -2 and skip
            // every child; with it, the search starts at the last child.
            for (int i = (caller == null ? Controls.Count : Controls.IndexOf(caller)) - 1; i >= 0; i--)
            {
                if (Controls[i].CanFocus() && Controls[i].Visible && Controls[i].Enabled)
                {
                    // a nested panel hands the focus to its last focusable control
                    FocusableControl previous = Controls[i] as FocusableControl ?? Controls[i].PreviousControl(null);
                    if (previous != null)
                        return previous;
                }
            }
            return null;
        }
    }
}
