/*
 * Keeps one input reader per player slot and turns keyboard and gamepad state into values and
 * edge-triggered presses for each ControllerItem. Update must run once per frame: it shifts the
 * current keyboard and gamepad snapshots into the "old" slots, tracks idle time, drives timed
 * rumble, and normalises diagonal keyboard movement. GetKeyValue reads the gamepad when one is
 * connected for this player and the keyboard otherwise. IsKeyPressed and IsKeyReleased compare
 * this frame with the last against a shared threshold. UpdateStringInput edits a text buffer by
 * typing on the keyboard, or on a gamepad by cycling the last character through a fixed alphabet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Echoes
{
    public class Controller
    {
        /// <summary>
        /// Analog level a value must exceed to count as down; 0.25 lets a light stick push
        /// register.
        /// </summary>
        private const float DefaultThreshHold = 0.25f;
        /// <summary>
        /// Stricter level used only while gamepad text entry runs, so only a near-full stick push
        /// or D-pad press steps a character.
        /// </summary>
        private const float InputThreshHold = 0.8f;

        //use "keys" to use this correctly so old keys always are updated
        KeyboardState __keys;
        KeyboardState __oldKeys;

        /// <summary>
        /// Assigning this shifts the previous snapshot into __oldKeys, so it must be set exactly
        /// once per frame or press and release edges are lost.
        /// </summary>
        KeyboardState keys
        {
            get
            {
                return __keys;
            }
            set
            {
                __oldKeys = __keys;
                __keys = value;
            }
        }
        KeyboardState oldKeys { get { return __oldKeys; } }

        //use "gpad" to use this correctly so old gpads always are updated
        GamePadState __gpad;
        GamePadState __oldGPad;

        /// <summary>
        /// Same one-assignment-per-frame rule as keys; oldGPad is what IsKeyPressed and
        /// IsKeyReleased compare against.
        /// </summary>
        GamePadState gpad
        {
            get
            {
                return __gpad;
            }
            set
            {
                __oldGPad = __gpad;
                __gpad = value;
            }
        }
        GamePadState oldGPad { get { return __oldGPad; } }

        /// <summary>
        /// Factor applied to keyboard movement keys so that a diagonal has length 1; Update
        /// recomputes it each frame while no gamepad is connected.
        /// </summary>
        float scaleKeyboardVel = 1;

        /// <summary>
        /// Text buffer edited by UpdateStringInput; the cursor is an insertion index from 0 to
        /// inputString.Length.
        /// </summary>
        string inputString = "";
        int inputStringCursor = 0;

        public int InputStringCursor
        {
            get
            {
                // Clamps the stored cursor into range on every read and writes it back, so a
                // cursor left past the end after the string shrank, or driven to -1 by a
                // decrement, is pulled back before use.
                return inputStringCursor = Math.Max ( Math.Min ( inputStringCursor, inputString.Length ), 0 );
            }
            set
            {
                inputStringCursor = value;
            }
        }

        public int playerNum;

        /// <summary>
        /// Remaining and total rumble seconds; Update divides remaining by total to get a fraction
        /// that falls from 1 to 0.
        /// </summary>
        float vibCurTime;
        float vibTotalTime = 1;

        float vibLFreqStart;
        float vibLFreqEnd;

        float vibRFreqStart;
        float vibRFreqEnd;

        /// <summary>
        /// Current down/up threshold used by IsKeyDown, IsKeyPressed and IsKeyReleased; changed
        /// through SetThreshHold and ResetThreshHold.
        /// </summary>
        float ThreshHold = DefaultThreshHold;

        /// <summary>
        /// Seconds since movement input was last seen, reset in Update.
        /// </summary>
        float TimeSinceLastMovement = 0.0f;

        static List<Controller> instance;
        /// <summary>
        /// Lazily builds one Controller per slot from 0 to Game.MAX_CONTROLLERS - 1 on first
        /// access, each constructed with its index as playerNum; the private constructor makes this
        /// list the only way to get instances.
        /// </summary>
        public static List<Controller> Instance
        {
            get
            {
                if ( instance == null )
                {
                    instance = new List<Controller>();

                    for ( int i = 0; i < Game.MAX_CONTROLLERS; ++i )
                    {
                        instance.Add ( new Controller ( i ) );
                    }
                }
                return instance;
            }
        }

        private Controller(int num)
        {
            playerNum = num;
        }


        /// <summary>
        /// Starts a rumble lasting time seconds that slides each motor linearly from its start to
        /// its end strength; a new call replaces any rumble still running.
        /// </summary>
        public void Vibrate( float time, float lFreqStart, float rFreqStart, float lFreqEnd, float rFreqEnd )
        {
            vibTotalTime = time;
            vibCurTime = time;

            vibLFreqStart = lFreqStart;
            vibLFreqEnd = lFreqEnd;

            vibRFreqStart = rFreqStart;
            vibRFreqEnd = rFreqEnd;
        }


        /// <summary>
        /// Call once per frame before any query, since the property setters here are what move the
        /// current state into the old state.
        /// </summary>
        public void Update( GameTime gameTime )
        {
            keys = Keyboard.GetState();

            // Only slots 0 to 3 read a gamepad; any other playerNum leaves gpad, and so oldGPad,
            // unchanged.
            switch ( playerNum )
            {
                case 0:
                    gpad = GamePad.GetState(PlayerIndex.One, GamePadDeadZone.IndependentAxes);
                    break;
                case 1:
                    gpad = GamePad.GetState(PlayerIndex.Two, GamePadDeadZone.IndependentAxes);
                    break;
                case 2:
                    gpad = GamePad.GetState(PlayerIndex.Three, GamePadDeadZone.IndependentAxes);
                    break;
                case 3:
                    gpad = GamePad.GetState(PlayerIndex.Four, GamePadDeadZone.IndependentAxes);
                    break;
            }

            // Grows by the frame time and drops back to 0 below whenever movement is seen, so it
            // measures idle time.
            TimeSinceLastMovement += (float)gameTime.ElapsedGameTime.TotalSeconds;

            if ( UsingGamepad )
            {
                // Any left-stick deflection left after the IndependentAxes dead zone counts as
                // movement.
                if ( gpad.ThumbSticks.Left.LengthSquared ( ) > 0.0f )
                {
                    TimeSinceLastMovement = 0;
                }
            }
            else if ( GetKeyValue( ControllerItem.MoveHoriz, false ) != 0 || GetKeyValue( ControllerItem.MoveVert, false ) != 0 )
            {
                TimeSinceLastMovement = 0;
            }


            if ( UsingGamepad )
            {
                // Rumble is driven only while a gamepad is connected; with no active rumble the
                // else branch sends zero to the motors every frame.
                if ( vibCurTime > 0 )
                {
                    vibCurTime -= (float)gameTime.ElapsedGameTime.TotalSeconds;

                    float leftMotor = 0;
                    float rightMotor = 0;
                    if ( vibCurTime > 0 )
                    {
                        // Example: Vibrate(2, 1, 0, 0, 0) followed by 0.5 s of frames leaves 1.5
                        // s, amt = 0.75, so leftMotor = 0 + (1 - 0) * 0.75 = 0.75.
                        float amt = vibCurTime / vibTotalTime;
                        leftMotor = vibLFreqEnd + ( vibLFreqStart - vibLFreqEnd ) * amt;
                        rightMotor = vibRFreqEnd + ( vibRFreqStart - vibRFreqEnd ) * amt;
                    }

                    switch ( playerNum )
                    {
                        case 0:
                            GamePad.SetVibration(PlayerIndex.One, leftMotor, rightMotor);
                            break;
                        case 1:
                            GamePad.SetVibration(PlayerIndex.Two, leftMotor, rightMotor);
                            break;
                        case 2:
                            GamePad.SetVibration(PlayerIndex.Three, leftMotor, rightMotor);
                            break;
                        case 3:
                            GamePad.SetVibration(PlayerIndex.Four, leftMotor, rightMotor);
                            break;
                    }
                }
                else
                {
                    switch ( playerNum )
                    {
                        case 0:
                            GamePad.SetVibration(PlayerIndex.One, 0f, 0f);
                            break;
                        case 1:
                            GamePad.SetVibration(PlayerIndex.Two, 0f, 0f);
                            break;
                        case 2:
                            GamePad.SetVibration(PlayerIndex.Three, 0f, 0f);
                            break;
                        case 3:
                            GamePad.SetVibration(PlayerIndex.Four, 0f, 0f);
                            break;
                    }
                }
            }

            if (!UsingGamepad) {
                // Reset to 1 first so the two reads below return raw -1, 0 or 1 per axis; with two
                // keys held the length is sqrt(2) and the factor becomes about 0.707, making later
                // movement reads give a unit-length diagonal. With no keys held the factor stays 0
                // until movement starts.
                scaleKeyboardVel = 1;
                float dx = GetKeyValue(ControllerItem.MoveHoriz);
                float dy = GetKeyValue(ControllerItem.MoveVert);
                scaleKeyboardVel = (float)Math.Sqrt(dx * dx + dy * dy);
                if (scaleKeyboardVel != 0)
                    scaleKeyboardVel = 1 / scaleKeyboardVel;
            }
        }

        /// <summary>
        /// Gives display text for the gamepad control bound to an item; stick items get labels
        /// naming the stick and direction, the rest return their fixed strings as they stand, and
        /// items not listed throw.
        /// </summary>
        public string TranslateKey( ControllerItem item )
        {
            switch ( item )
            {
                case ControllerItem.Ok:
                    return "  ";
                case ControllerItem.Cancel:
                    return "  ";
                case ControllerItem.Pause:
                    return "   ";
                case ControllerItem.Replay:
                    return "  ";
                case ControllerItem.Reset:
                    return "  ";
                case ControllerItem.Up:
                    return "L/Stick Up";
                case ControllerItem.Down:
                    return "L/Stick Down";
                case ControllerItem.Left:
                    return "L/Stick Left";
                case ControllerItem.Right:
                    return "L/Stick Right";
                case ControllerItem.LeftShoulder:
                    return "  ";
                case ControllerItem.RightShoulder:
                    return "  ";
                case ControllerItem.MoveSlow:
                    return "  ";
                case ControllerItem.MoveVert:
                    return "L/Stick Up/Down";
                case ControllerItem.MoveHoriz:
                    return "L/Stick Left/Right";
                case ControllerItem.MoveVert2:
                    return "R/Stick Up/Down";
                case ControllerItem.MoveHoriz2:
                    return "R/Stick Left/Right";
                case ControllerItem.MovementString:
                    return "    ";
                case ControllerItem.MovementString2:
                    return "    ";
            }
            throw new Exception( "Unkown ControllerItem value!" );
        }

        string ReplaceInString(string inStr, int at, char with)
        {
            return inStr.Substring(0, at) + with + inStr.Substring(at + 1);
        }


        /// <summary>
        /// Call once per frame after Update; keyboard edits are edge-triggered on keys that were up
        /// in the previous snapshot, so held keys do not repeat.
        /// </summary>
        public void UpdateStringInput()
        {
            if ( !UsingGamepad )
            {
                //keyboard input
                foreach (Keys key in keys.GetPressedKeys())
                {
                    // Clamps before each key because the buffer may have been replaced through
                    // InputString or SetPlayerName since the cursor was last set.
                    inputStringCursor = Math.Max(Math.Min(inputStringCursor, inputString.Length), 0);
                    if (oldKeys.IsKeyUp(key))
                    {
                        switch (key)
                        {
                            case Keys.Left:
                                // Going through InputStringCursor lets the getter clamp before and
                                // after the step; a result of -1 is pulled back to 0 on the next
                                // read.
                                --InputStringCursor;
                                continue;


                            case Keys.Right:
                                ++InputStringCursor;
                                continue;

                            case Keys.Space:
                                // A space is never inserted into an empty buffer, so a name cannot
                                // start with one typed first.
                                if (inputString.Length > 0)
                                {
                                    inputString = inputString.Insert(InputStringCursor, " ");
                                    ++InputStringCursor;
                                }
                                continue;

                            case Keys.Back:
                                {
                                    // Deletes the character before the cursor and moves back one;
                                    // at position 0 nothing happens.
                                    if ( InputStringCursor > 0 )
                                    {
                                        inputString = inputString.Remove(InputStringCursor - 1, 1);
                                        --InputStringCursor;
                                    }
                                    continue;
                                }
                            case Keys.Enter:
                                // Enter is swallowed here so it never reaches KeyToChar;
                                // confirming the text is left to the caller.
                                continue;
                        }

                        // Caps lock is always passed as false, so only shift chooses the letter
                        // case; keys that KeyToChar cannot map return '\0' and are ignored.
                        char c = KeyToChar(key, keys.IsKeyDown(Keys.LeftShift) || keys.IsKeyDown(Keys.RightShift), false);
                        if (c != '\0')
                        {
                            inputString = inputString.Insert( InputStringCursor, c.ToString() );
                            ++InputStringCursor;
                        }
                    }
                }
            }
            else
            {
                //gamepad input
                SetThreshHold(InputThreshHold);
                const string allChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz!?/|\\_+-=@#$%^&*~[]{}()<>'`\":;,.0123456789";
                // Gamepad editing always acts on the last character, so the buffer is seeded with
                // one character when empty.
                if ( inputString.Length == 0 )
                {
                    inputString = "A";
                }
                if (IsKeyPressed(ControllerItem.Right))
                {
                    // Right duplicates the last character, giving at most 10 characters; Left
                    // removes the last one but never empties the buffer.
                    if (inputString.Length < 10)
                    {
                        inputString = inputString + inputString[inputString.Length - 1];
                    }
                }
                else if (IsKeyPressed(ControllerItem.Left))
                {
                    if (inputString.Length > 1)
                    {
                        inputString = inputString.Substring(0, inputString.Length - 1);
                    }
                }
                else if (IsKeyPressed(ControllerItem.Up))
                {
                    // Steps the last character forward in allChars, wrapping from the final entry
                    // back to the first; a character not in allChars gives IndexOf -1, which steps
                    // to index 0.
                    int curIndex = allChars.IndexOf(inputString[inputString.Length - 1]);
                    ++curIndex;
                    if (curIndex == allChars.Length)
                    {
                        curIndex = 0;
                    }
                    inputString = inputString.Substring(0, inputString.Length - 1) + allChars[curIndex];
                }
                else if (IsKeyPressed(ControllerItem.Down))
                {
                    // Steps backward with wrap; from index 0 or from a character not in allChars
                    // (index -1, stepped to -2) the result is the last entry.
                    int curIndex = allChars.IndexOf(inputString[inputString.Length - 1]);
                    --curIndex;
                    if (curIndex < 0)
                    {
                        curIndex = allChars.Length - 1;
                    }
                    inputString = inputString.Substring(0, inputString.Length - 1) + allChars[curIndex];
                }
                ResetThreshHold();
            }
        }

        /// <summary>
        /// Connection state of this frame's gamepad snapshot; it chooses gamepad or keyboard in
        /// Update, UpdateStringInput and GetKeyValue.
        /// </summary>
        public bool UsingGamepad { get { return gpad.IsConnected; } }

        /// <summary>
        /// Returns 0 or 1 for buttons, -1 to 1 for stick axes and 0 to 1 for directions and
        /// triggers. useOld selects the previous snapshot, and the source is chosen by that
        /// snapshot's own connection state. Items not handled by the chosen source throw.
        /// </summary>
        float GetKeyValue( ControllerItem item, bool useOld )
        {
            if ( ( !useOld && UsingGamepad ) || ( useOld && oldGPad.IsConnected ) )
            {
                //gamepad input
                GamePadState gPadToUse = gpad;
                if ( useOld )
                    gPadToUse = oldGPad;
                switch ( item )
                {
                    case ControllerItem.Ok:
                        return gPadToUse.IsButtonDown( Buttons.A ) ? 1 : 0;
                    case ControllerItem.Cancel:
                        return gPadToUse.IsButtonDown( Buttons.B ) ? 1 : 0;
                    case ControllerItem.Pause:
                        return gPadToUse.IsButtonDown( Buttons.Start ) ? 1 : 0;
                    case ControllerItem.Replay:
                        return gPadToUse.IsButtonDown( Buttons.Y ) ? 1 : 0;
                    case ControllerItem.Reset:
                        return gPadToUse.IsButtonDown( Buttons.X ) ? 1 : 0;
                    case ControllerItem.MoveVert:
                        return gPadToUse.ThumbSticks.Left.Y;
                    case ControllerItem.MoveHoriz:
                        return gPadToUse.ThumbSticks.Left.X;
                    case ControllerItem.MoveVert2:
                        return gPadToUse.ThumbSticks.Right.Y;
                    case ControllerItem.MoveHoriz2:
                        return gPadToUse.ThumbSticks.Right.X;
                    case ControllerItem.Up:
                        // A D-pad press gives a full 1; otherwise only the positive part of the
                        // matching stick axis counts, so pushing the stick down gives 0 for Up.
                        return gPadToUse.DPad.Up == ButtonState.Pressed ? 1 : Math.Max( 0, gPadToUse.ThumbSticks.Left.Y );
                    case ControllerItem.Down:
                        return gPadToUse.DPad.Down == ButtonState.Pressed ? 1 : Math.Max( 0, -gPadToUse.ThumbSticks.Left.Y );
                    case ControllerItem.Left:
                        return gPadToUse.DPad.Left == ButtonState.Pressed ? 1 : Math.Max( 0, -gPadToUse.ThumbSticks.Left.X );
                    case ControllerItem.Right:
                        return gPadToUse.DPad.Right == ButtonState.Pressed ? 1 : Math.Max( 0, gPadToUse.ThumbSticks.Left.X );
                    case ControllerItem.LeftShoulder:
                        return Math.Max( 0, gPadToUse.Triggers.Left );
                    case ControllerItem.RightShoulder:
                        return Math.Max( 0, gPadToUse.Triggers.Right );
                    case ControllerItem.MoveSlow:
                        // MoveSlow reads the same A button as Ok, so both report together on a
                        // gamepad.
                        return gPadToUse.IsButtonDown( Buttons.A ) ? 1 : 0;
                }
            }
            else
            {
                //keyboard input
                KeyboardState keysToUse = keys;
                if ( useOld )
                    keysToUse = oldKeys;
                // Accumulator so opposite keys held together cancel to 0.
                float output = 0.0f;

                switch ( item )
                {
                    case ControllerItem.Ok:
                        return keysToUse.IsKeyDown( Keys.Space ) ? 1 : 0;
                    case ControllerItem.Cancel:
                        return keysToUse.IsKeyDown( Keys.Escape ) ? 1 : 0;
                    case ControllerItem.Pause:
                        return keysToUse.IsKeyDown( Keys.Enter ) ? 1 : 0;
                    case ControllerItem.Replay:
                        return keysToUse.IsKeyDown( Keys.Tab ) ? 1 : 0;
                    case ControllerItem.Reset:
                        return keysToUse.IsKeyDown( Keys.R ) ? 1 : 0;
                    case ControllerItem.MoveVert:
                        // With one player the arrow keys move; with more, each slot has its own
                        // key cluster, and slot 3 shares the arrows. Values use the current
                        // scaleKeyboardVel even when reading the old snapshot.
                        if (Game.Instance.GetNumPlayers() == 1) {
                            output += keysToUse.IsKeyDown(Keys.Up) ? scaleKeyboardVel : 0;
                            output -= keysToUse.IsKeyDown(Keys.Down) ? scaleKeyboardVel : 0;
                        }
                        else if (playerNum == 0) {
                            output += keysToUse.IsKeyDown(Keys.W) ? scaleKeyboardVel : 0;
                            output -= keysToUse.IsKeyDown(Keys.S) ? scaleKeyboardVel : 0;
                        }
                        else if (playerNum == 1) {
                            output += keysToUse.IsKeyDown(Keys.Y) ? scaleKeyboardVel : 0;
                            output -= keysToUse.IsKeyDown(Keys.H) ? scaleKeyboardVel : 0;
                        }
                        else if (playerNum == 2) {
                            output += keysToUse.IsKeyDown(Keys.P) ? scaleKeyboardVel : 0;
                            output -= keysToUse.IsKeyDown(Keys.OemSemicolon) ? scaleKeyboardVel : 0;
                        }
                        else if (playerNum == 3) {
                            output += keysToUse.IsKeyDown(Keys.Up) ? scaleKeyboardVel : 0;
                            output -= keysToUse.IsKeyDown(Keys.Down) ? scaleKeyboardVel : 0;
                        }
                        return output;
                    case ControllerItem.MoveHoriz:
                        if (Game.Instance.GetNumPlayers() == 1) {
                            output += keysToUse.IsKeyDown(Keys.Right) ? scaleKeyboardVel : 0;
                            output -= keysToUse.IsKeyDown(Keys.Left) ? scaleKeyboardVel : 0;
                        }
                        else if (playerNum == 0) {
                            output += keysToUse.IsKeyDown(Keys.D) ? scaleKeyboardVel : 0;
                            output -= keysToUse.IsKeyDown(Keys.A) ? scaleKeyboardVel : 0;
                        }
                        else if (playerNum == 1) {
                            output += keysToUse.IsKeyDown(Keys.J) ? scaleKeyboardVel : 0;
                            output -= keysToUse.IsKeyDown(Keys.G) ? scaleKeyboardVel : 0;
                        }
                        else if (playerNum == 2) {
                            output += keysToUse.IsKeyDown(Keys.OemQuotes) ? scaleKeyboardVel : 0;
                            output -= keysToUse.IsKeyDown(Keys.L) ? scaleKeyboardVel : 0;
                        }
                        else if (playerNum == 3) {
                            output += keysToUse.IsKeyDown(Keys.Right) ? scaleKeyboardVel : 0;
                            output -= keysToUse.IsKeyDown(Keys.Left) ? scaleKeyboardVel : 0;
                        }
                        return output;
                    case ControllerItem.MoveVert2:
                        // The keyboard has no second stick, so both second-stick axes read 0.
                        return 0;
                    case ControllerItem.MoveHoriz2:
                        return 0;
                    case ControllerItem.Up:
                        // Direction items on the keyboard always use the arrow keys for every
                        // player and are not scaled.
                        return keysToUse.IsKeyDown( Keys.Up ) ? 1 : 0;
                    case ControllerItem.Down:
                        return keysToUse.IsKeyDown( Keys.Down ) ? 1 : 0;
                    case ControllerItem.Left:
                        return keysToUse.IsKeyDown( Keys.Left ) ? 1 : 0;
                    case ControllerItem.Right:
                        return keysToUse.IsKeyDown( Keys.Right ) ? 1 : 0;
                    case ControllerItem.LeftShoulder:
                        return keysToUse.IsKeyDown( Keys.Q ) ? 1 : 0;
                    case ControllerItem.RightShoulder:
                        return keysToUse.IsKeyDown( Keys.E ) ? 1 : 0;
                    case ControllerItem.MoveSlow:
                        return keysToUse.IsKeyDown( Keys.Space ) ? 1 : 0;
                }
            }
            
            // Reached only when the chosen source's switch has no case for the item.
            throw new Exception( "Unknown ControllerItem value!" );
        }

        public float GetKeyValue( ControllerItem item )
        {
            return GetKeyValue( item, false );
        }

        public float GetOldKeyValue( ControllerItem item )
        {
            return GetKeyValue( item, true );
        }

        public bool IsKeyDown( ControllerItem item )
        {
            // Strictly greater than the threshold: a value exactly equal to it counts as up.
            return GetKeyValue( item, false ) > ThreshHold;
        }

        public bool IsKeyUp( ControllerItem item )
        {
            return !IsKeyDown( item );
        }

        public bool IsKeyPressed( ControllerItem item )
        {
            // True only on the first frame the value rises above the threshold, judged against the
            // previous snapshot.
            return ( IsKeyDown( item ) && GetKeyValue( item, true ) <= ThreshHold );
        }

        public bool IsKeyReleased( ControllerItem item )
        {
            // True only on the first frame the value falls to or below the threshold after being
            // above it.
            return ( !IsKeyDown( item ) && GetKeyValue( item, true ) > ThreshHold );
        }

        public string InputString { get { return inputString; } set { inputString = value; } }

        /// <summary>
        /// Maps a key to the character it types on a US-style layout, returning '\0' for keys with
        /// no mapping.
        /// </summary>
        public static char KeyToChar( Keys key, bool shiftDown, bool capsLockState )
        {
            char[,] numbers ={  { '0', ')' },
                                { '1', '!' },
                                { '2', '@' },
                                { '3', '#' },
                                { '4', '$' },
                                { '5', '%' },
                                { '6', '^' },
                                { '7', '&' },
                                { '8', '*' },
                                { '9', '(' } };
            switch ( key )
            {
                case Keys.D0:
                case Keys.D1:
                case Keys.D2:
                case Keys.D3:
                case Keys.D4:
                case Keys.D5:
                case Keys.D6:
                case Keys.D7:
                case Keys.D8:
                case Keys.D9:
                    // Keys.D0 to Keys.D9 have values 48 to 57, so subtracting 48 gives the row;
                    // shift picks column 1. Example: Keys.D3 with shift gives row 3, column 1,
                    // which is '#'.
                    return numbers[(int)( key ) - 48, shiftDown ? 1 : 0];
                case Keys.A:
                case Keys.B:
                case Keys.C:
                case Keys.D:
                case Keys.E:
                case Keys.F:
                case Keys.G:
                case Keys.H:
                case Keys.I:
                case Keys.J:
                case Keys.K:
                case Keys.L:
                case Keys.M:
                case Keys.N:
                case Keys.O:
                case Keys.P:
                case Keys.Q:
                case Keys.R:
                case Keys.S:
                case Keys.T:
                case Keys.U:
                case Keys.V:
                case Keys.W:
                case Keys.X:
                case Keys.Y:
                case Keys.Z:
                    // Letter keys' enum names are the letter itself; shift and caps lock cancel
                    // each other, so uppercase results when exactly one is set.
                    return ( shiftDown ^ capsLockState ) ? key.ToString().ToUpper()[0] : key.ToString().ToLower()[0];
                case Keys.OemTilde:
                    return shiftDown ? '~' : '`';
                case Keys.OemMinus:
                    return shiftDown ? '_' : '-';
                case Keys.OemPlus:
                    return shiftDown ? '+' : '=';
                case Keys.OemPipe:
                    return shiftDown ? '|' : '\\';
                case Keys.OemQuestion:
                    return shiftDown ? '?' : '/';
                case Keys.OemOpenBrackets:
                    return shiftDown ? '{' : '[';
                case Keys.OemCloseBrackets:
                    return shiftDown ? '}' : ']';
                case Keys.OemPeriod:
                    return shiftDown ? '>' : '.';
                case Keys.OemComma:
                    return shiftDown ? '<' : ',';
                case Keys.OemSemicolon:
                    return shiftDown ? ':' : ';';
                case Keys.OemQuotes:
                    return shiftDown ? '"' : '\'';

            }

            return '\0';
        }

        /// <summary>
        /// Affects every threshold query on this controller until ResetThreshHold restores the
        /// default.
        /// </summary>
        public void SetThreshHold(float thresh)
        {
            ThreshHold = thresh;
        }

        public void ResetThreshHold()
        {
            ThreshHold = DefaultThreshHold;
        }

        /// <summary>
        /// Replaces the whole buffer without moving the cursor; the cursor is clamped to the new
        /// length on its next use.
        /// </summary>
        public void SetPlayerName(string name)
        {
            InputString = name;
        }

        /// <summary>
        /// Idle seconds as tracked by Update; it is 0 on any frame in which movement was seen.
        /// </summary>
        public float GetTimeSinceLastMovement() { return TimeSinceLastMovement; }
    }
}
