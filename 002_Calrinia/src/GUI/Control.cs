/*
 * Base for every GUI element: it holds float bounds, visibility and enabled flags, and the parent
 * link that focus navigation climbs. The focus hooks return false and null here, so a plain
 * control is never a focus target and ends a search at its own level. Panel and FocusableControl
 * override them.
 */
using Microsoft.Xna.Framework;

namespace Ixrero.GUI
{
    public abstract class Control
    {
        public delegate void ControlEventHandler(Control source);
        public object Tag;
        public float Left, Top, Width, Height;
        public bool Enabled = true, Visible = true;
        /// <summary>
        /// Position and Size are computed views over Left, Top, Width and Height; setting one
        /// writes both fields, and the Vector2 returned is a copy.
        /// </summary>
        public Vector2 Position
        {
            get
            {
                return new Vector2(Left, Top);
            }
            set
            {
                Left = value.X;
                Top = value.Y;
            }
        }
        public Vector2 Size
        {
            get
            {
                return new Vector2(Width, Height);
            }
            set
            {
                Width = value.X;
                Height = value.Y;
            }
        }
        /// <summary>
        /// Set by Panel.AddControl and cleared by Manager.AddControl; null marks a top-level
        /// control, where navigation stops.
        /// </summary>
        internal Control parent = null;
        public Control Parent
        {
            get
            {
                return parent;
            }
        }
        public abstract void Update();
        public abstract void Draw(Microsoft.Xna.Framework.Graphics.GraphicsDevice device);
        internal virtual bool CanFocus()
        {
            return false;
        }
        internal virtual FocusableControl NextControl(Control caller)
        {
            return null;
        }
        internal virtual FocusableControl PreviousControl(Control caller)
        {
            return null;
        }
    }
}
