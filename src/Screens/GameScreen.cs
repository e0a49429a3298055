using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SpaceFighter4.GameModes;
using SpaceFighter4.Managers;

namespace SpaceFighter4.Screens
{
    /// <summary>
    /// Plays one game of the mode chosen on the menu. The screen manager keeps a single instance
    /// and reuses it for every game, so Load builds everything afresh.
    /// </summary>
    class GameScreen : Screen
    {
        #region Fields

        private const string mSkyBoxTexture = "Textures\\SkyBox";

        private GameMode mGameMode;
        private SpriteFont mTipFont;
        private bool mScoreRecorded;

        #endregion

        #region Constructor

        public GameScreen(ScreenManager screenManager)
            : base(screenManager)
        {
            mScreenState = ScreenState.Game;
            mExpectedLoadTime = TimeSpan.FromSeconds(5);
            Globals.mSkyBox = "Models\\SkyBox";
        }

        #endregion

        #region Screen Impl

        public override void Load(ContentManager content)
        {
            mTipFont = content.Load<SpriteFont>("SpriteFonts\\OptionsFont");
            Globals.mInputManager.paused = false;
            // The last game kept updating under the high-score screen and may have raised a tip.
            Globals.tipPause = false;
            mScoreRecorded = false;

            if (Globals.mCurrentGameState == GameState.Survival)
            {
                mGameMode = new Survival(1, Globals.mSkyBox, mSkyBoxTexture);
            }
            else
            {
                mGameMode = new Arcade(1, Globals.mSkyBox, mSkyBoxTexture);
            }

            Loaded = true;
        }

        /// <summary>
        /// A help tip freezes the game until the player dismisses it; the player's pause freezes
        /// the game and its sounds until pressed again.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            InputManager input = Globals.mInputManager;

            if (Globals.tipPause)
            {
                if (Globals.tipsDisabled || !Globals.mTipDictionary.ContainsKey(Globals.tipKey))
                {
                    Globals.tipPause = false;
                }
                else
                {
                    if (input.Select())
                    {
                        // Removed from both dictionaries, so the tip is never shown again.
                        Globals.mTipDictionary.Remove(Globals.tipKey);
                        Globals.mTipIMGDictionary.Remove(Globals.tipKey);
                        Globals.tipPause = false;
                    }
                    return;
                }
            }

            if (IsTopScreen && input.Pause())
            {
                input.paused = !input.paused;
                Globals.mAudioManager.Enabled = !input.paused;
                if (input.paused)
                {
                    Globals.mAudioManager.PauseSong();
                }
                else
                {
                    Globals.mAudioManager.ResumeSong();
                }
            }
            if (input.paused)
            {
                return;
            }

            mGameMode.Update(gameTime);

            // The high-score screen, added by the mode once every player is dead, shows the
            // score recorded here.
            if (!mScoreRecorded && MasterPoolManager.mSelf.AllPlayersDead())
            {
                Player player = MasterPoolManager.mSelf.PlayerList[0];
                PlayerScore score = new PlayerScore();
                score.mGameType = Globals.mCurrentGameState;
                score.mPlayerName = input.PlayerName;
                score.mScore = player.Score;
                score.mKills = player.Kills;
                Globals.mStorageManager.AddPlayerScore(score);
                mScoreRecorded = true;
            }
        }

        /// <summary>
        /// The mode draws its 3D pass itself, then the HUD, messages and tip in one sprite batch.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch)
        {
            mGameMode.Draw(spriteBatch);

            spriteBatch.Begin();
            mGameMode.Draw2D(spriteBatch);
            if (Globals.tipPause && !Globals.tipsDisabled && Globals.mTipIMGDictionary.ContainsKey(Globals.tipKey))
            {
                Texture2D image = Globals.mTipIMGDictionary[Globals.tipKey];
                string text = Globals.mTipDictionary[Globals.tipKey];
                Vector2 imagePos = new Vector2(mTitleSafe.Center.X - image.Width / 2, mTitleSafe.Center.Y - image.Height / 2);
                Vector2 textPos = new Vector2(mTitleSafe.Center.X, imagePos.Y + image.Height + 10) -
                    new Vector2(mTipFont.MeasureString(text).X / 2, 0);
                spriteBatch.Draw(image, imagePos, Color.White);
                spriteBatch.DrawString(mTipFont, text, textPos + Vector2.One, Color.Black);
                spriteBatch.DrawString(mTipFont, text, textPos, Color.White);
            }
            spriteBatch.End();
        }

        public override void ExitScreen()
        {
            Globals.mAudioManager.StopAllSounds();
            Globals.mAudioManager.StopAlarms();
            Globals.mAudioManager.Enabled = true;
            Globals.mInputManager.Rumble(0f);
            Globals.mInputManager.paused = false;
            mGameMode.Dealloc();
            mGameMode = null;

            base.ExitScreen();
        }

        #endregion
    }
}
