using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using App.Input;
using Xunit;

namespace AppTests
{
    public class KeyChordTests
    {
        [Fact]
        public void KeyRunsItsCommandWhenReleasedWithTheCursorPosition()
        {
            var keyboard = new KeyboardTracker();
            var tracer = new Tracer(keyboard);
            var runs = new List<Geometry.InputEventArgs>();
            tracer.Create("Pause", Keys.P, args => runs.Add(args));

            keyboard.Update(new KeyboardState(Keys.P), new Vector2(3f, 4f));
            Assert.Empty(runs);
            keyboard.Update(new KeyboardState(), new Vector2(3f, 4f));
            Assert.Single(runs);
            Assert.Equal(Geometry.Mode.Backward, runs[0].Action);
            Assert.Equal(new Vector2(3f, 4f), runs[0].Position);
        }

        [Fact]
        public void ChordTakesItsKeysFromSingleKeyCommandsAndHeldCommandsStartAndStop()
        {
            var keyboard = new KeyboardTracker();
            var tracer = new Tracer(keyboard);
            var log = new List<string>();
            tracer.Create("Save", new KeyCombo((InputKey)Keys.LeftControl, (InputKey)Keys.S), args => log.Add("Save"));
            tracer.Create("Stop", Keys.S, args => log.Add("S"));
            tracer.Create("Thrust", Keys.Space, args => log.Add("thrust on"), args => log.Add("thrust off"));

            keyboard.Update(new KeyboardState(Keys.LeftControl), Vector2.Zero);
            keyboard.Update(new KeyboardState(Keys.LeftControl, Keys.S), Vector2.Zero);
            keyboard.Update(new KeyboardState(Keys.LeftControl), Vector2.Zero);
            keyboard.Update(new KeyboardState(), Vector2.Zero);
            keyboard.Update(new KeyboardState(Keys.S), Vector2.Zero);
            keyboard.Update(new KeyboardState(), Vector2.Zero);
            Assert.Equal(new[] { "Save", "S" }, log);

            log.Clear();
            keyboard.Update(new KeyboardState(Keys.Space), Vector2.Zero);
            keyboard.Update(new KeyboardState(Keys.Space), Vector2.Zero);
            keyboard.Update(new KeyboardState(), Vector2.Zero);
            Assert.Equal(new[] { "thrust on", "thrust off" }, log);
        }

        [Fact]
        public void AChordStartedByOneOfItsCommandsIsStoppedWhenItsKeyComesUp()
        {
            var keyboard = new KeyboardTracker();
            var tracer = new Tracer(keyboard);
            var log = new List<string>();
            var chord = new KeyCombo((InputKey)Keys.LeftControl, (InputKey)Keys.S);
            tracer.Create("Hold", chord, args => log.Add("hold on"), args => log.Add("hold off"));
            tracer.Create("Save", chord, args => log.Add("Save"));

            keyboard.Update(new KeyboardState(Keys.LeftControl), Vector2.Zero);
            keyboard.Update(new KeyboardState(Keys.LeftControl, Keys.S), Vector2.Zero);
            keyboard.Update(new KeyboardState(Keys.LeftControl), Vector2.Zero);
            Assert.Equal(new[] { "hold on", "Save", "hold off" }, log);
        }

        [Fact]
        public void ComboRules()
        {
            var combo = new KeyCombo();
            Assert.False(combo.IsValid());
            Assert.False(combo.IsUnique());
            Assert.True(combo.TryAdd((InputKey)Keys.A));
            Assert.False(combo.TryAdd((InputKey)Keys.A));
            Assert.True(combo.TryAdd((InputKey)Keys.B));
            Assert.True(combo.IsValid());
            Assert.True(combo.IsUnique());
            Assert.True(combo.Overlaps((InputKey)Keys.B));
            Assert.False(combo.Overlaps((InputKey)Keys.C));
            Assert.Equal(2, combo.CountFilled);
            Assert.True(combo.TryAdd((InputKey)Keys.C));
            Assert.True(combo.TryAdd((InputKey)Keys.D));
            Assert.Throws<InvalidOperationException>(() => combo.TryAdd((InputKey)Keys.E));
            Assert.True(new KeyCombo((InputKey)Keys.B, (InputKey)Keys.A).IsSubsetOf(combo));
            Assert.False(new KeyCombo((InputKey)Keys.A, (InputKey)Keys.E).IsSubsetOf(combo));
            Assert.Throws<ArgumentException>(() => combo.Initialize((InputKey)Keys.A, (InputKey)Keys.A));
        }
    }
}
