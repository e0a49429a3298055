using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using SpaceFighter4.Screens;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.GamerServices;

namespace SpaceFighter4.Managers
{
    /// <summary>
    /// Public fields so XmlSerializer can write and read them.
    /// </summary>
    public class PlayerScore
    {
        public GameState mGameType;   
        public string mPlayerName;
        public int mScore;
        public int mKills;
    }
    public class SaveGameData
    {
        public bool mInvertYAxis = true;
        public bool mHelpTipsEnabled = true;
        public bool mRumbleEnabled = true;
        public int mMusicVolume = 2; // volume levels go from 0-4 (MED)
        public int mSoundVolume = 2;
        public List<PlayerScore> mSurvivalScores = new List<PlayerScore>();
        public List<PlayerScore> mArcadeScores = new List<PlayerScore>();
    }
    public class StorageManager
    {
        // a comparison that accepts lists to reference
        Comparison<PlayerScore> mSaveCompare = delegate(PlayerScore lhs, PlayerScore rhs) { return rhs.mScore.CompareTo(lhs.mScore); };
        private const int MaxScores = 10;

        // game save items
        private const string mStorageName = "PodFighter";
        private const string mSaveFileName = "tlpf.xml";
        private SaveGameData mGameData = new SaveGameData();

        public event EventHandler<EventArgs> LoadEvent;

        private PlayerScore mLastHighScore;

        // game save properties
        public bool InvertYAxis { get { return mGameData.mInvertYAxis; } set { mGameData.mInvertYAxis = value; Globals.mInputManager.yInvert = value ? -1 : 1; } }
        public bool HelpTipsEnabled { get { return mGameData.mHelpTipsEnabled; } set { mGameData.mHelpTipsEnabled = value; } }
        public bool RumbleEnabled { get { return mGameData.mRumbleEnabled; } set { mGameData.mRumbleEnabled = value; } }
        public int MusicVolume { get { return mGameData.mMusicVolume; } set { mGameData.mMusicVolume = value; } }
        public int SoundVolume { get { return mGameData.mSoundVolume; } set { mGameData.mSoundVolume = value; } }

        public PlayerScore LastHighScore
        {
            get { return mLastHighScore; }
        }


        private bool mHasLoadedData;
        /// <summary>
        /// Determines whether <see cref="BeginLoad"/> has been called and has finished.
        /// </summary>
        public bool HasLoadedData { get { return mHasLoadedData; } }


        StorageDevice mDevice;
        IAsyncResult mSelectorResult;

        /// <summary>
        /// Determines whether <see cref="BeginLoad"/> has been called but not finished.
        /// </summary>
        bool mLoadRequested;

        /// <summary>
        /// Flags whether the storage device has changed (primarily this happens on the Xbox
        /// 360 when the user returns to the app from the dashboard, which can permit a user
        /// to switch to a new profile).
        /// </summary>
        bool mDeviceChanged;

        /// <summary>
        /// Constructs a new StorageManager.
        /// </summary>
        public StorageManager()
        {
            StorageDevice.DeviceChanged += new EventHandler<EventArgs>(OnDeviceChanged);
        }

        /// <summary>
        /// Adds a new high score to the list, and store the index of the new list in the
        /// save data
        /// </summary>
        /// <param name="score">The players score</param>
        public void AddPlayerScore(PlayerScore score)
        {
            // reset this to null for every time a score is added
            this.mLastHighScore = null;

            // A score of zero is never recorded, and LastHighScore stays null.
            if (score.mScore == 0)
            {
                return;
            }

            // grab the proper game type scores
            List<PlayerScore> scores = GetScores(score.mGameType); 
            
            // The new score goes before the first lower entry, so ties keep the older score ahead;
            // a score lower than all ten places nowhere, leaving LastHighScore null.
            for (int i = 0; i < MaxScores; ++i)
            {
                // if this list has less than the max amount of scores yet, add them
                if (i >= scores.Count)
                {
                    scores.Add(score);
                    mLastHighScore = score;
                    break;
                }
                // if newly shot score is higher than something on the list, insert it
                else if (score.mScore > scores[i].mScore)
                {
                    scores.Insert(i, score);
                    mLastHighScore = score;
                    break;
                }
            }
            // An insert can make the list 11 long; trimming removes the lowest score.
            LimitScoreLists();
        }

