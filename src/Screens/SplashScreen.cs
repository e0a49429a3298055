/*
 * Shows the title screen and waits for the select input to start loading stored data, then hands
 * over to the menu. The constructor subscribes to the storage manager's load event, and a select
 * press while this screen is on top calls BeginLoad. When the event arrives, the handler exits the
 * screen, unsubscribes and adds the menu screen. Load must run before Draw, since it fetches the
 * textures and font and lays out the prompt.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using SpaceFighter4.Managers;


namespace SpaceFighter4.Screens
{
    class SplashScreen : Screen
    {
        /// <summary>
        /// The prompt is drawn as three pieces: this text, the button image, then mStart.
        /// </summary>
        private const string mPress = "Press ";
        private const string mStart = " To Start";

        Texture2D mBackground;
        Texture2D mTitle;
        Texture2D mAButton;
        SpriteFont mFont;

        Vector2 mPressTextLocation;
        Vector2 mStartTextLocation;
        Vector2 mMessageButtonLocation;

        public SplashScreen(ScreenManager screenManager)
            : base(screenManager) {

            Globals.mStorageManager.LoadEvent += OnLoadEvent;
        }

        /// <summary>
        /// Positions and rectangles to make it look correct.
        /// </summary>
        private void Initialize() {

            // Lays out the prompt in the title safe area, centred horizontally and placed at three
            // quarters of the free vertical space. For example, a 1152×648 area at (64,36) with a
            // 400×60 prompt gives a margin of (376, 441) and a draw point of (440, 477).
            Rectangle titleSafeArea = mScreenManager.TitleSafeArea;

            Vector2 pressTextSize = mFont.MeasureString(mPress);
            Vector2 startTextSize = mFont.MeasureString(mStart);

            Vector2 buttonSize = new Vector2(mAButton.Width, mAButton.Height);
            Vector2 messageSize = mFont.MeasureString(mPress + mStart) + buttonSize;

            Vector2 screenSize = new Vector2(titleSafeArea.Width, titleSafeArea.Height);
            Vector2 margin = new Vector2((screenSize.X - messageSize.X) * 0.5f, (screenSize.Y - messageSize.Y) * 0.75f);
            Vector2 bottomLeft = margin + new Vector2(titleSafeArea.Left, titleSafeArea.Top);

            mPressTextLocation = bottomLeft;
            // Each piece starts where the previous one ends: the button after the width of the
            // first text, then the closing text after the button width.
            mMessageButtonLocation = bottomLeft + new Vector2(pressTextSize.X, 0);
            mStartTextLocation = mMessageButtonLocation + new Vector2(buttonSize.X, 0);

        }

        public override void Load(ContentManager Content) {

            mBackground = Content.Load<Texture2D>("Screens\\TitleBackground");
            mTitle = Content.Load<Texture2D>("Screens\\Title");
            mAButton = Content.Load<Texture2D>("HUD\\Buttons\\aButton");
            mFont = Content.Load<SpriteFont>("SpriteFonts\\TitleFont");
            mLoaded = true;

            Initialize();

        }

        public override void Update(GameTime gameTime)
        {
            HandleInput(gameTime, Globals.mInputManager);
        }
        public override void Draw(SpriteBatch spriteBatch)
        {
            Rectangle titleSafeArea = mScreenManager.TitleSafeArea;

            spriteBatch.Begin();
            spriteBatch.Draw(mBackground, mScreenRect, Color.White);
            // The title texture is stretched over the whole title safe area.
            spriteBatch.Draw(mTitle, titleSafeArea, Color.White);
            spriteBatch.Draw(mAButton, mMessageButtonLocation, Color.White);
            spriteBatch.DrawString(mFont, mPress, mPressTextLocation, Color.White);
            spriteBatch.DrawString(mFont, mStart, mStartTextLocation, Color.White);
            spriteBatch.End();
        }
        
        void HandleInput(GameTime gameTime, InputManager inputManager)
        {
            // Only the top screen reacts, so screens pushed above this one take the input.
            if (!IsTopScreen) {
                return;
            }

            if (inputManager.Select()) {
                Globals.mStorageManager.BeginLoad();
            }
        }

        private void OnLoadEvent(object sender, EventArgs args) {
            // Unsubscribing keeps later loads from running this handler again after the screen has
            // exited.
            ExitScreen();
            Globals.mStorageManager.LoadEvent -= OnLoadEvent;
            Globals.mScreenManager.AddScreen(ScreenState.Menu);
        }

    }
}
