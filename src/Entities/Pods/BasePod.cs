using System;
using Microsoft.Xna.Framework;
using SpaceFighter4.Entities.Ships;
using SpaceFighter4.GameModes;
using SpaceFighter4.Graphics;
using SpaceFighter4.Managers;

namespace SpaceFighter4.Entities.Pods
{
    /// <summary>
    /// Base of every pod: spawned at a dead enemy, it homes on the player's ship as a collectible
    /// and mounts on a free bone of its kind; from there it is consumed over a number of updates or
    /// launched at the locked target, and in the end it goes back to its pool.
    /// </summary>
    public class BasePod : Entity
    {
        #region Fields

        protected POD_TYPE mPodType;
        protected Arcade.ArcadeRound mRound;

        /// <summary>
        /// The ship the pod is mounted on, null while it flies.
        /// </summary>
        protected Ship mParent;
        protected bool mLaunched;
        /// <summary>
        /// Counted in Update calls, like the amount Ship.ConsumePod passes.
        /// </summary>
        protected int mConsumeUpdatesLeft;

        #endregion

        #region Properties

        public POD_TYPE PodType { get { return mPodType; } }
        public Matrix Offset { get; set; }
        public Ship TargetShip { get; protected set; }
        public bool IsCollectible { get; protected set; }
        public bool BeingConsumed { get; protected set; }

        #endregion

        #region Constructor

        public BasePod(int id, string texture, string normal, string glow, string model,
            float yaw, float roll, float pitch, float rotationRate, bool movable, bool customShader)
            : base(id, yaw, roll, pitch, rotationRate, movable, false, texture, normal, glow, model, customShader)
        {
            mEntityType = ENTITY_TYPE.Pod;
            mMaxThrust = 2500;
        }

        #endregion

        #region Methods

        public bool AttachedToShip()
        {
            return mParent != null;
        }

        public void SetParent(Ship ship)
        {
            mParent = ship;
        }

        /// <summary>
        /// Called on every spawn from the pool, so it also starts the pod's life afresh.
        /// </summary>
        public void SetTarget(Ship ship)
        {
            TargetShip = ship;
            IsCollectible = true;
            mLaunched = false;
            mParent = null;
            BeingConsumed = false;
            mIsDrawn = true;
            mVelocity = Vector3.Zero;
            UpdateWorldMatrix();
            UpdateBoundingSpheres();
        }

        /// <summary>
        /// Kills the pod and hands it back to its pool; with explode it bursts where it is.
        /// </summary>
        public virtual void SelfDestruct(bool explode)
        {
            if (!mIsAlive)
                return;

            // A launched missile is no longer en route once it is gone, hit or shot down.
            if (mLaunched && mPodType == POD_TYPE.WEAPON && TargetShip.mMisslesEnRoute > 0)
                TargetShip.mMisslesEnRoute--;

            if (explode)
            {
                AnimatedSpriteManager.mSelf.SpawnAnimatedSprite(Position, AnimatedSprite.AnimatedBillboard.EXPLOSION, .25f, 1, 4);
                Globals.mAudioManager.PlaySound("Explosion", Position);
            }

            mIsAlive = false;
            mLaunched = false;
            mParent = null;
            BeingConsumed = false;
            MasterPoolManager.mPodManager.Release(mPodType, ID);
        }

        public void DetatchFromShip()
        {
            mParent.RemovePod(this);
            mParent = null;
        }

        /// <summary>
        /// Sends the pod from where it is mounted after the launching ship's locked target.
        /// </summary>
        public void Launch(Ship ship)
        {
            TargetShip = ((PlayerShip)ship).TargetLock.TargetShip;
            IsCollectible = false;
            mLaunched = true;
            mRound = Arcade.mRound;

            mDirection = ship.Direction;
            mUp = ship.Up;
            mRight = ship.Right;
            mVelocity = ship.Velocity;

            if (mPodType == POD_TYPE.WEAPON)
            {
                Globals.mAudioManager.PlaySound("MissileLaunch");
            }
        }

