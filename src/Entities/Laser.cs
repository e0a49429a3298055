/*
 * Defines a pooled laser bolt that flies straight from a ship's gun mount toward a target point
 * for three seconds. Fire places it using the ship's world matrix and sets its speed. Update moves
 * it and returns it to LaserPoolManager when its lifetime runs out, and Draw renders the laser
 * model stretched along its length in a single colour. CheckCollision and collide decide what it
 * can hit and apply damage through the ship, and each accepted hit also returns the laser to the
 * pool.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using SpaceFighter4.Entities;
using SpaceFighter4.Managers;
using SpaceFighter4.Entities.Pods;
using SpaceFighter4.Entities.Ships;

namespace SpaceFighter4.Entities
{
    public class Laser : Entity
    {
        public const int LASER_DMG = 1;

        /// <summary>
        /// Seconds left before the laser is released back to the pool; Fire resets it to 3.
        /// </summary>
        private float mLifetime = 3.0f;
        private ENTITY_TYPE mParentType;
        /// <summary>
        /// Used for every lighting term in Draw, so the bolt shows in one colour; red unless set.
        /// </summary>
        private Vector3 mLaserColor = new Vector3(1.0f,0f,0f);


        public float Lifetime
        {
            get
            {
                return mLifetime;
            }
            set
            {
                mLifetime = value;
            }
        }

        public ENTITY_TYPE ParentType
        {
            get
            {
                return mParentType;
            }
            set
            {
                mParentType = value;
            }
        }

        public Vector3 LaserColor
        {
            get
            {
                return mLaserColor;
            }
            set
            {
                mLaserColor = value;
            }
        }

        public Laser(int id)
            : base(id, 0, true, false, null, null, null, "Models\\laser", false)
        {
            mEntityType = ENTITY_TYPE.Laser;
            // A fixed 5-unit collision sphere that UpdateBoundingSpheres moves with the laser.
            mBoundingSphere = new BoundingSphere(Vector3.Zero, 5.0f);
            // Stretches the model ten times along its local Z axis to form a long bolt.
            mScale = Matrix.CreateScale(1.0f, 1.0f, 10.0f);
        }

        public override void Update(GameTime gameTime)
        {
            if (mIsAlive)
            {
                float msElapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

                Position += Velocity * msElapsed;

                UpdateBoundingSpheres();

                // While time remains, the world translation follows Position; once it runs out,
                // the laser is released by ID rather than destroyed, so it can be fired again.
                if (mLifetime > 0)
                {
                    mWorld.Translation = Position;
                    mLifetime -= msElapsed;
                }
                else
                {
                    LaserPoolManager.Release(this.ID);
                }
            }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (mIsAlive && mIsDrawn)
            {
                mModel.CopyAbsoluteBoneTransformsTo(mBoneTransforms);
                foreach (var mesh in mModel.Meshes)
                {
                    foreach (BasicEffect effect in mesh.Effects)
                    {
                        effect.EnableDefaultLighting();

                        // Diffuse, ambient, emissive and specular all get the same colour, so
                        // every lighting term adds the same hue.
                        effect.DiffuseColor = LaserColor;
                        effect.AmbientLightColor = LaserColor;
                        effect.EmissiveColor = LaserColor;
                        effect.SpecularColor = LaserColor;
                        effect.SpecularPower = 64.0f; //best 64

                        // Order is bone transform, then length scale, then the laser's world
                        // matrix, so the stretch happens in model space before placement.
                        effect.World = mBoneTransforms[mesh.ParentBone.Index]
                                        * mScale * mWorld;
                        effect.View = Globals.mView;
                        effect.Projection = Globals.mProjection;
                    }
                    mesh.Draw();
                }
            }
        }

        public void Fire(Matrix shipWorld, Matrix localTransform,
                        Vector3 targetPos, Vector3 parentVelocity)
        {
            // localTransform is the mount offset in ship space; multiplying it by the ship's world
            // matrix gives the muzzle in world space, and its translation becomes the start point.
            World = localTransform * shipWorld;
            Position = World.Translation;

            // Aims from the muzzle, not the ship centre, at the target point.
            Direction = Vector3.Normalize(targetPos - Position);

            // Speed is 1000 plus the ship's current speed; a ship moving at 200 fires at 1200
            // units per second, which covers about 3600 units in the 3-second life.
            Velocity = Vector3.Multiply(Direction, 1000 + parentVelocity.Length());

            Lifetime = 3.0f;

            UpdateBoundingSpheres();
            UpdateWorldMatrix();
        }

        public override bool CheckCollision(Entity otherEntity)
        {
            // A pod can only be hit while its target ship is a Turret or CapitalShips, and only
            // where the spheres meet.
            if (otherEntity.EntityType == ENTITY_TYPE.Pod)
            {
                if ((otherEntity as BasePod).TargetShip is Turret ||
                        (otherEntity as BasePod).TargetShip is CapitalShips)
                    return mBoundingSphere.Intersects(otherEntity.BoundingSphere);
                else return false;
            }
            else if (mParentType != otherEntity.EntityType)
            {
                return mBoundingSphere.Intersects(otherEntity.BoundingSphere);
            }
            return false;
        }

        public override void collide(Entity en2)
        {
            // A hit on the shooter's own type is ignored and the laser is not released.
            if (mParentType != en2.EntityType)
            {
                switch (en2.EntityType)
                {
                    case ENTITY_TYPE.Pod:
                        // Only lasers fired by a player ship destroy pods; other lasers stop at
                        // the pod without harming it.
                        if (mParentType == ENTITY_TYPE.PlayerShip)
                        {
                            (en2 as BasePod).SelfDestruct(true);
                        }
                        break;
                    case ENTITY_TYPE.AIShip:
                    case ENTITY_TYPE.PlayerShip:
                        Ship tShip = en2 as Ship;
                        // The ship works out the damage from this laser's type and the shooter's
                        // type.
                        tShip.ApplyLaserDamage(EntityType, ParentType);
                        if (tShip is PlayerShip)
                        {
                            ((PlayerShip)tShip).Shot = true;
                        }
                        break;
                    case ENTITY_TYPE.CapitalShip:
                        break;
                    case ENTITY_TYPE.Laser:
                        break;
                    case ENTITY_TYPE.Energy:
                        break;
                    default:
                        break;
                }
                // Every accepted hit returns the laser to the pool, including types that take no
                // damage here.
                LaserPoolManager.Release(this.ID);

            }
        }
    }
}
