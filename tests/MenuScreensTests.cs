/*
 * Drives the menu by key presses on the running game and checks which screen is on top after each
 * step. Rows are reached by counting Down presses from where ShowMenu leaves the selection, so
 * these counts depend on the order of the rows. The options test reads the global StorageManager
 * right after each change. It then loads a fresh StorageManager from disk to show that leaving the
 * screen saved the values. The credits test also toggles full screen twice, so the display ends as
 * it started.
 */
using Microsoft.Xna.Framework.Input;
using SpaceFighter4;
using SpaceFighter4.Managers;
using SpaceFighter4.Screens;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The screens reached from the menu: options (J05-J10), controls (J11), credits (J12), and
    /// the full-screen key (J17).
    /// </summary>
    [Collection("Game")]
    public class MenuScreensTests
    {
        private readonly GameFixture mGame;

        public MenuScreensTests(GameFixture game)
        {
            mGame = game;
        }

        private Screen Top()
        {
            // Game state is read inside Run, like every other read here.
            return mGame.Run(() => mGame.TopScreen);
        }

        [Fact]
        public void OptionsChangeSettingsAtOnceOpenControlsAndAreSavedOnLeaving()
        {
            bool invert = Globals.mStorageManager.InvertYAxis;
            int music = Globals.mStorageManager.MusicVolume;
            mGame.ShowMenu();
            mGame.Press(Keys.Down);
            mGame.Press(Keys.Enter);
            Assert.IsType<OptionsScreen>(Top());

            // Right on the first options row flips Invert Y Axis at once.
            mGame.Press(Keys.Right);
            Assert.Equal(!invert, Globals.mStorageManager.InvertYAxis);
            mGame.Press(Keys.Down);
            mGame.Press(Keys.Down);
            mGame.Press(Keys.Down);
            // The direction keeps the value in range: from 4 the volume goes Left, otherwise
            // Right, so 4 is taken as the top step.
            mGame.Press(music == 4 ? Keys.Left : Keys.Right);
            int changed = Globals.mStorageManager.MusicVolume;
            Assert.NotEqual(music, changed);
            // The audio manager gets a quarter per stored step; a stored 3 gives 0.75.
            Assert.Equal(changed * 0.25f, Globals.mAudioManager.MusicVolume);

            mGame.Press(Keys.Down);
            mGame.Press(Keys.Down);
            mGame.Press(Keys.Enter);
            Assert.IsType<ControllerScreen>(Top());
            mGame.Press(Keys.Escape);
            Assert.IsType<OptionsScreen>(Top());
            mGame.Press(Keys.Escape);
            Assert.IsType<MenuScreen>(Top());

            // A new StorageManager reads the save file, so matching values show that leaving the
            // options screen wrote them.
            StorageManager saved = new StorageManager();
            saved.BeginLoad();
            saved.Update();
            Assert.Equal(!invert, saved.InvertYAxis);
            Assert.Equal(changed, saved.MusicVolume);
        }

        /// <summary>
        /// The flight controls follow Invert Y Axis from the moment the row changes.
        /// </summary>
        [Fact]
        public void InvertYAxisTurnsThePitchAtOnce()
        {
            mGame.ShowMenu();
            mGame.Press(Keys.Down);
            mGame.Press(Keys.Enter);
            // Left on this row toggles the setting too; the test reads the result instead of
            // assuming the starting value.
            mGame.Press(Keys.Left);
            bool invert = Globals.mStorageManager.InvertYAxis;
            mGame.Press(Keys.Escape);
            mGame.Hold(Keys.Up);
            try
            {
                mGame.Frames(1);
                // With Up held for one frame, pitch is 1, or -1 when the axis is inverted.
                Assert.Equal(invert ? -1f : 1f, mGame.Run(() => Globals.mInputManager.Pitch()));
            }
            finally
            {
                mGame.Release(Keys.Up);
            }
        }

        [Fact]
        public void CreditsRunUntilCancelledAndF11TogglesFullScreen()
        {
            mGame.ShowMenu();
            mGame.Press(Keys.Down);
            mGame.Press(Keys.Down);
            mGame.Press(Keys.Enter);
            Assert.IsType<CreditsScreen>(Top());
            // Thirty frames without input leave the credits up; only Escape closes them.
            mGame.Frames(30);
            Assert.IsType<CreditsScreen>(Top());
            mGame.Press(Keys.Escape);
            Assert.IsType<MenuScreen>(Top());

            // The starting state is read so the toggle is checked from either side, and the second
            // F11 puts it back for later tests.
            bool fullScreen = Globals.mGraphicsDeviceManager.IsFullScreen;
            mGame.Press(Keys.F11);
            Assert.Equal(!fullScreen, Globals.mGraphicsDeviceManager.IsFullScreen);
            mGame.Press(Keys.F11);
            Assert.Equal(fullScreen, Globals.mGraphicsDeviceManager.IsFullScreen);
        }
    }
}
