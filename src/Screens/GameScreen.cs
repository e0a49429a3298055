using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SpaceFighter4.Managers;

namespace SpaceFighter4.Screens
{
    /// <summary>
    /// The screen that plays a game of the mode chosen on the menu.
    /// </summary>
    class GameScreen : Screen
    {
        public GameScreen(ScreenManager screenManager)
            : base(screenManager)
        {
            mScreenState = ScreenState.Game;
        }

        public override void Load(ContentManager content)
        {
            Loaded = true;
        }

        public override void Update(GameTime gameTime)
        {
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
        }
    }
}
