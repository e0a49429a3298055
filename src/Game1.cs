using Microsoft.Xna.Framework;

namespace SpaceFighter4
{
    /// <summary>
    /// The game: sets up the shared state and runs the screens.
    /// </summary>
    public class Game1 : Game
    {
        public Game1()
        {
        }
    }
}
