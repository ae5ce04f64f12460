/*
 * Static root of the GUI: it keeps the top-level controls, the shared font, the one focused
 * control and a keyboard repeat timer in milliseconds. Update must be called each frame with the
 * elapsed milliseconds, so the timer counts down before controls read it. Controls move focus
 * through NextComponent and PreviousComponent, which climb parent links until some panel supplies
 * a neighbour.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Ixrero.GUI
{
    public static class Manager
    {
        public static List<Control> Controls = new List<Control>();
        public static SpriteFont Font;
        private static FocusableControl activeControl;
        internal static int KeyboardTimeout = 0;
        public static void AddControl(Control control)
        {
            Controls.Add(control);
            control.parent = null;
        }
        internal static void SetKeyboardTimer(int milliseconds)
        {
            KeyboardTimeout = milliseconds;
        }
        public static void Update(int time)
        {
            // Releasing every key clears the timer at once, so only a held key is throttled;
            // gamepad buttons are not in this key list.
            if (Keyboard.GetState().GetPressedKeys().Length == 0)
            {
                KeyboardTimeout = 0;
            }

            // Example: a 250 ms timer counted down by 16 ms per call reaches -6 on the 16th call
            // and is clamped to 0.
            if (KeyboardTimeout > 0)
            {
                KeyboardTimeout -= time;
            }
            if (KeyboardTimeout < 0)
            {
                KeyboardTimeout = 0;
            }
            // Event handlers run inside this loop, so they must not add to or remove from Controls
            // here; List enumeration throws when the list changes.
            foreach (Control control in Controls)
            {
                control.Update();
            }
        }
        public static void Draw(Microsoft.Xna.Framework.Graphics.GraphicsDevice device)
        {
            foreach (Control control in Controls)
                control.Draw(device);
        }
        internal static void NextComponent(Control currentFocus)
        {
            // Top-level controls have no parent, so focus never moves between them.
            if (currentFocus.parent == null)
                return;
            FocusableControl returned = currentFocus.parent.NextControl(currentFocus);
            if (returned != null)
            {
                ActiveControl = returned;
            }
            else
            {
                // With no target after this control, the search repeats one level up, so the
                // grandparent looks past the parent panel.
                NextComponent(currentFocus.parent);
            }
        }
        internal static void PreviousComponent(Control currentFocus)
        {
            if (currentFocus.parent == null)
                return;
            FocusableControl returned = currentFocus.parent.PreviousControl(currentFocus);
            if (returned != null)
            {
                ActiveControl = returned;
            }
            else
            {
                PreviousComponent(currentFocus.parent);
            }
        }
        public static FocusableControl ActiveControl
        {
            get
            {
                return activeControl;
            }
            set
            {
                // Assigning the control that already has focus still raises FocusLost and then
                // FocusGained on it.
                if (activeControl != null)
                {
                    activeControl.focused = false;
                    activeControl.OnFocusLost();
                }
                activeControl = value;
                if (value != null)
                {
                    activeControl.focused = true;
                    activeControl.OnFocusGained();
                }
            }
        }
    }
}
