/*
 * Defines a projectile entity that flies in a straight line, and a subclass that steers toward a
 * target, which damage a player ship they hit. Each ball owns an animated billboard from
 * AnimatedSpriteManager. Every update moves the entity, re-centres its bounding sphere and sets
 * the radius to 128 times EnergyScale, then copies position and scale to that sprite. Fire resets
 * position, velocity and lifetime, so a ball can be built once and launched later. CheckCollision
 * filters candidates by type and sphere overlap, and collide applies the effect and ends the ball.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using SpaceFighter4.Entities;
using SpaceFighter4.Graphics;
using static SpaceFighter4.Graphics.AnimatedSprite;
using SpaceFighter4.Managers;
using SpaceFighter4.Entities.Ships;

namespace SpaceFighter4.Entities
{
    public class EnergyBall : Entity
    {
        #region Constants
        /// <summary>
        /// Hit points that collide takes from a PlayerShip through ApplyGeneralDamage.
        /// </summary>
        public const int ENERGY_DMG = 5;
        /// <summary>
        /// Seconds a ball lives after Fire; the lifetime field below starts at the same value for
        /// balls that are never fired.
        /// </summary>
        protected const float LIFETIME = 14.0f;
        #endregion

        protected AnimatedSprite mSprite;
        protected ENTITY_TYPE mParentType;
        protected Vector3 mParentPosition;
        protected float mRemainingLifetime = 14.0f;

        /// <summary>
        /// Multiplier for both the sprite scale and the collision radius; a scale of 0.5 gives a
        /// 64-unit sphere.
        /// </summary>
        protected float mEnergyScale;

        public float RemainingLifetime
        {
            get { return mRemainingLifetime; }
            set { mRemainingLifetime = value; }
        }

        public ENTITY_TYPE ParentType
        {
            get { return mParentType; }
            set { mParentType = value; }
        }

        public float EnergyScale
        {
            get { return mEnergyScale; }
            set { mEnergyScale = value; }
        }

        public Vector3 ParentPosition
        {
            get { return mParentPosition; }
            set { mParentPosition = value; }
        }

        public AnimatedSprite Sprite
        {
            get { return mSprite; }
            set { mSprite = value; }
        }

        // Currently, this is the ball fired from jelly fish.
        public EnergyBall(int id, Vector3 position, ENTITY_TYPE parentType)
            : base(id, 0, true, true, null, null, null, null, false)
        {
            mParentType = parentType;
            mEntityType = ENTITY_TYPE.Energy;
            mParentPosition = position;
            mPosition = mParentPosition;
            Velocity = Vector3.Zero;

            // EnergyScale is still 0 in this constructor, so the sphere starts with radius 0 until
            // EnergyScale is set and UpdateBoundingSphere runs.
            mBoundingSphere = new BoundingSphere(position, 128f * EnergyScale);
            // The sprite is spawned at the start position and kept in mSprite so that updates can
            // move it and collide can hide it.
            mSprite = AnimatedSpriteManager.mSelf.SpawnAnimatedSprite(position, AnimatedBillboard.ENERGY_BALL, 0.01f, -1, 4);
        }

        // Currently, this is the ball fired from jelly fish.
        public EnergyBall(int id, Vector3 position, ENTITY_TYPE parentType, float scale)
            : base(id, 0, true, true, null, null, null, null, false)
        {
            mParentType = parentType;
            mEntityType = ENTITY_TYPE.Energy;
            mParentPosition = position;
            mPosition = mParentPosition;
            mEnergyScale = scale;
            Velocity = Vector3.Zero;

            // Uses the given scale, so a scale of 2 gives a radius of 256 from the start.
            mBoundingSphere = new BoundingSphere(position, 128f * EnergyScale);
            mSprite = AnimatedSpriteManager.mSelf.SpawnAnimatedSprite(position, AnimatedBillboard.ENERGY_BALL, 0.01f, -1, 4);
        }

        /// <summary>
        /// Moves the ball and syncs the sprite like Update, but never counts down lifetime or
        /// checks distance, so a ball driven only by this stays alive until collide or another
        /// caller ends it.
        /// </summary>
        public virtual void LameUpdate(GameTime gameTime)
        {
            if (mIsAlive)
            {
                // Elapsed seconds of this frame, so Velocity is in units per second.
                float msElapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

                Position += Velocity * msElapsed;

                UpdateBoundingSphere();

                mSprite.Position = Position;
                mSprite.Scale = mEnergyScale;
            }
        }

        public override void Update(GameTime gameTime)
        {
            if (mIsAlive)
            {
                float msElapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

                Position += Velocity * msElapsed;

                UpdateBoundingSphere();

                mSprite.Position = Position;
                mSprite.Scale = mEnergyScale;

                // Ends the ball once it is more than about 4899 units from the origin (the square
                // root of 24,000,000) or its lifetime has gone below zero; comparing squared
                // length avoids a square root.
                if (Position.LengthSquared() > 24000000f || mRemainingLifetime < 0)
                {
                    mIsAlive = false;
                }
                else
                {
                    // Lifetime only decreases on frames where the ball survives, so the ball dies
                    // on the first update after it drops below zero.
                    mRemainingLifetime -= msElapsed;
                }

            }
        }

        /// <summary>
        /// Speed is 1000 plus the parent's speed along direction; a parent moving at (300, 400, 0)
        /// gives 1500 units per second. Direction is used as given, so its length also scales the
        /// speed.
        /// </summary>
        public virtual void Fire(Vector3 position, Vector3 direction, Vector3 parentVelocity)
        {
            Direction = direction;
            Position = position;
            Velocity = Vector3.Multiply(Direction, 1000 + parentVelocity.Length());
            RemainingLifetime = LIFETIME;
            UpdateBoundingSphere();
        }

        public override bool CheckCollision(Entity otherEntity)
        {
            // Pods never collide with energy balls, wherever they are.
            if (otherEntity.EntityType == ENTITY_TYPE.Pod)
            {
                return false;
            }
            else if (Alive && mParentType != otherEntity.EntityType)
            {
                // The ball passes through anything of the shooter's type, and a dead ball hits
                // nothing.
                return mBoundingSphere.Intersects(otherEntity.BoundingSphere);
            }
            return false;
        }

        public override void collide(Entity en2)
        {
            // Anything of the shooter's type is ignored here and the ball keeps flying.
            if (mParentType != en2.EntityType)
            {
                switch (en2.EntityType)
                {
                    case ENTITY_TYPE.PlayerShip:
                        Ship tShip = en2 as Ship;
                        // Only player ships take damage; the shake and rumble values set below are
                        // read by the player ship.
                        tShip.ApplyGeneralDamage(ENERGY_DMG);//hp
                        (tShip as PlayerShip).Shot = true;
                        (tShip as PlayerShip).ShakeStrength = 10;
                        (tShip as PlayerShip).Rumble = 0.25f;
                        break;

                    case ENTITY_TYPE.Energy:
                        break;
                        
                    case ENTITY_TYPE.Pod:
                        break;
                    case ENTITY_TYPE.SpaceDebris:
                        break;
                    case ENTITY_TYPE.AIShip:
                        break;
                    default:
                        break;
                }
                // Every other type, including those that take no damage, hides the sprite and ends
                // the ball.
                mSprite.IsDrawn = false;
                mIsAlive = false;

            }
        }

        /// <summary>
        /// Keeps the sphere at the current position with radius 128 times EnergyScale; code that
        /// moves the ball or changes its scale needs to call this before CheckCollision.
        /// </summary>
        protected void UpdateBoundingSphere()
        {
            mBoundingSphere.Center = mPosition;
            mBoundingSphere.Radius = 128f * mEnergyScale;
        }
    }

    /// <summary>
    /// A ball that accelerates toward a target entity on every update instead of flying straight.
    /// </summary>
    class TrackingEnergyBall : EnergyBall
    {
        protected Entity mTarget;

        public TrackingEnergyBall(int id, Vector3 position, ENTITY_TYPE parentType, Entity Target)
            : base(id, position, parentType)
        {
            mTarget = Target;
            // Lives 10 seconds if never fired; Fire replaces this with 14.
            mRemainingLifetime = 10.0f;
        }

        public TrackingEnergyBall(int id, Vector3 position, ENTITY_TYPE parentType, Entity Target, float scale)
            : base(id, position, parentType, scale)
        {
            mTarget = Target;
            mRemainingLifetime = 10.0f;
        }

        public override void Update(GameTime gameTime)
        {
            if (mIsAlive)
            {
                Vector3 dif;

                if (mTarget != null)
                {
                    // Acceleration points from the ball to the target at 1000 units per second
                    // squared; velocity builds up over several frames, so the ball curves rather
                    // than snapping onto the target.
                    dif = mTarget.Position - mPosition;
                    dif.Normalize();
                    Acceleration = dif * 1000f; //1000

                    //if target is destroyed, remove the ball
                    if (!mTarget.Alive)
                        Alive = false;
                }

                // Adds acceleration to velocity, applies drag as a per-frame factor, then moves by
                // the new velocity; with a null target, the acceleration left from earlier frames
                // still applies.
                mVelocity += mAcceleration * (float)gameTime.ElapsedGameTime.TotalSeconds;

                mVelocity *= mDragForce;
                mPosition += mVelocity * (float)gameTime.ElapsedGameTime.TotalSeconds;


                float msElapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

                UpdateBoundingSphere();

                mSprite.Position = Position;
                mSprite.Scale = mEnergyScale;

                // Unlike the base class there is no distance limit, so only lifetime, the target's
                // death or a collision ends this ball.
                if (mRemainingLifetime < 0)
                {
                    mIsAlive = false;
                }
                else
                {
                    mRemainingLifetime -= msElapsed;
                }

            }


        }

        /// <summary>
        /// Starts with the parent's velocity instead of a fixed launch speed, so the homing
        /// acceleration sets its course; direction only sets Direction.
        /// </summary>
        public override void Fire(Vector3 position, Vector3 direction, Vector3 parentVelocity)
        {
            Direction = direction;
            Position = position;
            Velocity = parentVelocity;
            RemainingLifetime = 14.0f;
            UpdateBoundingSphere();
        }


    }
}
