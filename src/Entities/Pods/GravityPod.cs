using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SpaceFighter4.Entities.Ships;
using SpaceFighter4.Graphics;
using SpaceFighter4.Managers;

namespace SpaceFighter4.Entities.Pods
{
    /// <summary>
    /// Pod that, once activated, opens a black hole where it arrived and pulls every enemy within
    /// EFFECT_RADIUS towards its centre for EFFECT_DURATION updates, then destroys itself.
    /// </summary>
    class GravityPod : BasePod
    {
        public const int EFFECT_DURATION = 600;
        public const float EFFECT_RADIUS = 1000;
        /// <summary>
        /// Added to a ship's velocity each update, towards the centre.
        /// </summary>
        public const float PULL_FORCE = 25;

        protected bool mEffectIsActive = false;
        protected int mFramesLeft;
        protected AnimatedSprite mBlackHole;
        protected int mGravitySoundIndex = -1;

        public GravityPod(int id)
            :
            base(id,
                "Textures\\Pods\\TacticalPodColor", null, "Textures\\Glow\\TacticalPodGlow",
                "Models\\Pods\\gravitypod",
                0f, 0f, 0f, 0f, true,
                true)
        {
            mPodType = POD_TYPE.GRAVITY;
        }

        public override void Update(GameTime gameTime)
        {
            if (!mEffectIsActive)
            {
                base.Update(gameTime);
                return;
            }

            foreach (KeyValuePair<int, AiShip> pair in MasterPoolManager.mSelf.EnemyShipPoolManager.ActiveEnemyShipList)
            {
                AiShip ship = pair.Value;
                Vector3 toCentre = Position - ship.Position;
                float distance = toCentre.Length();

                if (distance > 0 && distance <= EFFECT_RADIUS)
                {
                    ship.ApplyForce(toCentre / distance * PULL_FORCE);
                }
            }

            if (--mFramesLeft <= 0)
            {
                SelfDestruct(true);
            }
        }

        /// <summary>
        /// Ends the black hole and its sound with the pod, also when something destroys the pod
        /// before its time is up.
        /// </summary>
        public override void SelfDestruct(bool explode)
        {
            if (mEffectIsActive)
            {
                mEffectIsActive = false;
                mBlackHole.TotalFrames = 0;
                Globals.mAudioManager.StopGravitySound(mGravitySoundIndex);
            }
            base.SelfDestruct(explode);
        }

        public void Activate()
        {
            if (!mEffectIsActive)
            {
                mEffectIsActive = true;
                mFramesLeft = EFFECT_DURATION;
                // Loops until the effect ends.
                mBlackHole = AnimatedSpriteManager.mSelf.SpawnAnimatedSprite(Position,
                    AnimatedSprite.AnimatedBillboard.BLACK_HOLE, 3.0f, -1, 4);
                mGravitySoundIndex = Globals.mAudioManager.PlaySound("GravityHit");
            }
        }
    }
}
