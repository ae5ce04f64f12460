/*
 * Fakes keyboard state through GameFixture.SetKeys and drives the static GUI Manager, a Sprite, an
 * Input and Profile one update at a time, checking the state after each step. The GUI tests add
 * their panel to the Manager and take it out again in finally, so later tests start with no
 * leftover controls.
 */
using System.IO;
using Ixrero;
using Ixrero.GUI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Echoes.Tests
{
    /// <summary>The Calrinia parts the game does not drive (CalriniaDemo's): GUI focus and presses, sprite files and
    /// animation, the Input mask, Profile's report.</summary>
    [Collection("Game")]
    public class CalriniaUiTests
    {
        /// <summary>
        /// The shared Game from the collection fixture; the sprite test takes its
        /// GraphicsDeviceManager.
        /// </summary>
        readonly GameFixture fixture;

        public CalriniaUiTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>Holds the keys for one GUI update, then lets them go for another (which ends the key repeat wait).</summary>
        static void Press(params Keys[] keys)
        {
            GameFixture.SetKeys(keys);
            Manager.Update(16);
            GameFixture.SetKeys();
            Manager.Update(16);
        }

        [Fact]
        public void UpAndDownMoveTheFocusAndTheFocusedButtonFiresOnItsUIButtonsKey()
        {
            Panel panel = new Panel();
            Button hello = new Button(), goodbye = new Button();
            panel.AddControl(hello);
            // The text field sits between the two buttons, and Down from hello lands on goodbye.
            panel.AddControl(new TextField());
            panel.AddControl(goodbye);
            Manager.AddControl(panel);
            UIButtons pressed = UIButtons.BUTTON_NONE;
            goodbye.ButtonPress += (source, buttons) => pressed = buttons;
            try
            {
                hello.Focused = true;
                Press(Keys.Down);
                Assert.Same(goodbye, Manager.ActiveControl);
                Assert.False(hello.Focused);
                // Enter reaches the focused button as BUTTON_A, and X reaches it as BUTTON_X.
                Press(Keys.Enter);
                Assert.Equal(UIButtons.BUTTON_A, pressed);
                Press(Keys.X);
                Assert.Equal(UIButtons.BUTTON_X, pressed);
                Press(Keys.Up);
                Assert.True(hello.Focused);

                // Unfocusing a control that is not active leaves the active one in place;
                // unfocusing the active one leaves no control active.
                goodbye.Focused = false;
                Assert.Same(hello, Manager.ActiveControl);
                hello.Focused = false;
                Assert.Null(Manager.ActiveControl);
            }
            finally
            {
                Manager.Controls.Remove(panel);
            }
        }

        [Fact]
        public void UpAndDownMoveTheFocusIntoAndOutOfANestedPanel()
        {
            Panel panel = new Panel(), nested = new Panel();
            Button first = new Button(), inner = new Button(), last = new Button();
            panel.AddControl(first);
            panel.AddControl(nested);
            nested.AddControl(inner);
            panel.AddControl(last);
            Manager.AddControl(panel);
            try
            {
                first.Focused = true;
                Press(Keys.Down);
                // Down from first enters the nested panel, Down again leaves it for last, and Up
                // goes back into it.
                Assert.Same(inner, Manager.ActiveControl);
                Press(Keys.Down);
                Assert.Same(last, Manager.ActiveControl);
                Press(Keys.Up);
                Assert.Same(inner, Manager.ActiveControl);
            }
            finally
            {
                Manager.Controls.Remove(panel);
                // Cleared as well, so the next test does not start with focus on a removed button.
                Manager.ActiveControl = null;
            }
        }

        [Fact]
        public void ASpriteFileIsReadWithItsFramesBoxesAndAnimationsAndItsSpritePlaysThem()
        {
            string file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "two.sprite");
            using (BinaryWriter writer = new BinaryWriter(File.Create(file)))
            {
                // 2x1 pixels, 2 frames, 1 animation, 1 box
                writer.Write(2); writer.Write(1); writer.Write(2); writer.Write(1); writer.Write(1);
                // Frame 0's pixels as RGBA bytes, 4 per pixel; the first pixel, (255,0,0,255),
                // reads back as (1,0,0,1).
                writer.Write(new byte[] { 255, 0, 0, 255, 0, 0, 0, 0 });
                // In frame 1 the second pixel, (0,0,255,128), reads back as (0,0,1,128/255).
                writer.Write(new byte[] { 0, 255, 0, 255, 0, 0, 255, 128 });
                // The box is four ints, and the last of them comes back as right.
                writer.Write(1); writer.Write(0); writer.Write(0); writer.Write(2);
                // the animation: 2 frames, not looping; frame 1 for 6/60 s, then frame 0 for 3/60 s
                writer.Write(2); writer.Write(0);
                // Each animation frame is a frame index, a time in 60ths of a second and 24 zero
                // bytes.
                writer.Write(1); writer.Write(6f); writer.Write(new byte[24]);
                writer.Write(0); writer.Write(3f); writer.Write(new byte[24]);
            }
            SpriteData data = new SpriteData();
            data.LoadFromFile(file);
            Assert.Equal(new Vector4(1, 0, 0, 1), data.frames[0].frame_buffer[0]);
            Assert.Equal(new Vector4(0, 0, 1, 128 / 255f), data.frames[1].frame_buffer[1]);
            Assert.Equal(2, data.bboxes[0].right);
            Assert.False(data.animations[0].loops);
            Assert.Equal(3f, data.animations[0].anim_frames[1].frame_time);

            Sprite sprite = new Sprite(data);
            sprite.PlayAnimation(0);
            GraphicsDeviceManager graphics = fixture.Game.GraphicsManager;
            // Each update advances 1/60 s.
            GameTime frame = new GameTime(System.TimeSpan.Zero, System.TimeSpan.FromSeconds(1 / 60.0));
            for (int i = 0; i < 5; i++)
            {
                sprite.Update(frame, graphics);
            }
            // After 5/60 s the first animation frame, which lasts 6/60 s, still shows frame 1.
            Assert.Equal(1, sprite.GetCurrentFrameIndex());
            sprite.Update(frame, graphics);
            sprite.Update(frame, graphics);
            // At 7/60 s the second animation frame shows frame 0, and it lasts until 9/60 s.
            Assert.Equal(0, sprite.GetCurrentFrameIndex());
            for (int i = 0; i < 5; i++)
            {
                sprite.Update(frame, graphics);
            }
            Assert.Equal(1, sprite.GetCurrentAnimationFrame());
            // At 12/60 s the animation is past its end; since it does not loop, it stays on its
            // last animation frame and play_status reads 0.
            Assert.Equal(0, sprite.play_status);
        }

        [Fact]
        public void InputIsPressedOnTheFirstFrameAKeyIsDownAndReleasedOnTheFrameItGoesUp()
        {
            Input input = new Input(PlayerIndex.One, true);
            GameTime frame = new GameTime();
            // S is read as BUTTON_A.
            GameFixture.SetKeys(Keys.S);
            // Pressed holds only on the first frame the key is down, and released only on the
            // first frame it is up.
            input.Update(frame);
            Assert.True(input.IsPressed(Input.ButtonValues.BUTTON_A) && input.IsDown(Input.ButtonValues.BUTTON_A));
            input.Update(frame);
            Assert.False(input.IsPressed(Input.ButtonValues.BUTTON_A));
            Assert.True(input.IsDown(Input.ButtonValues.BUTTON_A));
            GameFixture.SetKeys();
            input.Update(frame);
            Assert.True(input.IsReleased(Input.ButtonValues.BUTTON_A));
            Assert.Equal(0u, input.GetAllDown());
            input.Update(frame);
            Assert.False(input.IsReleased(Input.ButtonValues.BUTTON_A));
        }

        [Fact]
        public void DisabledInputReportsNoKeyDown()
        {
            Input input = new Input(PlayerIndex.One, true);
            // While disabled, the held S key shows neither as pressed nor as down.
            input.SetEnabled(false);
            GameFixture.SetKeys(Keys.S);
            input.Update(new GameTime());
            // Keys are released before the assert so that no key stays held for other tests.
            GameFixture.SetKeys();
            Assert.False(input.IsPressed(Input.ButtonValues.BUTTON_A) || input.IsDown(Input.ButtonValues.BUTTON_A));
        }

        [Fact]
        public void ProfilesReportHoldsTheTimedSlot()
        {
            string report = Path.Combine(Directory.CreateTempSubdirectory().FullName, "profile.txt");
            // One profile loop with slot 7 timed twice gives 2 updates this frame, 1 frame in all
            // and an average of 2.
            Profile.BeginProfileUpdateLoop();
            for (int i = 0; i < 2; i++)
            {
                Profile.BeginProfile(7);
                Profile.EndProfile(7);
            }
            Profile.EndProfileUpdateLoop();
            // The slot's name heads the report between dashes.
            Profile.OutputProfileStatsToFile(7, "Slot seven", report);
            string text = File.ReadAllText(report);
            Assert.Contains("------------ Slot seven ------------", text);
            Assert.Contains("Times Updated This Frame: 2", text);
            Assert.Contains("Total Frames Updated: 1", text);
            Assert.Contains("Average Times Updated Per Frame: 2", text);
        }
    }
}
