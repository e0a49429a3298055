/*
 * A round-three capital ship that charges energy balls along gun bones of its model, launches them
 * at its target, and can be made to collapse them onto itself by a free gravity pod. CreateCapShip
 * reads the gun locator bones into paired base and end transforms. FireEnergyBalls adds one
 * charging ball per base, and UpdateChargingEnergyBalls grows each ball from base toward end and
 * launches it when full. A gravity pod hitting while charging switches to UpdateCollapsingBalls,
 * which runs the balls back to their bases over two seconds, damages the ship for each finished
 * ball and then clears them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceFighter4.Graphics;
using SpaceFighter4.Managers;
using static SpaceFighter4.GameModes.Arcade;

namespace SpaceFighter4.Entities.Ships
{
    public class CapitalShipRound3 : CapitalShips   
    {
        /// <summary>
        /// Set on every charging update from each ball in turn, so it ends with the state of the
        /// last ball visited. collide reads it to decide whether a gravity pod starts a collapse.
        /// </summary>
        protected bool mIsCharging;
        protected bool mEngergyBallsCollapsing;

        public bool EnergyCharging
        {
            get { return mIsCharging; }
        }

        /// <summary>
        /// Handle returned by PlaySound for the gravity hit sound; it is used to stop that sound
        /// when collapse damage lands.
        /// </summary>
        protected int mGravitySoundIndex = -1;

        protected TimeSpan mDurationCollasped = new TimeSpan(0, 0, 0);
        /// <summary>
        /// A collapse runs over two seconds of game time, and mDurationCollasped accumulates
        /// elapsed time toward it.
        /// </summary>
        protected TimeSpan mTotalCollapsingTime = new TimeSpan(0, 0, 2);
       
        /// <summary>
        /// Keys run 0, 1, 2 in bone order, and a base and an end with the same key form one gun.
        /// The update methods expect every base key to also exist in mPlasmaEnds.
        /// </summary>
        protected Dictionary<int, Matrix> mPlasmaBases = new Dictionary<int, Matrix>();
        protected Dictionary<int, Matrix> mPlasmaEnds = new Dictionary<int, Matrix>();

        public CapitalShipRound3(int id) : base(id)
        {
        }

        public override void CreateCapShip(Vector3 position, int shieldStrength, float rotationRate, float thrust,
            Texture2D texture, Texture2D normal, Texture2D glow, Model model, ArcadeRound round, bool invul, float spawnInterval)
        {
            base.CreateCapShip(position, shieldStrength, rotationRate, thrust, texture, normal, glow, model, round, invul, spawnInterval);

            mWeakPoint.Radius = mWeakPoint.Radius * 2;
            
            GetPlasmaBallLocators();
        }

        private void GetPlasmaBallLocators()
        {
            foreach( ModelBone bone in this.mModel.Bones )
            {
                // Bones named loc_gun…1 are bases and loc_gun…2 are ends. Each is keyed by how
                // many of its kind were found so far, so the nth base pairs with the nth end.
                if( bone.Name.StartsWith("loc_gun") && bone.Name.EndsWith("1") )
                {
                    this.mPlasmaBases.Add(this.mPlasmaBases.Count, bone.Transform);
                }
                else if (bone.Name.StartsWith("loc_gun") && bone.Name.EndsWith("2"))
                {
                    this.mPlasmaEnds.Add(this.mPlasmaEnds.Count, bone.Transform);
                }     
            }
        }

        protected override void FireEnergyBalls(Vector3 targetPos)
        {
            // The charge sound plays only when no charge is under way, so repeated calls while
            // charging stay silent.
            if (!mIsCharging)
            {
                Globals.mAudioManager.PlaySound("EnergyCharge");
            }

            for(int i = 0; i < mPlasmaBases.Count; i++)
            {
                // A gun that still has a charging ball keeps it; only empty slots get a new ball.
                // The new ball sits at the base bone's translation until the next update moves it
                // into world space.
                if (!mChargingEnergyBalls.ContainsKey(i))
                {
                    TrackingEnergyBall energyBallTrack = new TrackingEnergyBall(0,
                        this.mPlasmaBases[i].Translation, this.EntityType, mCurrentTargetShip);
                    this.mChargingEnergyBalls.Add(i, energyBallTrack);
                }
            }
        }//end FireEnergyBalls method


        public override void Update(GameTime gameTime, List<Player> playerList)
        {
            base.Update(gameTime, playerList);
        }//end Update method

        protected override void UpdateChargingEnergyBalls(GameTime gameTime)
        {
            if(!mEngergyBallsCollapsing)
            {
                // Launched keys are collected here and removed after the loop, because the
                // dictionary cannot change while it is enumerated.
                List<int> idsToRemove = new List<int>();
                
                foreach (KeyValuePair<int, EnergyBall> energyBall in mChargingEnergyBalls)
                {
                    EnergyBall orb = energyBall.Value;

                    // A full ball is launched along the gun's base-to-end direction scaled to
                    // 1000. Its velocity aims at the lead point when the target is ahead, and
                    // otherwise follows the ship's heading.
                    if (orb.EnergyScale >= 1.0f)
                    {
                        mIsCharging = false;

                        Vector3 worldStart = Vector3.Transform(mPlasmaBases[energyBall.Key].Translation, mWorld);
                        Vector3 worldEnd = Vector3.Transform(mPlasmaEnds[energyBall.Key].Translation, mWorld);
                        
                        Vector3 orbDir = Vector3.Subtract(worldEnd, worldStart);
                        orbDir.Normalize();
                        orbDir *= 1000;

                        Vector3 vel = TargetAhead(mCurrentTargetShip) ? Vector3.Normalize(LeadTarget(mCurrentTargetShip) - orb.Position) : Direction;

                        Globals.mAudioManager.PlaySound("EnergyLaunch");

                        MasterPoolManager.mSelf.AddEnergyBallFromCapShip(orb, vel, orbDir);

                        idsToRemove.Add(energyBall.Key);
                    }
                    else
                    {
                        mIsCharging = true;
                        // Each update adds 0.001, so a ball starting at 0 is full after 1000
                        // updates. Its position is the same fraction of the way from base to end,
                        // for example halfway at scale 0.5.
                        orb.EnergyScale += 0.001f;

                        Vector3 bone1 = Vector3.Transform(this.mPlasmaBases[energyBall.Key].Translation, mWorld);

                        Vector3 bone2 = Vector3.Transform(this.mPlasmaEnds[energyBall.Key].Translation, mWorld);

                        Vector3 lerped = Vector3.Lerp(bone1, bone2, orb.EnergyScale);
                        orb.Position = lerped;
                    }

                    orb.LameUpdate(gameTime);
                }

                for (int i = 0; i < idsToRemove.Count; i++)
                {
                    this.mChargingEnergyBalls.Remove(idsToRemove[i]);
                }
            }
            else
            {
                UpdateCollapsingBalls(gameTime);
            }
        }//end UpdateChargingEnergyBalls method

        protected virtual void UpdateCollapsingBalls(GameTime gameTime)
        {
            // Elapsed time is shared by all balls, so they all move back at the same rate.
            this.mDurationCollasped += gameTime.ElapsedGameTime;

            float damage = 0.0f;
            int ballsOffscreen = 0;
            bool dmgApplied = false;
            List<int> orbsDone = new List<int>();

            foreach (KeyValuePair<int, EnergyBall> energyBall in mChargingEnergyBalls)
            {
                EnergyBall orb = energyBall.Value;
                // The scale starts at 1 minus the ball's charge and grows by elapsed time over two
                // seconds; with EnergyScale 0.6 it starts at 0.4 and reaches 1 after 1.2 seconds.
                // Lerping from end to base by this value puts the ball exactly where charging left
                // it, then carries it to the base.
                float orbScale = 1.0f - orb.EnergyScale + Convert.ToSingle(mDurationCollasped.TotalMilliseconds / mTotalCollapsingTime.TotalMilliseconds);

                if (orbScale < 1.0f)
                {
                    Vector3 bone1 = Vector3.Transform(this.mPlasmaBases[energyBall.Key].Translation, mWorld);

                    Vector3 bone2 = Vector3.Transform(this.mPlasmaEnds[energyBall.Key].Translation, mWorld);

                    Vector3 lerped = Vector3.Lerp(bone2, bone1, orbScale);
                    orb.Position = lerped;

                    orb.LameUpdate(gameTime);
                }
                else if (energyBall.Value.Alive == true)
                {
                    ballsOffscreen++;
                    dmgApplied = true;
                    orbsDone.Add(energyBall.Key);

                    // A ball's damage is its charge times 400, rounded to whole points; a ball at
                    // 0.6 adds 240.
                    damage += Convert.ToInt32(energyBall.Value.EnergyScale * 400);
                    AnimatedSpriteManager.mSelf.SpawnAnimatedSprite(energyBall.Value.Position, AnimatedSprite.AnimatedBillboard.EXPLOSION, 1.0f, 128, 4);
                    energyBall.Value.Alive = false;
                    energyBall.Value.Sprite.IsDrawn = false;
                }
                else
                {
                    // A ball that finished on an earlier update counts as done but adds no further
                    // damage.
                    ballsOffscreen++;
                }// end else
            }// end foreach(KeyValuePair<int,EnergyBall> energyBall in mChargingEnergyBalls)
            
            if (dmgApplied)
            {
                // All balls finishing in this update are summed into one damage call, and the
                // gravity sound stops at that point.
                ApplyGeneralDamage(Convert.ToInt32(damage));
                Globals.mAudioManager.StopGravitySound(mGravitySoundIndex);
            }

            // Once every ball is finished, the collapse ends and all balls are discarded. With no
            // balls at all, 0 equals 0 and the collapse ends on the first call.
            if (ballsOffscreen == this.mChargingEnergyBalls.Count)
            {
                this.mDurationCollasped = TimeSpan.Zero;
                this.mEngergyBallsCollapsing = false;
                this.mChargingEnergyBalls.Clear();
            }
        }

        public override void collide(Entity en2)
        {
            // Anything that is not a free pod, including any pod attached to a ship, takes the
            // base collision path.
            if (en2.EntityType != ENTITY_TYPE.Pod || ((en2 as Pods.BasePod).AttachedToShip() == true))
            {
                base.collide(en2);
            }
            else
            {
                // Free pods other than gravity pods are destroyed with no effect on the ship.
                Pods.POD_TYPE type = (en2 as Pods.BasePod).PodType;

                if(type == Pods.POD_TYPE.GRAVITY)
                {
                    // A gravity pod only matters while charging: it is then consumed and starts
                    // the collapse. When the ship is not charging, the pod is left alone and
                    // nothing happens.
                    if (mIsCharging)
                    {
                        AnimatedSpriteManager.mSelf.SpawnAnimatedSprite(this.Position, AnimatedSprite.AnimatedBillboard.BLACK_HOLE, 3.0f, 1, 4);
                        mGravitySoundIndex = Globals.mAudioManager.PlaySound("GravityHit");
                        mEngergyBallsCollapsing = true;
                        mIsCharging = false;

                        (en2 as Pods.BasePod).SelfDestruct(true);
                    }

                    
                }
                else
                {
                    (en2 as Pods.BasePod).SelfDestruct(true);
                }
            }
        }//end collide
        
    }//end CapitalShipRound3 class
}//end SpaceFighter4.Entities.Ships namespace
