using SpaceFighter4.Entities.Ships;

namespace SpaceFighter4.Entities.Pods
{
    /// <summary>
    /// Missile pod: launched, it tracks the locked target and bursts on it.
    /// </summary>
    class WeaponPod : BasePod
    {
        /// <summary>
        /// Damage to an ordinary enemy, the 10 that PlayerShip counts per missile en route.
        /// Capital ships and the station take their own amounts when a pod hits them.
        /// </summary>
        public const int WEAPON_POD_DAMAGE = 10;

        public WeaponPod(int id)
            :
            base(id,
                "Textures\\Pods\\WeaponPodColor", null, "Textures\\Glow\\WeaponPodGlow",
                "Models\\Pods\\WeaponPod",
                0f, 0f, 0f, 0f, true,
                true)
        {
            mPodType = POD_TYPE.WEAPON;
        }

        public void Strike(Ship target)
        {
            target.ApplyGeneralDamage(WEAPON_POD_DAMAGE);
            SelfDestruct(true);
        }
    }
}
