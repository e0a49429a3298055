/*
 * Enumerates the screens, with Unknown as the final value.
 */
namespace SpaceFighter4.Managers
{
    public enum ScreenState
    {
        Menu, Multi, Options, Credits, Game, Controller, Loading, HighScore, Splash, Unknown
    }
}
