/*
 * Mounts a gun on a capital ship. Each frame the turret rebuilds its world matrix from a fixed
 * offset times the parent's world, copies the parent's velocity and visibility, and lerps its aim
 * toward a lead point. It aims at a pod when the player has locked onto a turret or the parent and
 * a pod's target is a turret or the parent; otherwise it aims at the player's ship. Either target
 * must lie in front of the mount's fixed sight line. Lasers fire on the inherited random interval,
 * only in arcade Phase3 or the space station phase. Its damage overrides replace the AiShip death
 * path: the turret hides, explodes and scores 25.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SpaceFighter4.Entities.Ships;
using SpaceFighter4.Entities.Pods;
using SpaceFighter4.Graphics;
using SpaceFighter4.Managers;
using SpaceFighter4.GameModes;
namespace SpaceFighter4.Entities
{
    public class Turret : AiShip
    {
        //Fields
        public int mId;
        /// <summary>
        /// Placement relative to the parent, reapplied to the parent's World in Reset and in every
        /// Update.
        /// </summary>
        public Matrix mOffset;
        /// <summary>
        /// Sight point in the parent's space. The vector from the turret to this point, once
        /// transformed by the parent's World, becomes mShootingDirection.
        /// </summary>
        public Matrix mSitesDirection;
        public CapitalShips mParent;
        public Vector3 mShootingDirection;
        /// <summary>
        /// Held until the pod is no longer alive; Update clears it at the end of that frame.
        /// </summary>
        public BasePod mTargetPod;

        //Constructor
        public Turret(Matrix offset, Matrix direction, CapitalShips parent, int id, PlayerShip target) :
            base(id, 6, .25f, 0.0f, "", "", "", "Models\\turret3")
        {
            // The base call gives shield 6, turn rate 0.25 and zero thrust, so the turret never
            // drives itself.
            mIsAlive = true;
            mIsDrawn = true;
            mId = id;
            mOffset = offset;
            mSitesDirection = direction * offset;
            mParent = parent;
            mCurrentTargetShip = target;

            // Each step closes 10% of the remaining gap, so 25 steps leave about 0.9^25, roughly
            // 7%, and the turret starts facing close to its sight line.
            Vector3 toTarget = Vector3.Normalize(Vector3.Subtract(mSitesDirection.Translation, offset.Translation));
            for (int i = 0; i < 25; i++)
            {
                mDirection = Vector3.Normalize(Vector3.Lerp(Direction, toTarget, .1f));
                UpdateWorld(); //Must update the world due to how the FOR loop works, causes all turret to look in same direction.
            }

            // Set after the base constructor, replacing the AIShip type and giving Turret a class
            // with no firing case in NormalAi.
            Class = EnemyClass.Turret;
            mEntityType = ENTITY_TYPE.Turret;


        }
        /// <summary>
        /// Restores full shield and visibility and snaps the turret back onto the parent before
        /// rebuilding its world matrix and bounding spheres.
        /// </summary>
        public override void Reset()
        {
            this.Alive = true;
            this.IsDrawn = true;
            this.ShieldStrength = MaxShieldStrength;

            this.mWorld = mOffset * mParent.World;
            this.mPosition = World.Translation;
            UpdateWorld();
            UpdateBoundingSpheres();
        }

        /// <summary>
        /// Does not call base.Update, so no NormalAi steering or base ship movement runs; position
        /// comes only from the parent.
        /// </summary>
        public override void Update(GameTime gameTime, List<Player> playerList)
        {
            if (mIsAlive)
            {
                mCurrentTargetShip = playerList[0].PlayerShip;
                this.mWorld = mOffset * mParent.World;
                this.mPosition = World.Translation;
                this.Velocity = mParent.Velocity; //these should never be used for movment and velocity only used for position offsets for firing

                this.mTargetPosition = Position;
                // The arc centre is computed from the mount, not the barrel, so it turns with the
                // parent but not with the turret's aim.
                this.mShootingDirection = Vector3.Normalize(Vector3.Subtract((this.mSitesDirection *
                                                                              this.mParent.World).Translation,
                                                                              this.mWorld.Translation));

                // Follows the parent each frame, which overrides the IsDrawn set in Reset and the
                // constructor.
                this.IsDrawn = mParent.IsDrawn;

                if (mCurrentTargetShip != null && !mCurrentTargetShip.IsDead)
                {
                    // Pod defense runs only while the player's lock is on a turret or this
                    // turret's parent.
                    if (mCurrentTargetShip.TargetLock.TargetShip is Turret || mCurrentTargetShip.TargetLock.TargetShip == mParent)
                    {
                        if (mTargetPod == null)
                        {
                            //look for a pod
                            foreach (BasePod mPod in MasterPoolManager.mSelf.PodList)
                            {
                                // A pod qualifies only if its own target is a turret or this
                                // parent.
                                if (mPod.TargetShip is Turret || mPod.TargetShip == mParent)
                                {
                                    //look at pod
                                    //first check if target is within constraints
                                    if (WithinConstraints(mPod, this))
                                    {
                                        Direction = Vector3.Lerp(Direction, Vector3.Normalize(LeadTarget(mPod) - Position), mTurnSpeed);
                                        mTargetPod = mPod;
                                        // The search stops at the first matching pod inside the
                                        // arc; pods outside it are passed over.
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    //see if we need to look at target ship
                    if (mTargetPod == null)
                    {
                        //first check if target is within constraints
                        if (WithinConstraints(mCurrentTargetShip, this))
                        {
                            // Aim at the player is updated only when no pod is held and the player
                            // is inside the mount's forward arc.
                            Direction = Vector3.Lerp(Direction, Vector3.Normalize(LeadTarget(mCurrentTargetShip) - Position), mTurnSpeed);
                        }
                    }

                    //check firing solution
                    double gameTotalTime = gameTime.TotalGameTime.TotalMilliseconds;
                    // The timer restarts every interval even outside the firing phases.
                    if ((gameTotalTime - mLastLaserFired) > mLaserInterval)
                    {
                        mLastLaserFired = gameTotalTime;
                        // Reads the arcade phase directly, without checking the current game mode.
                        if (Arcade.mPhase == Arcade.ArcadePhase.Phase3 || Arcade.mPhase == Arcade.ArcadePhase.SpaceStation)
                            FireTurretLasers();
                    }
                }

                if (mTargetPod != null)
                    if (mTargetPod.Alive == false)
                        mTargetPod = null;

                // Runs after aiming, so the world matrix reflects this frame's new Direction.
                UpdateWorld();
                UpdateBoundingSpheres();
            }
        }



        /// <summary>
        /// A held pod is fired on with no line-up or ahead check. The player is fired on only when
        /// InSights and TargetAhead both pass.
        /// </summary>
        public void FireTurretLasers() //cant share names with base since we override a protected, opperations would err.
        {
            if (mTargetPod != null)
            {
                FireLasers(ENTITY_TYPE.Turret, LeadTarget(mTargetPod));
            }
            else
            {
                if (InSights(mCurrentTargetShip, this) && TargetAhead(mCurrentTargetShip))
                    FireLasers(ENTITY_TYPE.Turret, LeadTarget(mCurrentTargetShip));
                else
                    return;
            }
        }


        /// <summary>
        /// Same test as TargetAhead, but steps along mShootingDirection, so the arc is the
        /// half-space in front of the mount's sight line.
        /// </summary>
        public bool WithinConstraints(Entity target, Turret attacker)
        {
            float currentDistance = Vector3.Distance(attacker.Position, target.Position);
            float futureDistance = Vector3.Distance(attacker.Position + attacker.mShootingDirection * 10, target.Position);

            if (currentDistance > futureDistance)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Subtracts damage directly without calling the base, so there is no pool release, pod
        /// drop, kill count or arcade tally; each call at or below zero shield hides the turret and
        /// adds 25 score.
        /// </summary>
        public override void ApplyGeneralDamage(int dmg)
        {
            ShieldStrength -= dmg;

            if (ShieldStrength <= 0)
            {
                this.Alive = false;
                this.IsDrawn = false;

                AnimatedSpriteManager.mSelf.SpawnAnimatedSprite(Position, AnimatedSprite.AnimatedBillboard.EXPLOSION, .25f, 1, 4);
                //make sure to increment score
                MasterPoolManager.mSelf.PlayerList[0].Score += 25;
            }
        }

        public override void ApplyLaserDamage(ENTITY_TYPE type, ENTITY_TYPE shooter)
        {
            // Only laser hits from the player's ship cost shield, one point each, so six hits
            // destroy a turret at full shield.
            if (type == ENTITY_TYPE.Laser && shooter == ENTITY_TYPE.PlayerShip)
            {
                ShieldStrength -= 1;
            }

            

            if (ShieldStrength <= 0)
            {
                this.Alive = false;
                this.IsDrawn = false;

                AnimatedSpriteManager.mSelf.SpawnAnimatedSprite(Position, AnimatedSprite.AnimatedBillboard.EXPLOSION, .25f, 1, 4);

                // Score is added only for a player shot, though the explosion shows for any
                // killer.
                if (shooter == ENTITY_TYPE.PlayerShip)
                {
                    //make sure to increment score
                    MasterPoolManager.mSelf.PlayerList[0].Score += 25;
                }
            }
        }
    }
}