        /// <summary>
        /// returns the player's rank score by game type
        /// </summary>
        /// <param name="mode">Game mode score wanted</param>
        /// <param name="rank">The player's zero-based rank</param>
        /// <returns></returns>
        public PlayerScore GetScore(GameState mode, int rank)
        {
            // grab the proper game type scores
            List<PlayerScore> scores = GetScores(mode);
            int iRank = 0;

            // The list is already picked by mode, so the mode check passes for every entry;
            // returns null when rank is past the end or negative.
            for (int i = 0; i < scores.Count; i++)
            {
                if (scores[i].mGameType == mode)
                {
                    if (iRank == rank)
                    {
                        return scores[i];
                    }
                    ++iRank;
                }
            }
            return null;
        }
        /// <summary>
        /// getter depending on game type
        /// </summary>
        /// <param name="gameType">target value of enum GameState</param>
        /// <returns>mGameData result depending on game type</returns>
        private List<PlayerScore> GetScores(GameState gameType)
        {
            switch (gameType)
            {
                case GameState.Arcade:
                    return mGameData.mArcadeScores;
                case GameState.Survival:
                    return mGameData.mSurvivalScores;
                default:
                    // Other modes get a new empty list each call, so scores added for them are
                    // thrown away.
                    return new List<PlayerScore>();
            }
        }

        /// <summary>
        /// Begins a load operation by asking the user to pick a storage device.
        /// </summary>
        public void BeginLoad()
        {
            if (mHasLoadedData || mLoadRequested)
            {
                return;
            }

            mLoadRequested = true;
            mDeviceChanged = false;

            ChooseStorageDevice();
        }

        /// <summary>
        /// Examines the value of <see cref="StorageManager.mDeviceChanged"/> and, if there is
        /// a new device, resets <see cref="HasLoadedData"/> to false and reloads game data.
        /// </summary>
        public void BeginReloadIfNeeded()
        {
            // Skips while a load is pending, since BeginLoad would ignore it anyway.
            if (mLoadRequested || !mDeviceChanged)
            {
                return;
            }

            mHasLoadedData = false;
            mDeviceChanged = false;

            BeginLoad();
        }

        /// <summary>
        /// Sets a flag indicating that the save device has changed.
        /// </summary>
        /// <param name="sender">Event sender; not used.</param>
        /// <param name="args">Event arguments; not used.</param>
        public void OnDeviceChanged(object sender, EventArgs args)
        {
            mDeviceChanged = true;
        }

