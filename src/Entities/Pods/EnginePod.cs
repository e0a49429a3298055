/*
 * Defines a consumable pod that raises a ship's maximum thrust by a fixed amount and turns on its
 * speed boost and trail drawing while active, then undoes exactly those changes when the effect
 * stops.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using SpaceFighter4.Entities.Ships;

namespace SpaceFighter4.Entities.Pods
{
    class EnginePod : BasePod
    {
        private const float ENGINE_POD_BOOST = 1000.0f;
        public const int POD_DURATION = 300;

        public EnginePod(int id)
            :
            base(id,
                "Textures\\Pods\\EnginePodColor", null, "Textures\\Glow\\EnginePodGlow",
                "Models\\Pods\\EnginePod",
                0f, 0f, 0f, 0f, true, 
                true)
        {
            mPodType = POD_TYPE.ENGINE;
        }

        protected override void StartConsumableEffect(Ship affectedShip)
        {
            affectedShip.MaxThrust += ENGINE_POD_BOOST;
            affectedShip.SpeedBoost = true;
            affectedShip.DrawTrails = true;

            base.StartConsumableEffect(affectedShip);
        }

        protected override void StopConsumableEffect(Ship affectedShip)
        {
            // Subtracts the same constant that the start effect added, so thrust returns to its
            // prior value only if each start is paired with exactly one stop.
            affectedShip.MaxThrust -= ENGINE_POD_BOOST;
            affectedShip.SpeedBoost = false;
            affectedShip.DrawTrails = false;
            affectedShip.ClearTrails();

            base.StopConsumableEffect(affectedShip);
        }
    }
}