        /// <summary>
        /// Starts the pod's effect on the ship for amount updates. A pod already being consumed is
        /// left alone, so its effect never starts twice.
        /// </summary>
        public void ConsumePod(Ship ship, int amount)
        {
            if (BeingConsumed)
                return;

            BeingConsumed = true;
            mConsumeUpdatesLeft = amount;
            StartConsumableEffect(ship);
        }

        protected virtual void StartConsumableEffect(Ship affectedShip)
        {
            Globals.mAudioManager.PlaySound(mPodType == POD_TYPE.SHIELD ? "ShieldPod" : "EnginePod");
        }

        protected virtual void StopConsumableEffect(Ship affectedShip)
        {
        }

        public override void Update(GameTime gameTime)
        {
            if (!mIsAlive)
                return;

            if (mParent != null)
            {
                // Mounted: the pod rides at its mount bone.
                mWorld = Offset * mParent.World;
                mPosition = mWorld.Translation;
                UpdateBoundingSpheres();

                if (BeingConsumed && --mConsumeUpdatesLeft <= 0)
                {
                    Ship ship = mParent;
                    BeingConsumed = false;
                    StopConsumableEffect(ship);
                    DetatchFromShip();
                    SelfDestruct(false);
                }
            }
            else if (TargetShip != null)
            {
                // A launched pod whose target died has nothing left to reach.
                if (mLaunched && !TargetShip.Alive)
                {
                    SelfDestruct(true);
                    return;
                }

                Vector3 toGoal = (mLaunched ? TargetShip.TargetPosition : TargetShip.Position) - mPosition;
                float distance = toGoal.Length();
                float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

                // Speed builds up from the pod's thrust under the usual drag, always straight at
                // the goal, and a step never carries the pod past it, so it cannot circle its
                // target.
                float speed = (mVelocity.Length() + mMaxThrust * dt) * mDragForce;
                if (distance > 0)
                {
                    Direction = toGoal / distance;
                    mPosition += Direction * Math.Min(speed * dt, distance);
                }
                mVelocity = Direction * speed;

                UpdateRotationVectors();
                UpdateWorldMatrix();
                UpdateBoundingSpheres();
            }
        }

        /// <summary>
        /// The collectible is taken by the ship it homes on; a launched pod does its kind's work
        /// on reaching its target, and on a capital ship that passes it on (bombs and immobilizers
        /// on an open weak point).
        /// </summary>
        public override void collide(Entity en2)
        {
            switch (en2.EntityType)
            {
                case ENTITY_TYPE.PlayerShip:
                    if (IsCollectible && en2 == TargetShip)
                    {
                        IsCollectible = false;
                        ((Ship)en2).AddPod(this);
                    }
                    break;
                case ENTITY_TYPE.AIShip:
                case ENTITY_TYPE.CapitalShip:
                    if (mLaunched && (en2 == TargetShip || en2.EntityType == ENTITY_TYPE.CapitalShip))
                    {
                        HitTarget((Ship)en2);
                    }
                    break;
            }
        }

        protected void HitTarget(Ship target)
        {
            switch (mPodType)
            {
                case POD_TYPE.WEAPON:
                    ((WeaponPod)this).Strike(target);
                    break;
                case POD_TYPE.BIGBOMB:
                    ((BigBombPod)this).BlowUp(target as AiShip);
                    SelfDestruct(true);
                    break;
                case POD_TYPE.SLOW:
                    StopFlying();
                    Globals.mAudioManager.PlaySound("SlowPodHit", Position);
                    ((SlowPod)this).Activate();
                    break;
                case POD_TYPE.GRAVITY:
                    StopFlying();
                    ((GravityPod)this).Activate();
                    break;
            }
        }

        /// <summary>
        /// A pod that holds its effect where it arrived stays alive but hidden, and with no target
        /// it is no longer shot at or hit again.
        /// </summary>
        private void StopFlying()
        {
            mLaunched = false;
            TargetShip = null;
            mIsDrawn = false;
            mVelocity = Vector3.Zero;
        }

        #endregion
    }
}
