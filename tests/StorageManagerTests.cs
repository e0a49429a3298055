/*
 * Tests StorageManager's high-score tables and save file. Each test instance points the storage
 * root, through an environment variable, at a new temporary folder, so it starts with no save
 * file. This class is not in the Game collection and uses no fixture. It swaps
 * Globals.mInputManager for a new one, because loading settings writes yInvert there. Dispose
 * restores the variable and the input manager and deletes the folder. Loaded follows the
 * BeginLoad-then-Update order that a load needs.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework.Storage;
using SpaceFighter4;
using SpaceFighter4.Managers;
using SpaceFighter4.Screens;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// J14, J15: the high-score rules and the save file, through the storage stand-in.
    /// </summary>
    public class StorageManagerTests : IDisposable
    {
        /// <summary>
        /// A Guid in the folder name keeps each test instance's files apart.
        /// </summary>
        private readonly string mRoot = Path.Combine(Path.GetTempPath(), "sf4-storage-" + Guid.NewGuid());
        /// <summary>
        /// The old value is kept for Dispose; if it was unset it is null, and setting null removes
        /// the variable again.
        /// </summary>
        private readonly string mOldRoot = Environment.GetEnvironmentVariable(StorageDevice.RootVariable);
        private readonly InputManager mOldInput = Globals.mInputManager;

        public StorageManagerTests()
        {
            Environment.SetEnvironmentVariable(StorageDevice.RootVariable, mRoot);
            Globals.mInputManager = new InputManager();
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable(StorageDevice.RootVariable, mOldRoot);
            Globals.mInputManager = mOldInput;
            if (Directory.Exists(mRoot))
            {
                Directory.Delete(mRoot, true);
            }
        }

        private static PlayerScore Score(GameState mode, int score, string name = "P")
        {
            // Every score has one kill; the name defaults to "P".
            return new PlayerScore { mGameType = mode, mPlayerName = name, mScore = score, mKills = 1 };
        }

        private static StorageManager Loaded()
        {
            StorageManager storage = new StorageManager();
            // BeginLoad starts the load and Update completes it; HasLoadedData confirms that it
            // finished.
            storage.BeginLoad();
            storage.Update();
            Assert.True(storage.HasLoadedData);
            return storage;
        }

        [Fact]
        public void ScoresKeepTenPerModeBestFirstAndDropZeroAndOtherModes()
        {
            StorageManager storage = new StorageManager();
            // A score of 0 is not placed, so LastHighScore stays null and the Arcade table stays
            // empty.
            storage.AddPlayerScore(Score(GameState.Arcade, 0));
            Assert.Null(storage.LastHighScore);
            Assert.Null(storage.GetScore(GameState.Arcade, 0));

            for (int i = 1; i <= 10; i++)
            {
                storage.AddPlayerScore(Score(GameState.Arcade, i * 100));
            }
            // A tie goes after the older equal score; the lowest drops off the end.
            PlayerScore tie = Score(GameState.Arcade, 500, "new");
            storage.AddPlayerScore(tie);
            Assert.Same(tie, storage.LastHighScore);
            Assert.Equal(1000, storage.GetScore(GameState.Arcade, 0).mScore);
            Assert.Equal("P", storage.GetScore(GameState.Arcade, 5).mPlayerName);
            Assert.Same(tie, storage.GetScore(GameState.Arcade, 6));
            Assert.Equal(200, storage.GetScore(GameState.Arcade, 9).mScore);
            Assert.Null(storage.GetScore(GameState.Arcade, 10));

            // Lower than all ten: not placed.
            storage.AddPlayerScore(Score(GameState.Arcade, 150));
            // LastHighScore goes back to null when a score is not placed.
            Assert.Null(storage.LastHighScore);

            // Survival has a table of its own; other modes are thrown away.
            storage.AddPlayerScore(Score(GameState.Survival, 50));
            Assert.Equal(50, storage.GetScore(GameState.Survival, 0).mScore);
            storage.AddPlayerScore(Score(GameState.Versus, 900));
            Assert.Null(storage.GetScore(GameState.Versus, 0));
        }

        [Fact]
        public void SettingsAndScoresSurviveARestart()
        {
            StorageManager storage = Loaded();
            // These values differ from the defaults a fresh load gives (invert true, volume 2), so
            // reading them back shows they were saved.
            storage.InvertYAxis = false;
            storage.RumbleEnabled = false;
            storage.MusicVolume = 4;
            storage.AddPlayerScore(Score(GameState.Survival, 1250, "Ace"));
            // Flush writes the save file that the second Loaded reads back.
            storage.Flush();

            StorageManager restarted = Loaded();
            Assert.False(restarted.InvertYAxis);
            Assert.False(restarted.RumbleEnabled);
            Assert.Equal(4, restarted.MusicVolume);
            Assert.Equal("Ace", restarted.GetScore(GameState.Survival, 0).mPlayerName);
            // A loaded Invert Y Axis of false sets the input manager's yInvert to 1; the defaults
            // give -1.
            Assert.Equal(1, Globals.mInputManager.yInvert);
        }

        /// <summary>
        /// A save made while a reload after a device change waits for its device leaves that
        /// reload to finish.
        /// </summary>
        [Fact]
        public void SavingWhileAReloadIsPendingLetsTheReloadFinish()
        {
            StorageManager storage = Loaded();
            storage.MusicVolume = 4;
            // The device-change event marks a reload as needed, and BeginReloadIfNeeded starts it,
            // clearing HasLoadedData until an Update completes it.
            storage.OnDeviceChanged(null, EventArgs.Empty);
            storage.BeginReloadIfNeeded();
            Assert.False(storage.HasLoadedData);
            storage.Flush();
            // The Flush in between does not stop the reload: Update still completes it, and the
            // volume is 4 afterwards.
            storage.Update();
            Assert.True(storage.HasLoadedData);
            Assert.Equal(4, storage.MusicVolume);
        }

        [Fact]
        public void MissingOrBrokenSaveGivesDefaults()
        {
            StorageManager fresh = Loaded();
            Assert.True(fresh.InvertYAxis);
            Assert.Equal(2, fresh.SoundVolume);
            Assert.Equal(-1, Globals.mInputManager.yInvert);

            Directory.CreateDirectory(Path.Combine(mRoot, "PodFighter"));
            // A truncated XML file at the save path still loads: the settings fall back to their
            // defaults and the tables are empty.
            File.WriteAllText(Path.Combine(mRoot, "PodFighter", "tlpf.xml"), "<SaveGameData><mMusicVolume>x");
            StorageManager broken = Loaded();
            Assert.Equal(2, broken.MusicVolume);
            Assert.Null(broken.GetScore(GameState.Arcade, 0));
        }
    }
}
