/*
 * Lets the player change Y-axis inversion, help tips, rumble, and music and sound volume, or open
 * the controller screen. The constructor reads the current values from Globals.mStorageManager and
 * lays out six rows. Update hands input to HandleInput, which moves the selection or changes a
 * value and writes it straight to the storage manager; volume changes also go to the audio
 * manager. Draw renders the rows in colors chosen by UpdateMenuColors, and ExitScreen calls Flush
 * on the storage manager before leaving. The row index 0 to 5 is shared by the layout, HandleInput
 * and UpdateMenuColors, in the order invert Y, help tips, rumble, music, sound, controls.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceFighter4.Managers;

namespace SpaceFighter4.Screens
{
    class OptionsScreen : Screen
    {
        /// <summary>
        /// Text drawn as the value of the three on/off rows.
        /// </summary>
        const string mEnabledString = "On";
        const string mDisabledString = "Off";

        Texture2D mBackground;
        SpriteFont mMenuFont;
        Texture2D mSliderBar;
        Texture2D mSlider;

        /// <summary>
        /// Selected row, from 0 to 5. The Left/Right switch, the Select switch and UpdateMenuColors
        /// all rely on the same row order.
        /// </summary>
        int mOptionsIndex;
        /// <summary>
        /// Volume steps run from 0 to 4. Each step is a quarter of full volume in the audio manager
        /// and moves the slider knob by mSliderPadding pixels.
        /// </summary>
        int mMusicSliderIndex;
        int mSoundSliderIndex;

        Vector2 mStartPosition;
        /// <summary>
        /// X of the value column, where every row's value text or slider bar is drawn.
        /// </summary>
        float mOptionAlignment;
        float mPadding;
        float mSliderPadding;

        Vector2 mYInvertPosition;
        Vector2 mYInvertDescriptionPosition;

        Vector2 mMusicPosition;
        Vector2 mMusicDescriptionPosition;
        Vector2 mMusicSliderPosition;

        Vector2 mSoundPosition;
        Vector2 mSoundDescriptionPosition;
        Vector2 mSoundSliderPosition;

        Vector2 mControlsPosition;

        Vector2 mTipsPosition;
        Vector2 mTipsDescriptionPosition;

        Vector2 mRumbleEnabledPosition;
        Vector2 mRumbleEnabledDescriptionPosition;
        

        Color mYInvertColor;
        Color mMusicColor;
        Color mSoundColor;
        Color mControlsColor;
        Color mTipsColor;
        Color mRumbleEnabledColor;

        bool mTipsEnabled;
        bool mEnableRumble;
        bool mInvertYAxis;

        public OptionsScreen(ScreenManager screenManager)
            : base(screenManager)
        {
            // Rows start 340 px left of and 100 px above the title-safe centre. With a centre of
            // (640, 360), the first row sits at (300, 260) and the value column at x = 600.
            mStartPosition = new Vector2(
                Globals.mGraphicsDevice.Viewport.TitleSafeArea.Center.X - 340.0f,
                Globals.mGraphicsDevice.Viewport.TitleSafeArea.Center.Y - 100.0f);
            mOptionAlignment = mStartPosition.X + 300.0f;
            mPadding = 40.0f;
            mSliderPadding = 92.0f;

            // The screen starts from the stored settings, so the rows and sliders show what is
            // already saved.
            mMusicSliderIndex = Globals.mStorageManager.MusicVolume;
            mSoundSliderIndex = Globals.mStorageManager.SoundVolume;
            mTipsEnabled = Globals.mStorageManager.HelpTipsEnabled;
            mEnableRumble = Globals.mStorageManager.RumbleEnabled;
            mInvertYAxis = Globals.mStorageManager.InvertYAxis;

            mYInvertPosition = mStartPosition;
            mYInvertDescriptionPosition = new Vector2(mOptionAlignment, mYInvertPosition.Y);

            // Each mStartPosition.Y += mPadding both moves the field down 40 px and yields the new
            // Y, so rows stack in index order. In the example above, tips land at y 300, rumble
            // 340, music 380, sound 420 and controls 460, and mStartPosition ends 200 px below
            // where it began.
            mTipsPosition = new Vector2(mStartPosition.X, mStartPosition.Y += mPadding);
            mTipsDescriptionPosition = new Vector2(mOptionAlignment, mTipsPosition.Y);

            mRumbleEnabledPosition = new Vector2(mStartPosition.X, mStartPosition.Y += mPadding);
            mRumbleEnabledDescriptionPosition = new Vector2(mOptionAlignment, mRumbleEnabledPosition.Y);

            mMusicPosition = new Vector2(mStartPosition.X, mStartPosition.Y += mPadding);
            mMusicDescriptionPosition = new Vector2(mOptionAlignment, mMusicPosition.Y + 8.0f);
            // The knob starts at its stored step: step 2 puts it at x = 600 + 2 × 92 = 784, one
            // pixel above the label, while the bar is drawn 8 px below the label.
            mMusicSliderPosition = new Vector2(mOptionAlignment + (mMusicSliderIndex * mSliderPadding), mMusicPosition.Y - 1.0f);

            mSoundPosition = new Vector2(mStartPosition.X, mStartPosition.Y += mPadding);
            mSoundDescriptionPosition = new Vector2(mOptionAlignment, mSoundPosition.Y + 8.0f);
            mSoundSliderPosition = new Vector2(mOptionAlignment + (mSoundSliderIndex * mSliderPadding), mSoundPosition.Y - 1.0f);

            mControlsPosition = new Vector2(mStartPosition.X, mStartPosition.Y += mPadding);

            mOptionsIndex = 0;

            // The row colors must be set before the first Draw; otherwise the Color fields would
            // still hold their all-zero default.
            UpdateMenuColors();
            mScreenState = ScreenState.Options;
        }

        public override void Load(Microsoft.Xna.Framework.Content.ContentManager Content)
        {
            mBackground = Content.Load<Texture2D>("Screens\\TitleBackground");
            mMenuFont = Content.Load<SpriteFont>("SpriteFonts\\OptionsFont");
            mSliderBar = Content.Load<Texture2D>("Screens\\SliderBar");
            mSlider = Content.Load<Texture2D>("Screens\\Slider");
            mLoaded = true;
        }

        public override void Update(GameTime gameTime)
        {
            // All per-frame work here is input handling; positions and colors only change inside
            // HandleInput.
            HandleInput(gameTime, Globals.mInputManager);
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Begin();

            // The background is stretched over the full screen rectangle. Each label and value
            // uses its row's color, so the selected row stands out.
            spriteBatch.Draw(mBackground, mScreenRect, Color.White);

            spriteBatch.DrawString(mMenuFont, "Invert Y Axis: ", mYInvertPosition, mYInvertColor);
            spriteBatch.DrawString(mMenuFont, mInvertYAxis ? mEnabledString : mDisabledString, mYInvertDescriptionPosition, mYInvertColor);

            spriteBatch.DrawString(mMenuFont, "Enable Rumble:", mRumbleEnabledPosition, mRumbleEnabledColor);
            spriteBatch.DrawString(mMenuFont, mEnableRumble ? mEnabledString : mDisabledString,
                mRumbleEnabledDescriptionPosition, mRumbleEnabledColor);

            spriteBatch.DrawString(mMenuFont, "Music Volume: ", mMusicPosition, mMusicColor);
            // The knob is drawn over the bar at a position kept in step with mMusicSliderIndex by
            // HandleInput.
            spriteBatch.Draw(mSliderBar, mMusicDescriptionPosition, Color.White);
            spriteBatch.Draw(mSlider, mMusicSliderPosition, Color.White);

            spriteBatch.DrawString(mMenuFont, "Sound Volume: ", mSoundPosition, mSoundColor);
            spriteBatch.Draw(mSliderBar, mSoundDescriptionPosition, Color.White);
            spriteBatch.Draw(mSlider, mSoundSliderPosition, Color.White);

            spriteBatch.DrawString(mMenuFont, "Controls", mControlsPosition, mControlsColor);

            spriteBatch.DrawString(mMenuFont, "Help Tips:", mTipsPosition, mTipsColor);
            spriteBatch.DrawString(mMenuFont, mTipsEnabled ? mEnabledString : mDisabledString,
                mTipsDescriptionPosition, mTipsColor);

            spriteBatch.End();
        }

        public override void ExitScreen()
        {
            // Flush runs before the base exit, so it happens on both ways out of this screen:
            // Select on rows 0 to 4, and Cancel.
            Globals.mStorageManager.Flush();
            base.ExitScreen();
        }

        private void HandleInput(GameTime gameTime, InputManager input)
        {
            // Only the top screen reacts. While the controller screen opened from row 5 is on top,
            // this screen ignores input.
            if (!IsTopScreen)
                return;

            // buttonPressed is cleared here and set again by any direction or Cancel press this
            // frame. At the end, buttonReleased becomes its inverse.
            input.buttonPressed = false;

            #region Down
            if (input.Down())
            {
                input.buttonPressed = true;
                // The action runs only when AllowUpdate returns true for this frame; a press alone
                // is not enough.
                if (input.AllowUpdate(gameTime))
                {
                    Globals.mAudioManager.PlaySound("MenuChange");
                    // Wraps from the last row to the first: 5 + 1 = 6, and 6 % 6 = 0.
                    mOptionsIndex = (mOptionsIndex + 1) % 6;
                    UpdateMenuColors();
                }
            }
            #endregion

            #region Up
            if (input.Up())
            {
                input.buttonPressed = true;
                if (input.AllowUpdate(gameTime))
                {
                    Globals.mAudioManager.PlaySound("MenuChange");
                    // Wraps from row 0 to row 5. The inner assignment sets 5, the same value the
                    // ternary then stores.
                    mOptionsIndex = mOptionsIndex > 0 ? mOptionsIndex - 1 : mOptionsIndex = 5;
                    UpdateMenuColors();
                }
            }
            #endregion

            #region Left
            if (input.Left())
            {
                input.buttonPressed = true;
                if (input.AllowUpdate(gameTime))
                {
                    Globals.mAudioManager.PlaySound("MenuChange");
                    // On the three on/off rows, Left and Right both flip the value, and each
                    // change is written to the storage manager at once.
                    switch (mOptionsIndex)
                    {
                        case 0:
                            mInvertYAxis = !mInvertYAxis;
                            Globals.mStorageManager.InvertYAxis = mInvertYAxis;
                            break;
                        case 1:
                            mTipsEnabled = !mTipsEnabled;
                            Globals.mStorageManager.HelpTipsEnabled = mTipsEnabled;
                            break;
                        case 2:
                            mEnableRumble = !mEnableRumble;
                            Globals.mStorageManager.RumbleEnabled = mEnableRumble;
                            break;
                        case 3:
                            // The step is clamped at 0. At step 1, Left gives step 0, moves the
                            // knob 92 px left and sets music volume to 0 × 0.25 = 0.
                            if (mMusicSliderIndex != 0)
                            {
                                mMusicSliderIndex--;
                                mMusicSliderPosition.X -= mSliderPadding;
                                Globals.mAudioManager.MusicVolume = mMusicSliderIndex * 0.25f;
                                Globals.mStorageManager.MusicVolume = mMusicSliderIndex;
                            }
                            break;
                        case 4:
                            if (mSoundSliderIndex != 0)
                            {
                                mSoundSliderIndex--;
                                mSoundSliderPosition.X -= mSliderPadding;
                                Globals.mAudioManager.SoundVolume = mSoundSliderIndex * 0.25f;
                                Globals.mStorageManager.SoundVolume = mSoundSliderIndex;
                            }
                            break;
                    }
                }
            }
            #endregion

            #region Right
            if (input.Right())
            {
                input.buttonPressed = true;
                if (input.AllowUpdate(gameTime))
                {
                    Globals.mAudioManager.PlaySound("MenuChange");
                    switch (mOptionsIndex)
                    {
                        case 0:
                            mInvertYAxis = !mInvertYAxis;
                            Globals.mStorageManager.InvertYAxis = mInvertYAxis;
                            break;
                        case 1:
                            mTipsEnabled = !mTipsEnabled;
                            Globals.mStorageManager.HelpTipsEnabled = mTipsEnabled;
                            break;
                        case 2:
                            mEnableRumble = !mEnableRumble;
                            Globals.mStorageManager.RumbleEnabled = mEnableRumble;
                            break;
                        case 3:
                            // The step is clamped at 4. From step 3, Right gives step 4, moves the
                            // knob 92 px right and sets full volume, 4 × 0.25 = 1.0.
                            if (mMusicSliderIndex != 4)
                            {
                                mMusicSliderIndex++;
                                mMusicSliderPosition.X += mSliderPadding;
                                Globals.mAudioManager.MusicVolume = mMusicSliderIndex * 0.25f;
                                Globals.mStorageManager.MusicVolume = mMusicSliderIndex;
                            }
                            break;
                        case 4:
                            if (mSoundSliderIndex != 4)
                            {
                                mSoundSliderIndex++;
                                mSoundSliderPosition.X += mSliderPadding;
                                Globals.mAudioManager.SoundVolume = mSoundSliderIndex * 0.25f;
                                Globals.mStorageManager.SoundVolume = mSoundSliderIndex;
                            }
                            break;
                    }
                }
            }
            #endregion

            #region Select
            if (input.Select())
            {
                if (input.AllowUpdate(gameTime))
                {
                    Globals.mAudioManager.PlaySound("MenuSelect");
                    // Select on any settings row leaves the screen. Row 5 instead pushes the
                    // controller screen on top and keeps this one open.
                    switch (mOptionsIndex)
                    {
                        case 0:
                        case 1:
                        case 2:
                        case 3:
                        case 4:
                            ExitScreen();
                            break;
                        case 5:
                            ScreenManager.AddScreen(ScreenState.Controller);
                            break;
                    }
                }
            }
            #endregion

            #region Cancel
            // Cancel leaves from any row. Changes were already written to the storage manager as
            // they were made, so nothing is undone.
            if (input.Cancel())
            {
                input.buttonPressed = true;
                if (input.AllowUpdate(gameTime))
                {
                    Globals.mAudioManager.PlaySound("MenuCancel");
                    ExitScreen();
                }
            }
            #endregion
            input.buttonReleased = !input.buttonPressed;
        }

        /// <summary>
        /// Resets every row to the primary color, then highlights only the selected row with the
        /// secondary color. It has to run after each change of mOptionsIndex, as Down and Up do.
        /// </summary>
        private void UpdateMenuColors()
        {
            mYInvertColor = Globals.mPrimary;
            mTipsColor = Globals.mPrimary;
            mMusicColor = Globals.mPrimary;
            mSoundColor = Globals.mPrimary;
            mControlsColor = Globals.mPrimary;
            mRumbleEnabledColor = Globals.mPrimary;

            switch (mOptionsIndex)
            {
                case 0:
                    mYInvertColor = Globals.mSecondary;
                    break;
                case 1:
                    mTipsColor = Globals.mSecondary;
                    break;
                case 2:
                    mRumbleEnabledColor = Globals.mSecondary;
                    break;
                case 3:
                    mMusicColor = Globals.mSecondary;
                    break;
                case 4:
                    mSoundColor = Globals.mSecondary;
                    break;
                case 5:
                    mControlsColor = Globals.mSecondary;
                    break;
            }
        }
    }
}
