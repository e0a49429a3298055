/*
 * Checks an InputManager that the test builds itself, not the game's shared one, against keys the
 * fixture holds down in the running game. The first test reads Select and Down across two
 * StartUpdate calls. It then drives AllowUpdate with hand-made game times. The second test flips
 * the stored rumble setting and reads back CurrentRumble. Each test puts back what it changed in a
 * finally block, so the shared fixture stays usable by later tests in the collection.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SpaceFighter4;
using SpaceFighter4.Managers;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// J08 and the menus' input rules, on an InputManager of the test's own.
    /// </summary>
    [Collection("Game")]
    public class InputManagerTests
    {
        private readonly GameFixture mGame;

        public InputManagerTests(GameFixture game)
        {
            mGame = game;
        }

        /// <summary>
        /// The total game time is the given milliseconds and the elapsed time is one 16 ms frame;
        /// AllowUpdate is only ever fed these totals.
        /// </summary>
        private static GameTime At(double milliseconds)
        {
            return new GameTime(TimeSpan.FromMilliseconds(milliseconds), TimeSpan.FromMilliseconds(16));
        }

        [Fact]
        public void HeldSelectFiresOnceAndHeldInputsRepeatOnlyAfterTheDelay()
        {
            InputManager input = new InputManager();
            mGame.Hold(Keys.Enter, Keys.Down);
            try
            {
                mGame.Run(() => input.StartUpdate());
                Assert.True(mGame.Run(() => input.Select()));
                Assert.True(mGame.Run(() => input.Down()));
                // A second StartUpdate begins a new frame with the same keys down, so Enter no
                // longer counts as a fresh press and Select is false, while held Down still reads
                // true.
                mGame.Run(() => input.StartUpdate());
                Assert.False(mGame.Run(() => input.Select()));
                Assert.True(mGame.Run(() => input.Down()));
            }
            finally
            {
                // Releasing in finally keeps a failed assertion from leaving keys held for the
                // next test.
                mGame.Release(Keys.Enter, Keys.Down);
            }

            // A fresh press passes at once; held, it repeats only once the delay has passed.
            Assert.True(input.AllowUpdate(At(1000)));
            // Worked case: after the fresh press is accepted at 1000 ms, a call at 1000 +
            // mRepeatDelay - 1 is still inside the delay, and one millisecond later it passes.
            Assert.False(input.AllowUpdate(At(1000 + InputManager.mRepeatDelay - 1)));
            Assert.True(input.AllowUpdate(At(1000 + InputManager.mRepeatDelay)));
            // With a second argument of 100, a call at 1300 is refused and one at 1350 is
            // accepted, each measured against the last accepted call.
            Assert.False(input.AllowUpdate(At(1300), 100));
            Assert.True(input.AllowUpdate(At(1350), 100));
            // Setting buttonReleased makes the next call count as a fresh press, so it passes only
            // 1 ms after the last accepted one.
            input.buttonReleased = true;
            Assert.True(input.AllowUpdate(At(1351)));
        }

        [Fact]
        public void RumbleIsSilentWhileDisabled()
        {
            InputManager input = new InputManager();
            // The storage manager is global, so its setting is saved here and restored in finally.
            bool enabled = Globals.mStorageManager.RumbleEnabled;
            try
            {
                Globals.mStorageManager.RumbleEnabled = false;
                mGame.Run(() => input.Rumble(0.5f));
                Assert.Equal(0f, input.CurrentRumble);

                Globals.mStorageManager.RumbleEnabled = true;
                mGame.Run(() => input.Rumble(0.5f));
                Assert.Equal(0.5f, input.CurrentRumble);
            }
            finally
            {
                Globals.mStorageManager.RumbleEnabled = enabled;
                // Rumble(0f) stops the rumble started by the enabled case.
                mGame.Run(() => input.Rumble(0f));
            }
        }
    }
}
