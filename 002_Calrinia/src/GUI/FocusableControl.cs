/*
 * Adds focus to a control, but Manager owns the state: setting Focused to true makes this the
 * single ActiveControl, which unfocuses the previous one and raises FocusLost and FocusGained.
 * Only Manager writes the focused field.
 */
namespace Ixrero.GUI
{
    public abstract class FocusableControl : Control
    {
        public delegate void ButtonPressEventHandler(Control source, UIButtons buttons);
        public event ControlEventHandler FocusGained;
        public event ControlEventHandler FocusLost;
        internal bool focused = false;
        internal void OnFocusGained()
        {
            if (FocusGained != null)
                FocusGained(this);
        }
        internal void OnFocusLost()
        {
            if (FocusLost != null)
                FocusLost(this);
        }
        public bool Focused
        {
            get
            {
                return focused;
            }
            set
            {
                // Setting false clears the active control only when this control holds focus;
                // otherwise it does nothing.
                if (value)
                    Manager.ActiveControl = this;
                else if (focused)
                    Manager.ActiveControl = null;
            }
        }
        internal override bool CanFocus()
        {
            return true;
        }
    }
}
