/*
 * Enumerates the nine ship graphics, from Scout through Station, as a plain enum.
 */
namespace SpaceFighter4.Graphics.UserInterface
{
    public enum ShipGraphic
    {
        Scout, Fighter, Heavy, Commander, Turret, Cap1, Cap2, Cap3, Station
    }
}
