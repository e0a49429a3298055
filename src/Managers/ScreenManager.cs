using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceFighter4.Screens;

namespace SpaceFighter4.Managers
{
    public class ScreenManager
    {
        private Game mGame;

        public Game Game
        {
            get { return mGame; }
        }

        private GameScreen mGameScreen;

        private List<Screen> mScreens = new List<Screen>();
        private List<Screen> mUpdateScreens = new List<Screen>();

        public ScreenManager(Game game)
        {
            mGame = game;
            mGameScreen = new GameScreen(this);
            mTitleSafeArea = Globals.mGraphicsDevice.Viewport.TitleSafeArea;
            
            //At the end of this manually add the splash screen to show off our game.
            AddScreen(ScreenState.Splash);
        }
	    private Rectangle mTitleSafeArea;

        public Rectangle TitleSafeArea
        {
            get { return mTitleSafeArea; }
        }
	
        public void Update(GameTime gameTime)
        {
            Globals.mInputManager.StartUpdate();
#if XBOX360
#else
            if (Globals.mInputManager.ToggleFullScreen())
            {
                Globals.mGraphicsDeviceManager.ToggleFullScreen();
            }
#endif
            mUpdateScreens.Clear();

            foreach (Screen screen in mScreens)
            {
                screen.IsTopScreen = false;
                mUpdateScreens.Add(screen);
            }

            //Set the last screen to the top screen
            mUpdateScreens.Last().IsTopScreen = true;

            //Update the screens from the top of the list down.
            while (mUpdateScreens.Count > 0)
            {
                Screen screen = mUpdateScreens[mUpdateScreens.Count - 1];
                mUpdateScreens.RemoveAt(mUpdateScreens.Count - 1);
                screen.Update(gameTime);
            }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            //Draw all the screens
            foreach (Screen screen in mScreens)
            {
                screen.Draw(spriteBatch);
            }
        }
        public void AddScreen(ScreenState screenState)
        {    
            Screen screen;
            switch (screenState)
            {
                case ScreenState.Game:
                    screen = mGameScreen;
                    break;
                case ScreenState.Menu:
                    screen = new MenuScreen(this);
                    break;
                case ScreenState.Loading:
                    screen = new LoadingScreen(this);
                    (screen as LoadingScreen).ScreenToLoad = mGameScreen;
                    break;
                case ScreenState.HighScore:
                    screen = new HighScoreScreen(this);
                    break;
                case ScreenState.Credits:
                    screen = new CreditsScreen(this);
                    break;
                case ScreenState.Options:
                    screen = new OptionsScreen(this);
                    break;
                case ScreenState.Controller:
                    screen = new ControllerScreen(this);
                    break;
                case ScreenState.Splash:
                    screen = new SplashScreen(this);
                    break;
                default:
                    screen = null;
                    break;            
            };

            if (!screen.Loaded)
            {
                screen.Load(Game.Content);
                screen.Loaded = true;
            }

            mScreens.Add(screen);
            mUpdateScreens.Add(screen);
        }

        public void RemoveScreen(Screen screen)
        {
            screen.Loaded = false;
            mScreens.Remove(screen);
            mUpdateScreens.Remove(screen);
        }

        public Screen[] GetScreens()
        {
            return mScreens.ToArray();
        }
        
        public void Unload()
        {
        }
       
    }
}
