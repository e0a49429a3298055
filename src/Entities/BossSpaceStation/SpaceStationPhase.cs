/*
 * Enumerates the boss space station phases; NONE is the zero default.
 */
namespace SpaceFighter4.Entities.BossSpaceStation
{
    public enum SpaceStationPhase
    {
        NONE, OuterRing, InnerRing, Core
    }
}
