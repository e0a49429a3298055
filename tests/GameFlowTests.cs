using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using SpaceFighter4;
using SpaceFighter4.GameModes;
using SpaceFighter4.Managers;
using SpaceFighter4.Screens;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The screens as Game1 joins them: title, menu, loading, the game, pause, tips, game over
    /// (J01, J03, J04, J35, J36, J43, J14).
    /// </summary>
    [Collection("Game")]
    public class GameFlowTests
    {
        private readonly GameFixture mGame;

        public GameFlowTests(GameFixture game)
        {
            mGame = game;
        }

        [Fact]
        public void TitleScreenReachesTheMenuOnceStorageHasLoaded()
        {
            Assert.True(mGame.TitleWaitedForStorage);
            Assert.True(mGame.MenuAfterStorageLoad);
        }

        /// <summary>
        /// A reload asked for while the Guide is open waits for it to close, then finishes, and the
        /// menu takes input again.
        /// </summary>
        [Fact]
        public void StorageReloadAskedForUnderTheGuideFinishesOnceItCloses()
        {
            mGame.ShowMenu();
            mGame.Run(() =>
            {
                Guide.BeginShowKeyboardInput(PlayerIndex.One, "", "", "", null, null);
                Globals.mStorageManager.OnDeviceChanged(null, System.EventArgs.Empty);
            });
            mGame.Frames(2);
            Assert.False(Globals.mStorageManager.HasLoadedData);

            MethodInfo type = typeof(GameWindow).GetMethod("OnTextInput", BindingFlags.NonPublic | BindingFlags.Instance);
            mGame.Run(() => type.Invoke(mGame.Game.Window, new object[] { new TextInputEventArgs((char)27, Keys.Escape) }));
            mGame.Frames(2);
            Assert.False(Guide.IsVisible);
            Assert.True(Globals.mStorageManager.HasLoadedData);
            mGame.Press(Keys.Down);
            mGame.Press(Keys.Enter);
            Assert.IsType<OptionsScreen>(mGame.Run(() => mGame.TopScreen));
            mGame.ShowMenu();
        }

        [Fact]
        public void MenuStartsArcadeAndSurvivalOnlyOutsideTrial()
        {
            mGame.StartGame(0);
            Assert.Equal(GameState.Arcade, Globals.mCurrentGameState);
            Assert.Equal("Burning Ambition", Globals.mAudioManager.CurrentSong);

            // In trial the menu skips Survival: one row down is Options.
            mGame.ShowMenu();
            mGame.Press(Keys.Down);
            mGame.Press(Keys.Enter);
            Assert.IsType<OptionsScreen>(mGame.Run(() => mGame.TopScreen));

            Guide.SimulateTrialMode = false;
            try
            {
                mGame.StartGame(1);
                Assert.Equal(GameState.Survival, Globals.mCurrentGameState);
                Assert.Equal("SpaceIdea2", Globals.mAudioManager.CurrentSong);
            }
            finally
            {
                Guide.SimulateTrialMode = true;
                mGame.ShowMenu();
            }
        }

        [Fact]
        public void PauseAndHelpTipsFreezeTheGame()
        {
            mGame.StartGame(0);
            mGame.Frames(2);

            mGame.Press(Keys.P);
            Assert.True(Globals.mInputManager.paused);
            Assert.False(Globals.mAudioManager.Enabled);
            System.TimeSpan frozen = Arcade.mPhaseTimer;
            mGame.Frames(5);
            Assert.Equal(frozen, Arcade.mPhaseTimer);
            mGame.Press(Keys.P);
            Assert.False(Globals.mInputManager.paused);
            Assert.True(Globals.mAudioManager.Enabled);
            Assert.NotEqual(frozen, Arcade.mPhaseTimer);

            // A tip holds the game until Select, and is then gone for good.
            mGame.Run(() =>
            {
                Globals.tipKey = "Targeting";
                Globals.tipPause = true;
            });
            frozen = Arcade.mPhaseTimer;
            mGame.Frames(5);
            Assert.Equal(frozen, Arcade.mPhaseTimer);
            mGame.Press(Keys.Enter);
            Assert.False(Globals.tipPause);
            Assert.False(Globals.mTipDictionary.ContainsKey("Targeting"));
            Assert.False(Globals.mTipIMGDictionary.ContainsKey("Targeting"));
            mGame.ShowMenu();
        }

        [Fact]
        public void DeathRecordsTheScoreAndTheHighScoreTableLeadsBackToTheMenu()
        {
            mGame.StartGame(0);
            mGame.Run(() =>
            {
                Player player = MasterPoolManager.mSelf.PlayerList[0];
                player.Score = 4321;
                player.Kills = 7;
                player.PlayerShip.ApplyGeneralDamage(100000);
            });
            mGame.Frames(2);
            Assert.IsType<HighScoreScreen>(mGame.Run(() => mGame.TopScreen));
            PlayerScore score = Globals.mStorageManager.LastHighScore;
            Assert.Equal(4321, score.mScore);
            Assert.Equal(7, score.mKills);
            Assert.Same(score, Globals.mStorageManager.GetScore(GameState.Arcade, 0));

            // Input waits 5 s; then Y renames through the on-screen keyboard, typed into the window
            // over the default name.
            mGame.Frames(320, false);
            mGame.Press(Keys.Y);
            Assert.True(Guide.IsVisible);
            // As on a real key press, the Enter that ends the typing is held down as it is typed:
            // it must not also count as Select for the table.
            MethodInfo type = typeof(GameWindow).GetMethod("OnTextInput", BindingFlags.NonPublic | BindingFlags.Instance);
            mGame.Run(() =>
            {
                foreach (char c in "\b\b\b\b\b\bAce")
                {
                    type.Invoke(mGame.Game.Window, new object[] { new TextInputEventArgs(c) });
                }
            });
            mGame.Hold(Keys.Enter);
            mGame.Run(() => type.Invoke(mGame.Game.Window, new object[] { new TextInputEventArgs('\r', Keys.Enter) }));
            mGame.Frames(2);
            mGame.Release(Keys.Enter);
            mGame.Frames(1);
            Assert.Equal("Ace", score.mPlayerName);
            Assert.False(Guide.IsVisible);
            Assert.IsType<HighScoreScreen>(mGame.Run(() => mGame.TopScreen));

            // Select skips the game-over caption, then leaves the table.
            mGame.Press(Keys.Enter);
            Assert.IsType<HighScoreScreen>(mGame.Run(() => mGame.TopScreen));
            mGame.Press(Keys.Enter);
            Screen[] screens = mGame.Run(() => Globals.mScreenManager.GetScreens());
            Assert.IsType<MenuScreen>(Assert.Single(screens));
        }
    }
}
