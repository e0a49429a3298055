using SpaceFighter4.Entities.Ships;

namespace SpaceFighter4.Entities.Pods
{
    /// <summary>
    /// Consumable pod that refills the shield and makes the ship invincible while active, with the
    /// shield bubble pulsing.
    /// </summary>
    class ShieldPod : BasePod
    {
        public ShieldPod(int id)
            :
            base(id,
                "Textures\\Pods\\ShieldPodColor", null, "Textures\\Glow\\ShieldPodGlow",
                "Models\\Pods\\ShieldPod",
                0f, 0f, 0f, 0f, true,
                true)
        {
            mPodType = POD_TYPE.SHIELD;
        }

        protected override void StartConsumableEffect(Ship affectedShip)
        {
            // Refilled before invincibility starts, since the setter ignores every write while
            // invincible.
            affectedShip.ShieldStrength = affectedShip.MaxShieldStrength;
            affectedShip.IsInvincible = true;
            affectedShip.ShipShield.IsDrawn = true;
            affectedShip.ShipShield.UsedPod = true;

            base.StartConsumableEffect(affectedShip);
        }

        protected override void StopConsumableEffect(Ship affectedShip)
        {
            affectedShip.IsInvincible = false;
            // The bubble fades out from here as after a hit.
            affectedShip.ShipShield.UsedPod = false;

            base.StopConsumableEffect(affectedShip);
        }
    }
}
