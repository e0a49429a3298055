// Stand-in for XNA's Xbox services (Microsoft.Xna.Framework.GamerServices): the component that a game
// adds to reach the Guide. Here it hands the Guide the game window that keyboard input is typed into,
// and completes the keyboard input each frame once it is typed.
namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
            Guide.Window = game.Window;
        }

        public override void Update(GameTime gameTime)
        {
            Guide.Update();
            base.Update(gameTime);
        }
    }
}
