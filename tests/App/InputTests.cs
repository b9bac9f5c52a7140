using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using App.Input;
using Xunit;

namespace AppTests
{
    public class InputTests
    {
        static GamePadState Pad(params Buttons[] buttons)
        {
            return new GamePadState(Vector2.Zero, Vector2.Zero, 0f, 0f, buttons);
        }

        // One frame of ms milliseconds: last frame's pad and keyboard become the previous ones.
        static void Frame(InputHandler handler, ref InputSnapshot input, int ms, GamePadState pad, KeyboardState keys = default)
        {
            input.PreviousGamePad = input.GamePad;
            input.PreviousKeyboard = input.Keyboard;
            input.GamePad = pad;
            input.Keyboard = keys;
            handler.ProcessInput(new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(ms)), ref input);
        }

        [Fact]
        public void HeldButtonFiresOnPressThenRepeatsAtTheSetRate()
        {
            var handler = new DefaultInputHandler();
            int fired = 0;
            handler.BindButtonRepeat(Buttons.DPadDown, () => fired++);
            var input = new InputSnapshot();

            Frame(handler, ref input, 16, Pad(Buttons.DPadDown));
            Assert.Equal(1, fired);
            for (int i = 0; i < 4; i++)
                Frame(handler, ref input, 100, Pad(Buttons.DPadDown));
            Assert.Equal(1, fired);
            Frame(handler, ref input, 100, Pad(Buttons.DPadDown));   // 500 ms held
            Assert.Equal(2, fired);
            Frame(handler, ref input, 100, Pad(Buttons.DPadDown));
            Frame(handler, ref input, 100, Pad(Buttons.DPadDown));   // 200 ms later
            Assert.Equal(3, fired);
            Frame(handler, ref input, 100, Pad());
            Frame(handler, ref input, 16, Pad(Buttons.DPadDown));
            Assert.Equal(4, fired);
        }

        [Fact]
        public void BindingsFireOnEdgesAndADiagonalDPadDropsOnlyItsVerticalPress()
        {
            var handler = new DefaultInputHandler();
            var log = new List<string>();
            handler.BindButton(Buttons.DPadUp, () => log.Add("up"));
            handler.BindButton(Buttons.A, () => log.Add("A"), () => log.Add("A released"));
            handler.BindKey(Keys.Enter, () => log.Add("Enter"));
            handler.LeftTriggerChanged = value => log.Add("trigger " + value);
            var input = new InputSnapshot();

            var diagonal = new GamePadState(Vector2.Zero, Vector2.Zero, 0.5f, 0f, new[] { Buttons.DPadUp, Buttons.DPadLeft, Buttons.A });
            Frame(handler, ref input, 16, diagonal, new KeyboardState(Keys.Enter));
            Assert.Equal(new[] { "A", "Enter", "trigger 0.5" }, log);

            log.Clear();
            Frame(handler, ref input, 16, diagonal, new KeyboardState(Keys.Enter));
            Frame(handler, ref input, 16, Pad(Buttons.DPadUp));
            Assert.Equal(new[] { "trigger 0.5", "A released", "trigger 0" }, log);
        }

        [Fact]
        public void AxisBindingGetsTheStickValueOfItsButton()
        {
            var handler = new AxisInputHandler();
            var log = new List<string>();
            handler.BindAxis(Direction.North, value => log.Add("North " + value));
            handler.BindAxis(Direction.East, value => log.Add("East " + value));
            var input = new InputSnapshot();

            Frame(handler, ref input, 16, new GamePadState(new Vector2(0.5f, 0f), new Vector2(0f, 0.5f), 0f, 0f, new[] { Buttons.A }));
            Assert.Equal(new[] { "North 1.5" }, log);
        }

        [Fact]
        public void PromptTextsComeFromTheirBindings()
        {
            var prompts = new BindingCollection();
            prompts.Add(SlotId.Slot1, "Fire");
            prompts.Add(SlotId.Slot2, (context, player) => context + " " + player);

            Assert.Equal("Fire", prompts.Bindings[0].GetValue(null, PlayerIndex.One));
            Assert.Equal("Thrust Two", prompts.Bindings[1].GetValue("Thrust", PlayerIndex.Two));
        }

