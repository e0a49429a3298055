/*
 * Damages enemy ships around the pod when BlowUp is called. It scans the enemy pool's active list
 * for ships within 500 units of the pod, damages each one by an amount that falls off linearly
 * with distance, and then spawns an explosion sprite at the pod's position.
 */
using System;
using System.Collections.Generic;
using SpaceFighter4.Entities.Ships;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceFighter4.Managers;

namespace SpaceFighter4.Entities.Pods
{
    public class BigBombPod : BasePod
    {
        #region Declarations
        public const int BOMB_POD_DAMAGE = 60;
        public const float EXPLOSION_RADIUS = 500f;

        #endregion

        #region BigBomb Pod Constructor

        public BigBombPod(int id)
            : base(id, "Textures\\Pods\\TacticalPodColor", null, "Textures\\Glow\\TacticalPodGlow", "Models\\Pods\\bigbombpod", 0, 0, 0, 0, true, true)
        {
            mPodType = POD_TYPE.BIGBOMB;
        }

        #endregion

        #region Public Methods

        public void BlowUp(AiShip aiship)
        {
            Dictionary<int, AiShip> aiDictionary = MasterPoolManager.mSelf.EnemyShipPoolManager.ActiveEnemyShipList;

            List<AiShip> closePoints = new List<AiShip>();

            // Which enemies are in the blast radius
            foreach (KeyValuePair<int, AiShip> pair in aiDictionary)
            {
                AiShip o = pair.Value;
                if (Vector3.Distance(o.Position,Position) <= EXPLOSION_RADIUS)
                {
                    closePoints.Add(o);
                }
            }

            // Count damage for individual ships based on distance from center of explosion
            foreach (AiShip entity in closePoints)
            {
                // Damage is applied in this second pass so that ApplyGeneralDamage is never called
                // while the active dictionary is being enumerated; a Dictionary throws if it is
                // changed mid-enumeration.
                float distance = Vector3.Distance(entity.Position, this.Position);
                // Linear falloff: a ship 250 units away takes (1 - 0.5) * 60 = 30, and a ship at
                // exactly 500 takes 0. Convert.ToInt32 rounds to the nearest integer, so a ship
                // 490 units away gets 1.2, which becomes 1.
                int damage = Convert.ToInt32((1 - (distance / EXPLOSION_RADIUS)) * BOMB_POD_DAMAGE);
                entity.ApplyGeneralDamage(damage);
            }

            AnimatedSpriteManager.mSelf.SpawnAnimatedSprite(Position, SpaceFighter4.Graphics.AnimatedSprite.AnimatedBillboard.EXPLOSION, 2f, 128, 4);
        }

        #endregion
    }
}
