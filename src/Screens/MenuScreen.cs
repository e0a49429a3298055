/*
 * Shows the title screen's four-item main menu and turns input into screen changes. Load brings in
 * the textures and font, starts a song and calls Initialize. Initialize measures each label to
 * precompute a normal and an enlarged position that share the same center. HandleInput moves
 * mMenuIndex through 0 to 3, and UpdateMenuColors gives the selected item the secondary color, the
 * larger scale and its enlarged position while the others revert. Draw renders whatever those
 * fields hold. In trial mode Survival is drawn in a separate color and skipped during navigation.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SpaceFighter4.Managers;
using Microsoft.Xna.Framework.GamerServices;

namespace SpaceFighter4.Screens
{
    /// <summary>
    /// mMenuIndex selects the highlighted item: 0 Arcade, 1 Survival, 2 Options, 3 Credits. Each
    /// item keeps a drawn position, two candidate positions, a color, a label and a scale.
    /// </summary>
    class MenuScreen : Screen
    {
        private Texture2D mBackground;
        private Texture2D mTitle;

        // Menu Font
        private SpriteFont mMenuFont;

        // Menu position and color
        private int mMenuIndex;
        /// <summary>
        /// Scale applied to the highlighted label only; the other labels are drawn at 1.
        /// </summary>
        private float mScale;

        /// <summary>
        /// Once Initialize has run, the drawn position always equals either the scaled or the
        /// unscaled copy, depending on whether the item is selected.
        /// </summary>
        private Vector2 mSurvivalPosition;
        private Vector2 mSurvivalScaledPosition;
        private Vector2 mSurvivalUnScaledPosition;
        private Color mSurvivalColor;
        private string mSurvivalString;
        private float mSurvivalScale;

        private Vector2 mArcadePosition;
        private Vector2 mArcadeScaledPosition;
        private Vector2 mArcadeUnScaledPosition;
        private Color mArcadeColor;
        private string mArcadeString;
        private float mArcadeScale;

        private Vector2 mOptionsPosition;
        private Vector2 mOptionsScaledPosition;
        private Vector2 mOptionsUnScaledPosition;
        private Color mOptionsColor;
        private string mOptionsString;
        private float mOptionsScale;

        private Vector2 mCreditsPosition;
        private Vector2 mCreditsScaledPosition;
        private Vector2 mCreditsUnScaledPosition;
        private Color mCreditsColor;
        private string mCreditsString;
        private float mCreditsScale;


        public MenuScreen(ScreenManager screenManager)
            : base(screenManager)
        {
            mArcadeString = "Arcade";
            mSurvivalString = "Survival";
            mOptionsString = "Options";
            mCreditsString = "Credits";

            mArcadeColor = Globals.mSecondary;

            // if trial mode, change default color
            if (Guide.IsTrialMode)
                mSurvivalColor = Globals.mTrialColor;
            else
                mSurvivalColor = Globals.mPrimary;

            mOptionsColor = Globals.mPrimary;
            mCreditsColor = Globals.mPrimary;

            mScale = 1.3f;
            // Index 0 starts selected, so Arcade gets the secondary color and mScale here, and
            // Initialize places it at its scaled position.
            mArcadeScale = mScale;
            mSurvivalScale = 1f;
            mOptionsScale = 1f;
            mCreditsScale = 1f;

            mMenuIndex = 0;

            mScreenState = ScreenState.Menu;
        }

        public override void Load(ContentManager Content)
        {
            // Background
            mBackground = Content.Load<Texture2D>(@"Screens\TitleBackground");

            // Title
            mTitle = Content.Load<Texture2D>(@"Screens\Title");
            
            // Menu Font
            mMenuFont = Content.Load<SpriteFont>(@"SpriteFonts\TitleFont");

            mLoaded = true;

            Globals.mAudioManager.PlaySong("Blue Atmosphere", true);

            // Initialize has to run after the font loads, because it measures every label with
            // mMenuFont.
            Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            // don't update if not top screen
            if (!IsTopScreen)
                return;

            // update storage manager if it hasn't loaded/saved
            Globals.mStorageManager.BeginReloadIfNeeded();

            // BeginReloadIfNeeded runs on every update while this is the top screen. Menu input is
            // ignored until HasLoadedData is true, so no item can be chosen before then.
            if (!Globals.mStorageManager.HasLoadedData)
                return;

            // only handle input if it has loaded
            HandleInput(gameTime, Globals.mInputManager);
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Begin();
            
            // The background fills mScreenRect and the title fills mTitleSafe. Each label then
            // uses the position, color and scale last set by the constructor, Initialize or
            // UpdateMenuColors.
            spriteBatch.Draw(mBackground, mScreenRect, Color.White);
            spriteBatch.Draw(mTitle, mTitleSafe, Color.White);

            // Draw Arcade
            spriteBatch.DrawString(mMenuFont, mArcadeString, mArcadePosition,
                                   mArcadeColor, 0, Vector2.Zero, mArcadeScale, SpriteEffects.None, 0);

            // Draw Survival
            spriteBatch.DrawString(mMenuFont, mSurvivalString, mSurvivalPosition,
                       mSurvivalColor, 0, Vector2.Zero, mSurvivalScale, SpriteEffects.None, 0);

            // Draw Options
            spriteBatch.DrawString(mMenuFont, mOptionsString, mOptionsPosition,
                                    mOptionsColor, 0, Vector2.Zero, mOptionsScale, SpriteEffects.None, 0);
            // Draw Credits
            spriteBatch.DrawString(mMenuFont, mCreditsString, mCreditsPosition,
                                    mCreditsColor, 0, Vector2.Zero, mCreditsScale, SpriteEffects.None, 0);
            
            spriteBatch.End();
        }

        // Initialize the locations of the Menu
        private void Initialize()
        {
            // Scaling text from its top-left corner grows it right and down by (mScale - 1) times
            // its size. Shifting the origin left and up by (mScale - 1) times the half size keeps
            // it centered. For a label measuring 100 by 40 with mScale 1.3, the shift is 15 by 6,
            // and the 130-wide label keeps the same center.
            float xDifference = mScale - 1;

            Vector2 arcadeMiddle = mMenuFont.MeasureString(mArcadeString) / 2;
            mArcadeUnScaledPosition = new Vector2(mTitleSafe.Center.X - arcadeMiddle.X, mTitleSafe.Center.Y - arcadeMiddle.Y);
            mArcadeScaledPosition = new Vector2(mArcadeUnScaledPosition.X - (xDifference * arcadeMiddle.X),
                mArcadeUnScaledPosition.Y - (xDifference * arcadeMiddle.Y));

            // if we are on this menu button, then start at the scale
            mArcadePosition = (mMenuIndex == 0) ? mArcadeScaledPosition : mArcadeUnScaledPosition;

            Vector2 survivalMiddle = mMenuFont.MeasureString(mSurvivalString) / 2;
            // Survival, Options and Credits sit 60, 120 and 180 units below the center row that
            // Arcade is centered on.
            mSurvivalUnScaledPosition = new Vector2(mTitleSafe.Center.X - survivalMiddle.X, mTitleSafe.Center.Y - survivalMiddle.Y + 60);
            mSurvivalScaledPosition = new Vector2(mSurvivalUnScaledPosition.X - (xDifference * survivalMiddle.X),
                mSurvivalUnScaledPosition.Y - (xDifference * survivalMiddle.Y));

            // if we are on this menu button, then start at the scale
            mSurvivalPosition = (mMenuIndex == 1) ? mSurvivalScaledPosition : mSurvivalUnScaledPosition;

            Vector2 optionsMiddle = mMenuFont.MeasureString(mOptionsString) / 2;
            mOptionsUnScaledPosition = new Vector2(mTitleSafe.Center.X - optionsMiddle.X, mTitleSafe.Center.Y - optionsMiddle.Y + 120);
            mOptionsScaledPosition = new Vector2(mOptionsUnScaledPosition.X - (xDifference * optionsMiddle.X),
                mOptionsUnScaledPosition.Y - (xDifference * optionsMiddle.Y));

            // if we are on this menu button, then start at the scale
            mOptionsPosition = (mMenuIndex == 2) ? mOptionsScaledPosition : mOptionsUnScaledPosition;

            Vector2 creditsMiddle = mMenuFont.MeasureString(mCreditsString) / 2;
            mCreditsUnScaledPosition = new Vector2(mTitleSafe.Center.X - creditsMiddle.X, mTitleSafe.Center.Y - creditsMiddle.Y + 180);
            mCreditsScaledPosition = new Vector2(mCreditsUnScaledPosition.X - (xDifference * creditsMiddle.X),
                mCreditsUnScaledPosition.Y - (xDifference * creditsMiddle.Y));

            // if we are on this menu button, then start at the scale
            mCreditsPosition = (mMenuIndex == 3) ? mCreditsScaledPosition : mCreditsUnScaledPosition;
        }

        /// <summary>
        /// buttonPressed is reset, then set by any held direction or select, and buttonReleased is
        /// written as its inverse at the end. Each action runs only when AllowUpdate(gameTime)
        /// returns true, while buttonPressed is set whenever the input is held.
        /// </summary>
        private void HandleInput(GameTime gameTime, InputManager input)
        {
            // initial set
            input.buttonPressed = false;

            // check down
            if (input.Down())
            {
                input.buttonPressed = true;

                if (input.AllowUpdate(gameTime))
                {
                    Globals.mAudioManager.PlaySound("MenuChange");
                    // From 3 the increment gives 4, which wraps to 0. In trial mode, moving down
                    // from Arcade lands on 1 and is pushed on to Options at 2.
                    mMenuIndex = (++mMenuIndex) % 4; // increment modulo

                    // skip survival mode if its the trial version
                    if (Guide.IsTrialMode && mMenuIndex == 1)
                        mMenuIndex++;

                    UpdateMenuColors();
                }
            }

            // check up
            if (input.Up())
            {
                input.buttonPressed = true;

                if (input.AllowUpdate(gameTime))
                {
                    Globals.mAudioManager.PlaySound("MenuChange");
                    // From 0 this wraps to 3; otherwise it steps back one. In trial mode, moving
                    // up from Options reaches 1 and is pushed back to Arcade at 0.
                    mMenuIndex = (mMenuIndex > 0) ? --mMenuIndex : mMenuIndex = 3;

                    // skip survival mode if its the trial version
                    if (Guide.IsTrialMode && mMenuIndex == 1)
                        mMenuIndex--;

                    UpdateMenuColors();
                }
            }

            // check selection
            if (input.SelectActivePlayer())
            {
                input.buttonPressed = true;

                if (input.AllowUpdate(gameTime))
                {
                    Globals.mAudioManager.PlaySound("MenuSelect");
                    // Both game modes push the loading screen, set the global game state and clear
                    // mArcadeLooped. Options and Credits push their own screens and leave the game
                    // state unchanged.
                    switch (mMenuIndex)
                    {
                        case 0:
                            // Arcade
                            ScreenManager.AddScreen(ScreenState.Loading);
                            Globals.mCurrentGameState = GameState.Arcade;
                            Globals.mArcadeLooped = false;
                            break;
                        case 1:
                            // Survival
                            ScreenManager.AddScreen(ScreenState.Loading);
                            Globals.mCurrentGameState = GameState.Survival;
                            Globals.mArcadeLooped = false;
                            break;
                        case 2:
                            // Options
                            ScreenManager.AddScreen(ScreenState.Options);
                            break;
                        case 3:
                            // Credits
                            ScreenManager.AddScreen(ScreenState.Credits);
                            break;
                    }
                }
            }


            // no input
            input.buttonReleased = !input.buttonPressed;
        }

        /// <summary>
        /// Each case rewrites all four items. The selected item gets mSecondary, mScale and its
        /// scaled position, and the rest get mPrimary, scale 1 and their unscaled positions. An
        /// unselected Survival keeps mTrialColor in trial mode instead of mPrimary.
        /// </summary>
        private void UpdateMenuColors()
        {
            switch (mMenuIndex)
            {
                case 0:
                    mArcadeColor = Globals.mSecondary;
                    // if trial mode, change default color
                    if (Guide.IsTrialMode)
                        mSurvivalColor = Globals.mTrialColor;
                    else
                        mSurvivalColor = Globals.mPrimary;
                    mOptionsColor = Globals.mPrimary;
                    mCreditsColor = Globals.mPrimary;

                    mArcadeScale = mScale;
                    mSurvivalScale = 1f;
                    mOptionsScale = 1f;
                    mCreditsScale = 1f;

                    mArcadePosition = mArcadeScaledPosition;
                    mSurvivalPosition = mSurvivalUnScaledPosition;
                    mOptionsPosition = mOptionsUnScaledPosition;
                    mCreditsPosition = mCreditsUnScaledPosition;


                    break;

                case 1:
                    mArcadeColor = Globals.mPrimary;
                    mSurvivalColor = Globals.mSecondary;
                    mOptionsColor = Globals.mPrimary;
                    mCreditsColor = Globals.mPrimary;

                    mArcadeScale = 1f;
                    mSurvivalScale = mScale;
                    mOptionsScale = 1f;
                    mCreditsScale = 1f;

                    mArcadePosition = mArcadeUnScaledPosition;
                    mSurvivalPosition = mSurvivalScaledPosition;
                    mOptionsPosition = mOptionsUnScaledPosition;
                    mCreditsPosition = mCreditsUnScaledPosition;
                    break;

                case 2:
                    mArcadeColor = Globals.mPrimary;

                    // if trial mode, change default color
                    if (Guide.IsTrialMode)
                        mSurvivalColor = Globals.mTrialColor;
                    else
                        mSurvivalColor = Globals.mPrimary;

                    mOptionsColor = Globals.mSecondary;
                    mCreditsColor = Globals.mPrimary;

                    mArcadeScale = 1f;
                    mSurvivalScale = 1f;
                    mOptionsScale = mScale;
                    mCreditsScale = 1f;

                    mArcadePosition = mArcadeUnScaledPosition;
                    mSurvivalPosition = mSurvivalUnScaledPosition;
                    mOptionsPosition = mOptionsScaledPosition;
                    mCreditsPosition = mCreditsUnScaledPosition;
                    break;

                case 3:
                    mArcadeColor = Globals.mPrimary;
                    // if trial mode, change default color
                    if (Guide.IsTrialMode)
                        mSurvivalColor = Globals.mTrialColor;
                    else
                        mSurvivalColor = Globals.mPrimary;
                    mOptionsColor = Globals.mPrimary;
                    mCreditsColor = Globals.mSecondary;

                    mArcadeScale = 1f;
                    mSurvivalScale = 1f;
                    mOptionsScale = 1f;
                    mCreditsScale = mScale;

                    mArcadePosition = mArcadeUnScaledPosition;
                    mSurvivalPosition = mSurvivalUnScaledPosition;
                    mOptionsPosition = mOptionsUnScaledPosition;
                    mCreditsPosition = mCreditsScaledPosition;

                    break;
            }
        }

    }
}
