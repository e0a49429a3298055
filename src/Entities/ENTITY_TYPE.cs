/*
 * Enumerates the entity kinds that an EntityReference carries as its type.
 */
namespace SpaceFighter4.Entities
{
    public enum ENTITY_TYPE
    {
        Turret, CapitalShip, Laser, Energy, Pod, SpaceDebris, AIShip, PlayerShip, OTHER
    }
}
