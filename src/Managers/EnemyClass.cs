/*
 * Enumerates the five enemy classes, from Scout through Turret.
 */
namespace SpaceFighter4.Managers
{
    public enum EnemyClass
    {
        Scout, Fighter, Heavy, Commander, Turret
    }
}
