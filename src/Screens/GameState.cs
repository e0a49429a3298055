/*
 * Enumerates the game modes plus Pause, with None as the zero default.
 */
namespace SpaceFighter4.Screens
{
    public enum GameState
    {
        None, Tutorial, Arcade, Survival, Versus, Pause
    }
}