        sealed class Notes : ISequence
        {
            public readonly List<string> Calls = new List<string>();
            public void TryAdvance(float elapsed, float speed, out bool finished) { finished = false; }
            public void Seek(int index) { Calls.Add("Seek " + index); }
            public void Push(int index) { Calls.Add("Push " + index); }
            public void Pop(int index) { Calls.Add("Pop " + index); }
            public void Remove(int index) { Calls.Add("Remove " + index); }
        }

        static Notes Play(params GamePadState[] frames)
        {
            var guitar = new GuitarInputComponent();
            var notes = new Notes();
            guitar.SetNoteSink(notes);
            var input = new InputSnapshot();
            foreach (GamePadState pad in frames)
                Frame(guitar, ref input, 16, pad);
            return notes;
        }

        [Fact]
        public void StrumPlaysTheHeldFrets()
        {
            Notes notes = Play(Pad(Buttons.A, Buttons.DPadDown), Pad(Buttons.A, Buttons.DPadUp));
            Assert.Equal(new[] { "Push 1", "Pop 1" }, notes.Calls);
            notes = Play(Pad(Buttons.A, Buttons.B, Buttons.DPadDown), Pad(Buttons.A, Buttons.B, Buttons.DPadUp));
            Assert.Equal(new[] { "Push 2", "Push 1", "Pop 2", "Pop 1" }, notes.Calls);
        }

        [Fact]
        public void FretWithTheStickClickIsTheUpperOneAndAFretHeldAloneStaysTheLowerOne()
        {
            Assert.Equal(new[] { "Push 6" }, Play(Pad(Buttons.A, Buttons.LeftStick, Buttons.DPadDown)).Calls);
            Assert.Equal(new[] { "Push 1" }, Play(Pad(Buttons.A), Pad(Buttons.A), Pad(Buttons.A, Buttons.DPadDown)).Calls);
        }

        [Fact]
        public void SpinningTheRightStickStepsDetentsAndTurningBackStepsTheOtherWay()
        {
            float position = 0f;
            int lap = 0, steps;
            Vector2 previous = Vector2.Zero;
            int Turn(float angle)
            {
                Vector2 current = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
                LoadState state = GamePadController.StepRotation(current, previous, ref position, ref lap, out steps);
                previous = current;
                Assert.NotEqual(LoadState.Failed, state);
                return steps;
            }

            Turn(0f);
            int forward = 0, back = 0;
            for (int i = 1; i <= 14; i++)           // 6.3 rad on, a detent every 1.1 rad
                forward += Turn(i * 0.45f);
            for (int i = 13; i >= 7; i--)           // 3.15 rad back
                back += Turn(i * 0.45f);
            Assert.Equal(5, Math.Abs(forward));
            Assert.Equal(-2 * Math.Sign(forward), back);
            Assert.Equal(LoadState.Cancelled, GamePadController.StepRotation(Vector2.Zero, previous, ref position, ref lap, out steps));
        }

        [Fact]
        public void TurningTheLeftStickWhileAButtonIsHeldRotatesTheInput()
        {
            var stick = new StickInput();
            Assert.Equal(Priority.Low, GamePadController.ComputeRotation(Vector2.Zero, Vector2.UnitX, ref stick));
            Assert.Equal(Priority.Normal, GamePadController.ComputeRotation(Vector2.UnitX, Vector2.Zero, ref stick));
            Assert.Equal(Priority.High, GamePadController.ComputeRotation(Vector2.UnitY, Vector2.UnitX, ref stick));
            Assert.Equal(-MathHelper.PiOver2 * 50f, stick.InputX, 3);
        }

        [Fact]
        public void CentredStickHasNoDirectionAndAPushedOneAUnitDirection()
        {
            var stick = new StickInput();
            Vector2 direction;
            Assert.False(stick.TryGetDirection(out direction));
            Assert.Equal(Vector2.Zero, direction);
            stick.Direction = new Vector2(0f, 0.5f);
            Assert.True(stick.TryGetDirection(out direction));
            Assert.Equal(Vector2.UnitY, direction);
        }

        [Fact]
        public void KeyboardEntryGivesTheTextMadeSafeForAFileName()
        {
            var players = new PlayerInputManager(new GamePadAdapter());
            string text = null;
            players.ShowKeyboard(PlayerIndex.One, "Name", "Your name", " Ace/Pilot ", result => text = result, null);
            Assert.Equal("Ace-Pilot", text);
        }
    }
}
