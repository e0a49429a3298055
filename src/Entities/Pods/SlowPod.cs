/*
 * A pod that, once activated, holds nearby enemy ships for a fixed number of updates and then
 * destroys itself. Until Activate runs, Update only does the base pod behaviour. Activate picks
 * the ships in range and spawns an immobilize sprite on each. Every later Update brakes those
 * ships, keeps them disabled, moves their sprites and drops ships that have died. When the count
 * runs out the pod resets its state and self-destructs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;

using SpaceFighter4.Managers;
using SpaceFighter4.Entities.Ships;
using static SpaceFighter4.Graphics.AnimatedSprite;

namespace SpaceFighter4.Entities.Pods
{
    class SlowPod : BasePod
    {
        /// <summary>
        /// Length of the hold, counted in Update calls while the effect is active.
        /// </summary>
        public const int EFFECT_DURATION = 1000;
        /// <summary>
        /// Ships whose position lies within this distance of the pod when Activate runs are held.
        /// </summary>
        public const float EFFECT_RADIUS = 1000;

        protected bool mEffectIsActive = false;
        protected int mFramesLeft = SlowPod.EFFECT_DURATION;

        /// <summary>
        /// Ships to drop from the affected list once the list has been walked.
        /// </summary>
        protected List<AiShip> mShipsToRemove = new List<AiShip>();

        /// <summary>
        /// The ships held by the effect
        /// </summary>
        protected List<AiShip> mShipsToBePulled = new List<AiShip>();

        public SlowPod(int id) : 
            base(id, "Textures\\Pods\\TacticalPodColor", null, "Textures\\Glow\\TacticalPodGlow",
            "Models\\Pods\\immobilpod", 0f, 0f, 0f, 0f, true, true)
        {
            this.mPodType = POD_TYPE.SLOW;
            this.mMaxThrust = 4000;
        }

        public override void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            // Before activation the pod behaves as a normal pod; once active, the base update is
            // skipped entirely.
            if (!this.mEffectIsActive)
            {
                base.Update(gameTime);
                return;
            }

            // Cleared each update so that only ships found dead in this pass are removed below.
            mShipsToRemove.Clear();

            this.mFramesLeft--;

            foreach (AiShip ship in mShipsToBePulled)
            {
                // Each update pushes against 95% of the ship's velocity, so the ship slows sharply
                // rather than stopping in one step.
                ship.ApplyForce(-ship.Velocity * 0.95f);
                // Stays true while updates remain; on the final update mFramesLeft reaches 0 and
                // this line releases every held ship.
                ship.Disabled = this.mFramesLeft > 0;

                if (ship.DisabledSprite != null)
                {
                    ship.DisabledSprite.Position = ship.Position;

                    // A dead ship's sprite is cut short and detached. Its removal is deferred
                    // because the list is still being enumerated. A ship whose sprite is already
                    // null is not removed here.
                    if (ship.IsAlive == false)
                    {
                        ship.DisabledSprite.TotalFrames = 0;
                        ship.DisabledSprite = null;
                        mShipsToRemove.Add(ship);
                    }
                }

                
            }

            foreach (AiShip ship in mShipsToRemove)
            {
                if (this.mShipsToBePulled.Contains(ship))
                {
                    this.mShipsToBePulled.Remove(ship);
                    ship.Disabled = false;
                }
            }
            
            // Resets the counter and flag so the pod starts clean, then destroys it; held ships
            // were already released by the loop above.
            if (mFramesLeft <= 0)
            {
                mFramesLeft = SlowPod.EFFECT_DURATION;
                mEffectIsActive = false;
                mShipsToBePulled.Clear();
                this.SelfDestruct(true);
            }
        }

        public void Activate()
        {
            // Calling this on an active pod does nothing, so a second call cannot restart the
            // timer or add ships.
            if (!this.mEffectIsActive)
            {
                this.mFramesLeft = SlowPod.EFFECT_DURATION;
                this.mEffectIsActive = true;

                // Copies the active enemy ships into a new list so the capital ship can be
                // appended without touching the pool's own collection.
                List<AiShip> aiShips =
                    new List<AiShip>(MasterPoolManager.mSelf.EnemyShipPoolManager.ActiveEnemyShipList.Values);

                MasterPoolManager pMgr = MasterPoolManager.mSelf;

                // The capital ship is a candidate only in round 2, and only while it is alive.
                if (pMgr.CapitalShip != null && pMgr.CapitalShip.Alive && this.mRound == GameModes.Arcade.ArcadeRound.Round2)
                {
                    aiShips.Add(pMgr.CapitalShip);
                }

                foreach (AiShip ship in aiShips)
                {
                    // Ships that are already disabled are skipped, so no ship gets a second sprite
                    // or is held twice.
                    if (ship.Disabled == false && Vector3.Distance(ship.Position, this.Position) <= SlowPod.EFFECT_RADIUS)
                    {
                        // Sprite scale depends on ship size: 4 for a capital ship, 1 for heavy
                        // enemies and 0.5 for all others.
                        float effectScale = (ship is CapitalShips) ? 4 :
                            ( ship.Class == EnemyClass.Heavy ? 1.0f : 0.5f); 

                        ship.DisabledSprite = AnimatedSpriteManager.mSelf.SpawnAnimatedSprite(ship.Position,
                            AnimatedBillboard.IMMOBILIZE, effectScale, SlowPod.EFFECT_DURATION, 4);

                        this.mShipsToBePulled.Add(ship);
                    }
                }
            }
        }//end Activate method

    }//end SpaceFighter4.Entities.Pods.SlowPod class
}//end SpaceFighter4.Entities.Pods namespace
