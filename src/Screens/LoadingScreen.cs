using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SpaceFighter4.Managers;

namespace SpaceFighter4.Screens
{
    /// <summary>
    /// Shows slides and a ring while mScreenToLoad loads on the game thread. The frame drawn before
    /// the load stays on screen while Update blocks, since the OpenGL device only draws on the game
    /// thread.
    /// </summary>
    class LoadingScreen : Screen
    {
        enum LoadState
        {
            UnDrawn,     // Loading screen has not been drawn yet
            Loading,     // NextScreen is loading
            Loaded,      // NextScreen is loaded, but the user has not gotten there yet
            Accepted     // User has acknowledged that NextScreen is done loading.
        }

        SpriteFont mFont;
        SlideShow mSlideShow;
        LoadState mState = LoadState.UnDrawn;

        Texture2D mProgressRingTexture;             // Progress circle to show process until user accepts load
        Rectangle mProgressRingRect;
        Vector2 mProgressOrigen;
        float mProgressRotation;

        Screen mScreenToLoad;                        // Screen we've been hired to load

        ContentManager mContent;                     // Content manager used to load the screens.

        string mLoadingMessage = "Loading";
        string mLoadCompleteMessage = "Press A to continue";

        TimeSpan mElapsedLoadTime;

        bool mPauseForAcceptance = true;
        bool mShowProgressRing = true;
        bool mUseEstimatedProgress = true;

        public Screen ScreenToLoad
        {
            get { return mScreenToLoad; }
            set { mScreenToLoad = value; }
        }

        public bool PauseForAcceptance
        {
            get { return mPauseForAcceptance; }
            set { mPauseForAcceptance = value; }
        }

        public bool ShowProgressRing
        {
            get { return mShowProgressRing; }
            set { mShowProgressRing = value; }
        }

        public bool UseEstimatedProgress
        {
            get { return mUseEstimatedProgress; }
            set { mUseEstimatedProgress = value; }
        }
        public LoadingScreen(ScreenManager screenManager)
            : base(screenManager)
        {
            mScreenManager = screenManager;

            mSlideShow = new SlideShow(mScreenRect);
            mScreenState = ScreenState.Loading;
        }

        /// <summary>
        /// Must run before every use. It needs mScreenToLoad to be set already.
        /// </summary>
        public void Reset()
        {
            mState = LoadState.UnDrawn;

            mScreenToLoad.ResetProgress();
        }

        public override void Load(ContentManager Content)
        {
            mContent = Content;

            mProgressRingTexture = mContent.Load<Texture2D>("Screens\\ProgressCircle");
            mFont = mContent.Load<SpriteFont>("SpriteFonts\\OptionsFont");

            // The ring is placed at the centre of the title-safe area, a third of its height
            // lower. Drawing uses mProgressOrigen, so the texture rotates about its own centre.
            mProgressRingRect = new Rectangle(mTitleSafe.Center.X, mTitleSafe.Center.Y + mTitleSafe.Height / 3,
                mProgressRingTexture.Width, mProgressRingTexture.Height);
            mProgressOrigen = new Vector2(mProgressRingTexture.Width, mProgressRingTexture.Height) / 2;
            mProgressRotation = 0.0f;

            mSlideShow.Clear();
            Texture2D titleBackground = mContent.Load<Texture2D>("Screens\\TitleBackground");
            Texture2D controller = Content.Load<Texture2D>("Screens\\Controller");
            SpriteFont font = Content.Load<SpriteFont>("SpriteFonts\\ControllerFont");
            mSlideShow.Add(new ControllerSlide(titleBackground, mScreenRect, font, controller));

            Reset();
        }

        public override void Update(GameTime gameTime)
        {
            // Flow: UnDrawn draws one frame, Draw then switches to Loading, Update loads the
            // screen, then it waits for acceptance in Loaded, then Accepted hands over to the game
            // screen.
            switch (mState)
            {
                case LoadState.UnDrawn:
                    mElapsedLoadTime = TimeSpan.Zero;
                    break;

                case LoadState.Loading:
                    foreach (Screen screen in mScreenManager.GetScreens())
                    {
                        // Other screens are exited before Unload so their content is not in use
                        // while the content manager is unloaded.
                        if (screen != this)
                            screen.ExitScreen();
                    }

                    // We have to make sure we unload all the content before we load the new screen.
                    mScreenManager.Unload();

                    // Load the new screen
                    mScreenToLoad.Load(mContent);
                    mScreenToLoad.Loaded = true;

                    mState = mPauseForAcceptance ? LoadState.Loaded : LoadState.Accepted;
                    break;

                case LoadState.Loaded:
                    mElapsedLoadTime += gameTime.ElapsedGameTime;
                    if (Globals.mInputManager.Select())
                    {
                        mState = LoadState.Accepted;
                        Globals.mAudioManager.PlaySound("MenuSelect");
                    }
                    break;

                case LoadState.Accepted:
                    // Runs one Update on the loaded screen before the game screen is added and
                    // this screen exits.
                    mScreenToLoad.Update(gameTime);
                    mScreenManager.AddScreen(ScreenState.Game);
                    ExitScreen();
                    break;
            }

            mSlideShow.Update(gameTime.ElapsedGameTime);
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            // During Loading, Update is busy with the load, so nothing new is drawn.
            if (mState != LoadState.Loading)
                DrawScreen(spriteBatch);

            if (mState == LoadState.UnDrawn)
                mState = LoadState.Loading;
        }

        private void DrawScreen(SpriteBatch spriteBatch)
        {
            spriteBatch.Begin();

            spriteBatch.GraphicsDevice.Clear(Color.Black);
            mSlideShow.Draw(spriteBatch);

            if (mShowProgressRing && (mState == LoadState.UnDrawn || mState == LoadState.Loading))
            {
                spriteBatch.Draw(mProgressRingTexture, mProgressRingRect,
                    null, Color.LightBlue, mProgressRotation, mProgressOrigen,
                    SpriteEffects.None, 0.0f);
                mProgressRotation += 0.1f;
            }

            string displayMessage;

            if (mState == LoadState.UnDrawn || mState == LoadState.Loading)
            {
                displayMessage = mLoadingMessage;
            }
            else
            {
                displayMessage = mLoadCompleteMessage;
            }

            Vector2 textPosition = new Vector2(mProgressRingRect.X, mProgressRingRect.Y + mProgressRingRect.Height) - mFont.MeasureString(displayMessage) * .5f;
            spriteBatch.DrawString(mFont, displayMessage, textPosition, Color.White);

            spriteBatch.End();
        }

        private float CalculateProgress()
        {
            if (mState != LoadState.UnDrawn && mState != LoadState.Loading)
                return 1.0f;

            float progress = 0.0f;

            if (mUseEstimatedProgress)
            {
                // Estimated progress is elapsed time over expected time, capped at 1. For example,
                // 1.5 s of an expected 3 s gives 0.5.
                progress = (float)mElapsedLoadTime.Ticks / (float)mScreenToLoad.ExpectedLoadTime.Ticks;
            }
            else
            {
                progress = mScreenToLoad.Progress;
            }

            progress = Math.Min(progress, 1.0f);
            return progress;
        }
    }
}
