namespace SpaceFighter4.Entities.Pods
{
    /// <summary>
    /// Pod kinds. PodPoolManager keeps no pool for UNDEFINED, so it must never be spawned.
    /// </summary>
    public enum POD_TYPE
    {
        UNDEFINED, // The default; never spawned
        SHIELD,
        WEAPON,
        ENGINE,
        BIGBOMB,
        GRAVITY,
        SLOW,
        // Ordinary enemies keep the default drop type, which means a random pod.
        RANDOM = UNDEFINED
    }
}