        /// <summary>
        /// Writes save data to the storage device.
        /// </summary>
        public void Flush()
        {
            
                // Save errors are swallowed, so a failed save leaves no sign beyond the missing
                // file.
                if (mDevice != null && mDevice.IsConnected)
                {
                    try
                    {
                        DoSaveGame(mDevice);

                        if (LoadEvent != null)
                        {
                            LoadEvent(this, EventArgs.Empty);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
         
        }

        /// <summary>
        /// Asynchronous operation that reloads the game level, if necessary
        /// </summary>
        public void Update()
        {
            // A load requested while the Guide was visible shows its selector once it has closed.
            if (mLoadRequested && mSelectorResult == null)
            {
                ChooseStorageDevice();
            }

            // If we've requested a storage device, and one is available,
            // get storage device and load game level.
            if (mLoadRequested && mSelectorResult != null && mSelectorResult.IsCompleted)
            {
                CompleteLoad();
            }
        }

        /// <summary>
        /// Finalizes a game load operation after the user has selected a storage device.
        /// </summary>
        private void CompleteLoad()
        {
            // Returns null if the player cancels the selector; the check below then falls back to
            // defaults.
            mDevice = StorageDevice.EndShowSelector(mSelectorResult);
           
            try
            {
                // Not all platforms require a device, skip this check
                // in those builds.
                if (mDevice != null && mDevice.IsConnected)
                {
                    DoLoadGame(mDevice);
                }
                else
                {
                    mGameData = new SaveGameData();
                }

                // make sure that there are no more than MaxScores high scores
                mGameData.mSurvivalScores.Sort(mSaveCompare);
                mGameData.mArcadeScores.Sort(mSaveCompare);
                LimitScoreLists();

                ClampVolume();
                // Stored as a multiplier: -1 when inverted, 1 when not.
                Globals.mInputManager.yInvert = mGameData.mInvertYAxis ? -1 : 1; // invert y axis?

                if (LoadEvent != null)
                {
                    LoadEvent(this, EventArgs.Empty);
                }

                // Set last so a failed load leaves flags for the catch block to reset, which uses
                // defaults but still counts as loaded.
                mHasLoadedData = true;
                mLoadRequested = false;
            }
            catch (Exception)
            {
                mGameData = new SaveGameData();
                mHasLoadedData = true;
                mLoadRequested = false;
            }
        }

        /// <summary>
        /// Limits the score list to the <see cref="MaxScores"/> number of scores.
        /// </summary>
        private void LimitScoreLists()
        {
            List<PlayerScore> scores = mGameData.mArcadeScores;
            while(mGameData.mArcadeScores.Count > MaxScores)
            {
                scores.RemoveAt(scores.Count - 1);
            }
            scores = mGameData.mSurvivalScores;
            while (mGameData.mSurvivalScores.Count > MaxScores)
            {
                scores.RemoveAt(scores.Count - 1);
            }
        }

        /// <summary>
        /// Clamps the volume settings to valid ranges.
        /// </summary>
        private void ClampVolume()
        {
            // Keeps levels within 0 to 4; for example a saved 7 becomes 4 and -1 becomes 0.
            mGameData.mMusicVolume = Math.Max(Math.Min(mGameData.mMusicVolume, 4), 0);
            mGameData.mSoundVolume = Math.Max(Math.Min(mGameData.mSoundVolume, 4), 0);
        }

        /// <summary>
        /// Asks the user to choose a storage device.
        /// </summary>
        private void ChooseStorageDevice()
        {
            // Only show the selector when the guide is not already visible.

            if (!Guide.IsVisible)
            {
                // The selector cannot open while the Guide is visible; with a null result Update
                // asks again until it can.
                mSelectorResult = StorageDevice.BeginShowSelector(null, null);
            }
            else
            {
                mSelectorResult = null;
                mDevice = null;
            }
        }

        /// <summary>
        /// Performs the actual save-game operation.
        /// </summary>
        /// <param name="_device">
        /// The storage device onto which the game should save.
        /// </param>
        private void DoSaveGame(StorageDevice _device)
        {
            mDevice = _device;

            // Open a storage container. Its result is kept apart from mSelectorResult, which a
            // pending load still needs.
            IAsyncResult result = mDevice.BeginOpenContainer(mStorageName, null, null);
            // Waits here for the container, blocking the calling thread until it opens.
            result.AsyncWaitHandle.WaitOne();
            StorageContainer container = mDevice.EndOpenContainer(result);
            result.AsyncWaitHandle.Close();

            // Check to see whether the save exists.
            if (container.FileExists(mSaveFileName))
            {
                // Delete it so that we can create one fresh.
                container.DeleteFile(mSaveFileName);
            }

            // Create the file.
            Stream stream = container.CreateFile(mSaveFileName);
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(SaveGameData));
                serializer.Serialize(stream, mGameData);
            }
            finally
            {
                stream.Close();

                // Dispose the container, to commit the changes.
                container.Dispose();
            }
        }
            
        /// <summary>
        /// Performs the actual load-game operation.
        /// </summary>
        /// <param name="_device">The storage device from which the game should load.
        /// </param>
        private void DoLoadGame(StorageDevice _device)
        {
            mDevice = _device;

            // Open a storage container.
            mSelectorResult = mDevice.BeginOpenContainer(mStorageName, null, null);
            mSelectorResult.AsyncWaitHandle.WaitOne();
            StorageContainer container = mDevice.EndOpenContainer(mSelectorResult);
            mSelectorResult.AsyncWaitHandle.Close();

            // Check to see whether the save exists.
            if (!container.FileExists(mSaveFileName))
            {
                // If not, dispose of the container and return
                container.Dispose();
                return;
            }

            // Open the file.
            Stream stream = container.OpenFile(mSaveFileName, FileMode.Open);          
            XmlSerializer serializer = new XmlSerializer(typeof(SaveGameData));

            SaveGameData saveData;
            try
            {
                saveData = (SaveGameData)serializer.Deserialize(stream);
            }
            finally
            {
                stream.Close();

                // Dispose the container, to commit the changes.
                container.Dispose();
            }

            // Replaced only after a full deserialize, so a parse error leaves the earlier data in
            // place for the caller's catch block.
            mGameData = saveData;


            
        }

    }
}
