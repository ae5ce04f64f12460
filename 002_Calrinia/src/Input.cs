/*
 * Turns one player's gamepad, and optionally the keyboard, into a per-frame button bit mask with
 * one bit per ButtonValues entry. It derives pressed and released edges by comparing with the
 * previous frame's mask. Update must run once per frame before any query, since the queries only
 * read the masks, stick vectors and pad states it stores. Thumbsticks can set the direction bits,
 * or the direction bits can replace the left stick vector, but not both at once.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Ixrero
{
	public class Input 
	{
		#region Inner classes/declarations

		/// <summary>
		/// Each value is a bit position in the down, pressed and released masks, so all sixteen
		/// buttons fit in the low 16 bits.
		/// </summary>
		public enum ButtonValues
		{
			BUTTON_A				= 0,
			BUTTON_B				= 1,
			BUTTON_X				= 2,
			BUTTON_Y				= 3,
			BUTTON_LEFT				= 4,
			BUTTON_RIGHT			= 5,
			BUTTON_UP				= 6,
			BUTTON_DOWN				= 7,
			BUTTON_LEFT_TRIGGER		= 8,
			BUTTON_RIGHT_TRIGGER	= 9,
			BUTTON_LEFT_STICK		= 10,
			BUTTON_RIGHT_STICK		= 11,
			BUTTON_LEFT_BUMPER		= 12,
			BUTTON_RIGHT_BUMPER		= 13,
			BUTTON_SELECT			= 14,
			BUTTON_START			= 15,
		};

		/// <summary>
		/// Default keys, read only when keyboard input is enabled; each field supplies the key for
		/// the button bit of the same name.
		/// </summary>
		public class KeyBoardMapping
		{
			public Keys BUTTON_A_KEY                    = Keys.S;
			public Keys BUTTON_B_KEY					= Keys.D;
			public Keys BUTTON_X_KEY					= Keys.A;
			public Keys BUTTON_Y_KEY					= Keys.W;
			public Keys BUTTON_LEFT_KEY					= Keys.Left;
			public Keys BUTTON_RIGHT_KEY				= Keys.Right;
			public Keys BUTTON_UP_KEY					= Keys.Up;
			public Keys BUTTON_DOWN_KEY					= Keys.Down;
			public Keys BUTTON_LEFT_TRIGGER_KEY			= Keys.R;
			public Keys BUTTON_RIGHT_TRIGGER_KEY		= Keys.T;
			public Keys BUTTON_LEFT_STICK_KEY			= Keys.F;
			public Keys BUTTON_RIGHT_STICK_KEY			= Keys.G;
			public Keys BUTTON_LEFT_BUMPER_KEY			= Keys.Q;
			public Keys BUTTON_RIGHT_BUMPER_KEY			= Keys.E;
			public Keys BUTTON_SELECT_KEY				= Keys.Back;
			public Keys BUTTON_START_KEY				= Keys.Enter;
		};

		//Controller constants
		const float DEAD_ZONE = 0.4f;

		#endregion

		public Input( PlayerIndex playerIndex, bool takesKeyboardInput )
		{
			m_takesKeyboardInput = takesKeyboardInput;
			m_playerindex = playerIndex;
		}

		public void SetKeyBoardMapping( KeyBoardMapping map )
		{
			m_keyMapping = map;
		}


		public void Update( GameTime time )
		{	
			// Returns without touching any state while disabled; SetEnabled has already cleared
			// the masks.
			if( m_enabled == false )
				return;

			GamePadState padState = GamePad.GetState(m_playerindex);

			//Step the current and prev states while the controller is plugged in; unplugged, both take its released state
			if( padState.IsConnected == true )
			{ 
				// While disconnected, previous and current pad states are equal, so the trigger
				// deltas read zero.
				m_previousPadState = m_currentPadState;
				m_currentPadState = padState;
			}
			else
				m_previousPadState = m_currentPadState = padState;

			// GetDownKeysPad reads m_currentPadState, so the state step above must come first; it
			// also refreshes both stick vectors.
			uint keysDown = GetDownKeysPad();

			if( m_takesKeyboardInput == true )
				keysDown |= GetDownKeysKB();

            m_prev = m_down;
            // Pressed holds bits down now but not last frame, and released the reverse. With last
            // mask 0101 and new mask 0110, pressed is 0010 and released is 0001.
            m_pressed = keysDown & (keysDown ^ m_down);
            m_released = (m_prev & (m_prev ^ keysDown));
            m_down = keysDown;

			if( m_mapDPadToLeftAnalog == true )
			{
				// Replaces the left stick read in GetDownKeysPad with a vector built from all
				// direction bits in the new mask, keyboard and right-stick bits included. Y is
				// flipped because GetDownDirectionVector gives negative Y for up.
				m_leftStick = (GetDownDirectionVector( 1.0f ) * new Vector2( 1.0f, -1.0f ));
				
				// The zero vector is not normalized since it has no length; a diagonal such as (1,
				// 1) becomes about (0.707, 0.707).
				if( m_leftStick.LengthSquared() > 0.0f )
					m_leftStick.Normalize();
			}
		}

        public void SetEnabled(bool enable)
        {
            m_enabled = enable;
            
            if (!m_enabled)
            {
                // Clearing every mask makes all queries report nothing while disabled, and buttons
                // still held on re-enable show as pressed on the next Update. Stick vectors and
                // pad states are left unchanged.
                m_down = m_pressed = m_released = m_prev = 0;
            }
        }

        /// <summary>
        /// Maps the left analog stick to DPad keys.
        /// </summary>
        public void EnableMapLeftAnalogToDirections(bool enable)
        {
            if(enable)
            {
                // Enabling is refused, with an assertion, while the DPad-to-left-analog mapping is
                // on; disabling always goes through.
                System.Diagnostics.Trace.Assert(m_mapDPadToLeftAnalog == false, "Cannot enable both mapping the left analog stick to the DPad as well as the DPad to the left analog stick.  This command has been ignored.");
                if (m_mapDPadToLeftAnalog == true)
                    return;
            }

            m_mapLeftAnalogToDirections = enable;
        }

		/// <summary>
		/// Maps the right analog stick to DPad keys.
		/// </summary>
		public void EnableMapRightAnalogToDirections(bool enable)
		{
			m_mapRightAnalogToDirections = enable;
		}
		
		/// <summary>
        /// Maps the DPad to the left analog input.
        /// </summary>
		public void EnableMapDPadToLeftAnalog(bool enable)
        {
            if(enable)
            {
                // The reverse check is refused while the left stick maps to directions, which is
                // on by default, so that mapping must be turned off first.
                System.Diagnostics.Trace.Assert(m_mapLeftAnalogToDirections == false, "Cannot enable both mapping the left analog stick to the DPad as well as the DPad to the left analog stick.  This command has been ignored.");
                if (m_mapLeftAnalogToDirections == true)
                    return;            
            }

            m_mapDPadToLeftAnalog = enable;
        }
		
		public bool IsDown( ButtonValues button )
		{
            return ((m_down & (1 << ((int)button))) != 0);		
		}
		
		public bool IsPressed( ButtonValues button )
		{
            return ((m_pressed & (1 << ((int)button))) != 0);		
		}

		public bool IsReleased( ButtonValues button )
		{
            return ((m_released & (1 << ((int)button))) != 0);		
		}

		public bool IsPressedAll()
		{
			// True when any button, not every button, went down this frame; IsReleasedAll and
			// IsDownAll follow the same any-button rule.
			return m_pressed != 0;
		}

		public bool IsReleasedAll()
		{
			return m_released != 0;
		}
		
		public bool IsDownAll()
		{
			return m_down != 0;
		}

		public UInt32 GetAllDown()
		{
			return m_down;
		}

		public UInt32 GetAllPressed()
		{
			return m_pressed;
		}

		public UInt32 GetAllReleased()
		{
			return m_released;
		}

		public Vector2 GetDownDirectionVector( float mag )
		{
			// Left wins over right and up over down when both are held, and up gives negative Y.
			// With mag 2 and left plus up held, the result is (-2, -2), not normalized.
			Vector2 direction = new Vector2(0.0f, 0.0f);

			if( this.IsDown(ButtonValues.BUTTON_LEFT ) )
			{
				direction.X = -1 * mag;
			}
			else if( this.IsDown(Input.ButtonValues.BUTTON_RIGHT ) )
			{
				direction.X = mag;
			}

			if( this.IsDown(ButtonValues.BUTTON_UP ) )
			{
				direction.Y = -1 * mag;
			}
			else if( this.IsDown(Input.ButtonValues.BUTTON_DOWN ) )
			{
				direction.Y = mag;
			}

			return direction;
		}


		public Vector2 GetPressedDirectionVector( float mag )
		{
			// Built from the pressed mask, so it is non-zero only on the frame a direction first
			// goes down.
			Vector2 direction = new Vector2(0.0f, 0.0f);

			if( this.IsPressed(ButtonValues.BUTTON_LEFT ) )
			{
				direction.X = -1 * mag;
			}
			else if( this.IsPressed(Input.ButtonValues.BUTTON_RIGHT ) )
			{
				direction.X = mag;
			}

			if( this.IsPressed(ButtonValues.BUTTON_UP ) )
			{
				direction.Y = -1 * mag;
			}
			else if( this.IsPressed(Input.ButtonValues.BUTTON_DOWN ) )
			{
				direction.Y = mag;
			}

			return direction;
		}
		
		public Vector2 GetLeftAnalogStick()
		{
			return m_leftStick;
		}

		public Vector2 GetRightAnalogStick()
		{
			return m_rightStick;
		}

		public float GetLeftTriggerValue()
		{
			return m_currentPadState.Triggers.Left;		
		}

		public float GetLeftTriggerDelta()
		{
			// Difference between this frame's and last frame's analog trigger value, positive
			// while the trigger is being squeezed further.
			return (m_currentPadState.Triggers.Left - m_previousPadState.Triggers.Left);		
		}

		public float GetRightTriggerValue()
		{
			return m_currentPadState.Triggers.Right;		
		}

		public float GetRightTriggerDelta()
		{
			return (m_currentPadState.Triggers.Right - m_previousPadState.Triggers.Right);		
		}

		/******   Private Methods ***********/

		private UInt32 GetDownKeysPad()
		{
			// Collects pad bits from m_currentPadState. Triggers count as down only above
			// m_triggerThreshold, so a trigger at 0.3 sets no bit but 0.31 does.
			uint keysDown = 0;

			//Update the controller
			keysDown |= ((m_currentPadState.Buttons.A == ButtonState.Pressed) ? 1u : 0u) << (int)(ButtonValues.BUTTON_A);
			keysDown |= ((m_currentPadState.Buttons.B == ButtonState.Pressed) ? 1u : 0u) << (int)(ButtonValues.BUTTON_B);
			keysDown |= ((m_currentPadState.Buttons.X == ButtonState.Pressed) ? 1u : 0u) << (int)(ButtonValues.BUTTON_X);
			keysDown |= ((m_currentPadState.Buttons.Y == ButtonState.Pressed) ? 1u : 0u) << (int)(ButtonValues.BUTTON_Y);

			keysDown |= ((m_currentPadState.Buttons.Start == ButtonState.Pressed) ? 1u : 0u) << (int)ButtonValues.BUTTON_START;
			keysDown |= ((m_currentPadState.Buttons.Back == ButtonState.Pressed) ? 1u : 0u) << (int)ButtonValues.BUTTON_SELECT;

			keysDown |= ((m_currentPadState.Buttons.RightShoulder == ButtonState.Pressed) ? 1u : 0u) << (int)(ButtonValues.BUTTON_RIGHT_BUMPER);
			keysDown |= ((m_currentPadState.Buttons.LeftShoulder == ButtonState.Pressed) ? 1u : 0u) << (int)ButtonValues.BUTTON_LEFT_BUMPER;

			keysDown |= ((m_currentPadState.Buttons.RightStick == ButtonState.Pressed) ? 1u : 0u) << (int)ButtonValues.BUTTON_RIGHT_STICK;
			keysDown |= ((m_currentPadState.Buttons.LeftStick == ButtonState.Pressed) ? 1u : 0u) << (int)ButtonValues.BUTTON_LEFT_STICK;

			//D Pad

			keysDown |= ((m_currentPadState.DPad.Up == ButtonState.Pressed) ? 1u : 0u) << (int)ButtonValues.BUTTON_UP;
			keysDown |= ((m_currentPadState.DPad.Down == ButtonState.Pressed) ? 1u : 0u) << (int)ButtonValues.BUTTON_DOWN;
			keysDown |= ((m_currentPadState.DPad.Left == ButtonState.Pressed) ? 1u : 0u) << (int)ButtonValues.BUTTON_LEFT;
			keysDown |= ((m_currentPadState.DPad.Right == ButtonState.Pressed) ? 1u : 0u) << (int)ButtonValues.BUTTON_RIGHT;

			//Triggers
			keysDown |= ((m_currentPadState.Triggers.Left > m_triggerThreshold)? 1u : 0u ) << (int)ButtonValues.BUTTON_LEFT_TRIGGER;
			keysDown |= ((m_currentPadState.Triggers.Right > m_triggerThreshold)? 1u : 0u ) << (int)ButtonValues.BUTTON_RIGHT_TRIGGER;

			//Update the sticks
			m_leftStick = m_currentPadState.ThumbSticks.Left;
			m_rightStick = m_currentPadState.ThumbSticks.Right;

			// Stick directions are ORed with the DPad bits, so a stick push and a DPad press in
			// the same direction set the same bit.
			if( this.m_mapLeftAnalogToDirections == true )
				keysDown |= this.GetKeysForStick( m_currentPadState.ThumbSticks.Left.X, m_currentPadState.ThumbSticks.Left.Y );

			if( this.m_mapRightAnalogToDirections == true )
				keysDown |= this.GetKeysForStick( m_currentPadState.ThumbSticks.Right.X, m_currentPadState.ThumbSticks.Right.Y );

			return keysDown;
		}

		private UInt32 GetKeysForStick(float x, float y)
		{
			const float sqDeadZone = DEAD_ZONE * DEAD_ZONE;
			// Compares squared length with the squared dead zone, 0.16, to avoid a square root;
			// (0.3, 0.2) gives 0.13 and yields no direction.
			if( ( x * x + y * y ) > sqDeadZone )
			{
				uint keysDown = 0;

				// Only the dominant axis sets a bit, and ties go to x: (0.3, 0.35) gives UP, while
				// (0.5, 0.5) gives RIGHT.
				if( System.Math.Abs(y) > System.Math.Abs(x) )
				{
					//ab y
					if( y > 0 )
					{
						keysDown |= 1u << (int)ButtonValues.BUTTON_UP;
					}
					else
					{
						keysDown |= 1u << (int)ButtonValues.BUTTON_DOWN;
					}
				}
				else
				{
					//abs x
					if( x > 0 )
					{
						keysDown |= 1u << (int)ButtonValues.BUTTON_RIGHT;
					}
					else
					{
						keysDown |= 1u << (int)ButtonValues.BUTTON_LEFT;
					}
				}
				return keysDown;
			}
			return 0;	
		}

		private UInt32 GetDownKeysKB()
		{
			// Keys are looked up through m_keyMapping, which SetKeyBoardMapping replaces as a
			// whole.
			KeyboardState keyState = Keyboard.GetState();

			//Check for non standard values
			uint keysDown = 0u;

			keysDown |= (uint) ((keyState.IsKeyDown(m_keyMapping.BUTTON_A_KEY)?1:0)<<(int)(ButtonValues.BUTTON_A));
			keysDown |= (uint) ((keyState.IsKeyDown(m_keyMapping.BUTTON_B_KEY)?1:0)<<(int)(ButtonValues.BUTTON_B));
			keysDown |= (uint) ((keyState.IsKeyDown(m_keyMapping.BUTTON_X_KEY)?1:0)<<(int)(ButtonValues.BUTTON_X));
			keysDown |= (uint) ((keyState.IsKeyDown(m_keyMapping.BUTTON_Y_KEY)?1:0)<<(int)(ButtonValues.BUTTON_Y));

			keysDown |= (uint) ((keyState.IsKeyDown(m_keyMapping.BUTTON_START_KEY)?1:0)<<(int)ButtonValues.BUTTON_START);
			keysDown |= (uint) ((keyState.IsKeyDown(m_keyMapping.BUTTON_SELECT_KEY)?1:0)<<(int)ButtonValues.BUTTON_SELECT);

			keysDown |= (uint) ((keyState.IsKeyDown(m_keyMapping.BUTTON_RIGHT_BUMPER_KEY)?1:0)<<(int)ButtonValues.BUTTON_RIGHT_BUMPER);
			keysDown |= (uint) ((keyState.IsKeyDown(m_keyMapping.BUTTON_LEFT_BUMPER_KEY)?1:0)<<(int)ButtonValues.BUTTON_LEFT_BUMPER);

			keysDown |= (uint) ((keyState.IsKeyDown(m_keyMapping.BUTTON_RIGHT_STICK_KEY)?1:0)<<(int)ButtonValues.BUTTON_RIGHT_STICK);
			keysDown |= (uint) ((keyState.IsKeyDown(m_keyMapping.BUTTON_LEFT_STICK_KEY)?1:0)<<(int)ButtonValues.BUTTON_LEFT_STICK);

			keysDown |= (uint) ((keyState.IsKeyDown(m_keyMapping.BUTTON_UP_KEY)?1:0)<<(int)ButtonValues.BUTTON_UP);
			keysDown |= (uint) ((keyState.IsKeyDown(m_keyMapping.BUTTON_DOWN_KEY)?1:0)<<(int)ButtonValues.BUTTON_DOWN);
			keysDown |= (uint) ((keyState.IsKeyDown(m_keyMapping.BUTTON_LEFT_KEY)?1:0)<<(int)ButtonValues.BUTTON_LEFT);
			keysDown |= (uint) ((keyState.IsKeyDown(m_keyMapping.BUTTON_RIGHT_KEY)?1:0)<<(int)ButtonValues.BUTTON_RIGHT);

			keysDown |= (uint) ((keyState.IsKeyDown(m_keyMapping.BUTTON_RIGHT_TRIGGER_KEY)?1:0)<<(int)ButtonValues.BUTTON_RIGHT_TRIGGER);
			keysDown |= (uint) ((keyState.IsKeyDown(m_keyMapping.BUTTON_LEFT_TRIGGER_KEY)?1:0)<<(int)ButtonValues.BUTTON_LEFT_TRIGGER);

			return keysDown;
		}

		private PlayerIndex m_playerindex;
		private bool m_takesKeyboardInput;
		private GamePadState m_previousPadState;
		private GamePadState m_currentPadState;

		private Vector2 m_leftStick;
		private Vector2 m_rightStick;

		/// <summary>
		/// Both sticks map to direction bits by default.
		/// </summary>
		private bool m_mapLeftAnalogToDirections = true;
		private bool m_mapRightAnalogToDirections = true;
		private bool m_mapDPadToLeftAnalog = false;

		/// <summary>
		/// Bit masks indexed by ButtonValues; m_prev is kept to compute m_released.
		/// </summary>
		private uint m_down = 0;
		private uint m_prev = 0;
		private uint m_pressed = 0;
		private uint m_released = 0;

        private bool m_enabled = true;

		private float m_triggerThreshold = 0.3f;

		private KeyBoardMapping m_keyMapping = new KeyBoardMapping();
	}
}
