/*
 * Models one stationary ring section of a boss space station. Named bones in its model place the
 * turrets, weak point, gun barrels, body boxes and broad-phase box. SpawnAt places the section and
 * turns those model-space locators into world-space collision data. UpdateAi then drives it by
 * type: an outer ring charges energy balls along its barrels and launches them, and an inner ring
 * updates its turrets. CheckCollision records which part an entity struck in mWeakPointHit,
 * mTurretHit or mSectionHit, so Collide must follow it for the same entity to read those markers.
 * ApplyDamage tears the section down once its shield reaches zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;

using SpaceFighter4.Graphics;
using SpaceFighter4.Entities.Ships;
using SpaceFighter4.Managers;

namespace SpaceFighter4.Entities.BossSpaceStation
{
    /// <summary>
    /// Nothing in this class changes mPosition after SpawnAt except the reset in ApplyDamage. That
    /// is why the world-space gun positions and collision boxes are computed once per spawn and not
    /// every frame.
    /// </summary>
    public class RingSection : CapitalShipRound3
    {
        #region Dependecy properties
        /// <summary>
        /// Axis-aligned box around the whole section, rebuilt by UpdateBoundingSpheres.
        /// CheckCollision only runs its finer tests when an entity's position lies inside this box.
        /// </summary>
        public BoundingBox BroadPhaseBox
        {
            get { return mBroadPhaseBox; }
        }
        #endregion

        #region Private properties
        
        /// <summary>
        /// Chooses the behaviour in UpdateAi, the box extents in UpdateBoundingSpheres, and which
        /// pod types hurt the section in Collide.
        /// </summary>
        private LargeType mType;

        /// <summary>
        /// Yaw in radians, passed to Matrix.CreateRotationY. It rotates every model-space locator
        /// into place, and its range selects which hand-tuned box set UpdateBoundingSpheres builds.
        /// </summary>
        private float mRotationAroundY;

        private BoundingBox mBroadPhaseBox;

        /// <summary>
        /// Index into mTurretList of the turret a laser struck in CheckCollision, or -1 when none
        /// was struck. Collide reads it and sets it back to -1.
        /// </summary>
        private int mTurretHit = -1;

        /// <summary>
        /// Model-space centre of the broad-phase box, read from the loc_broadPhase bone.
        /// </summary>
        private Vector3 mBroadPhasePos = Vector3.Zero;

        /// <summary>
        /// Model-space centres from the loc_b_box bones, in bone order. They survive death, so
        /// every respawn can transform them again.
        /// </summary>
        private List<Vector3> mOriginalBodyBoxLocations = new List<Vector3>();
        /// <summary>
        /// World-space copies of the body box centres. Collide uses the entry at mSectionHit to
        /// push a player ship away from the box it struck.
        /// </summary>
        private List<Vector3> mTransformedBodyBoxLocations = new List<Vector3>();
        /// <summary>
        /// Narrow-phase boxes, one for each of the first five transformed centres. Their indices
        /// match mTransformedBodyBoxLocations, so mSectionHit addresses both lists.
        /// </summary>
        private List<BoundingBox> mBodyBox = new List<BoundingBox>();

        /// <summary>
        /// Model-space position of the weak point from the loc_weakness bone. UpdateBoundingSpheres
        /// rotates and offsets it into mWeakPoint.Center.
        /// </summary>
        private Vector3 mWeakPointLocatorPos = Vector3.Zero;

        /// <summary>
        /// World-space gun base and gun end positions, keyed by the same indices as mPlasmaBases
        /// and mPlasmaEnds. FireEnergyBalls spawns balls at the bases, and charging slides each
        /// ball from its base toward the end with the same key.
        /// </summary>
        protected Dictionary<int, Vector3> mTransformedPlasmaBases = new Dictionary<int, Vector3>();
        protected Dictionary<int, Vector3> mTransformedPlasmaEnds = new Dictionary<int, Vector3>();

        #endregion

        /// <summary>
        /// Builds the section from its model and textures but leaves it dead. The shield starts
        /// equal to maxHp, and SpawnAt later rescales it by difficulty. The model's bones are
        /// parsed here, once, into turrets and locators.
        /// </summary>
        public RingSection(float RotationAroundY, Model model, Texture2D texture,
            Texture2D normal, Texture2D glow, 
            LargeType type, int maxHp) : base(-9000)
        {
            mType = type;
            mMaxHp = maxHp;
            mMaxShieldStrength = maxHp;
            // The reciprocal is cached with the maximum: maxHp 200 stores 0.005.
            mMaxShieldStrengthInverted = 1.0f / mMaxShieldStrength;
            mCurrentShieldStrength = mMaxShieldStrength;
            mRotationAroundY = RotationAroundY;
            mIsDrawn = true;
            mPosition = new Vector3();
            mVelocity = new Vector3();
            mAcceleration = new Vector3();
            mDirection = Vector3.Forward;
            mUp = Vector3.Up;
            mRight = Vector3.Right;
            mWorld = Matrix.Identity;

            mModel = model;
            mTexture = texture;
            mNormalsTexture = normal;
            mGlowTexture = glow;

            // Absolute bone transforms combine each bone with its parents. Draw multiplies each
            // mesh's parent-bone transform by the section's yaw and translation.
            mBoneTransforms = new Matrix[mModel.Bones.Count];
            mModel.CopyAbsoluteBoneTransformsTo(mBoneTransforms);

            //Setup the model effects
            foreach (ModelMesh mesh in mModel.Meshes)
            {
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    // Every mesh part shares Globals.mEffect, so Draw must set all parameters
                    // again for each mesh before mesh.Draw, or a mesh would inherit the previous
                    // one's values.
                    part.Effect = Globals.mEffect;
                }
            }

            //temporarily disable to initialize bounding sphere locations
            mIsAlive = false;
            // The hit markers are cleared before the bones are parsed, so no stale index can reach
            // Collide before the first spawn.
            mWeakPointHit = false;
            mSectionHit = -1;
            mTurretHit = -1;
            InitBoundingSphereLocations();
            
            // The id is taken after InitBoundingSphereLocations, so the turrets created there
            // claimed their ids first. The counter is advanced afterwards so the next entity gets
            // a different id.
            int nextId = MasterPoolManager.GetNextAvailableId();
            mShipId = nextId;
            MasterPoolManager.SetNextAvailableId(nextId + 1);
        }

        /// <summary>
        /// This must run before UpdateAi or CheckCollision, because it builds the world-space data
        /// both of them read. playerList must hold at least one player, since index 0 is read.
        /// </summary>
        public void SpawnAt(Vector3 pos, int difficulty, List<Player> playerList)
        {
            mIsAlive = true;
            mPosition = pos;
            mWeakPointEnabled = false;
            mWeakPointHit = false;
            // The shield is scaled by difficulty from the constructor's maxHp, so respawns do not
            // compound. For example, maxHp 100 at difficulty 3 gives 300. The inverted value must
            // be recomputed with it, and difficulty 0 would make it infinite.
            mMaxShieldStrength = mMaxHp*difficulty;
            mMaxShieldStrengthInverted = 1.0f / mMaxShieldStrength;
            mCurrentShieldStrength = mMaxShieldStrength;
            // Only the first player's ship is targeted by this section's energy balls.
            mCurrentTargetShip = playerList[0].PlayerShip;

            mSectionHit = -1;
            mTurretHit = -1;
            // Appends world-space data for the new mPosition. On a respawn this starts from empty
            // lists only because ApplyDamage cleared them at death.
            UpdateBoundingSpheres();

            // Every turret comes back alive, drawn and at full shield, including those destroyed
            // in a previous life.
            for (int i = 0; i < mTurretList.Count; i++)
            {
                mTurretList[i].Alive = true;
                mTurretList[i].IsDrawn = true;
                mTurretList[i].ShieldStrength = mTurretList[i].MaxShieldStrength;
            }
        }

        /// <summary>
        /// Builds a new list holding only the live turrets, so a caller can change that list
        /// without touching mTurretList.
        /// </summary>
        public List<Turret> GetSpaceStationTurrets()
        {
            List<Turret> turrets = new List<Turret>();
            for (int i = 0; i < mTurretList.Count; i++)
            {
                if (mTurretList[i].IsAlive)
                {
                    turrets.Add(mTurretList[i]);
                }
            }
            return turrets;
        }

        /// <summary>
        /// Only the weak-point sprite advances here, following mWeakPoint.Center. Firing and turret
        /// behaviour run in UpdateAi.
        /// </summary>
        public override void Update(GameTime gameTime, List<Player> playerList)
        {
            //hack, this section doesn't move so we make all updates via UpdateAi()
            if (mIsAlive)
            {
                // mWeakPointSprite stays null until EnableWeakPoint spawns it, so the check is
                // needed on the first frames.
                if (mWeakPointSprite != null && mWeakPointEnabled)
                {
                    mWeakPointSprite.Update(gameTime, mWeakPoint.Center, -1);
                }
            }
        }

        //Basically the update call

        public void UpdateAi(GameTime gameTime, List<Player> playerList)
        {
            
            // Types other than OuterRing and InnerRing do nothing here.
            switch(mType)
            {
                // Alternates between two steps. When the section is not charging, it sets the flag
                // and spawns balls in any empty gun slots. On later calls it advances them until
                // UpdateChargingEnergyBalls launches them and clears the flag, so the next call
                // refills the emptied slots.
                case LargeType.OuterRing:
                    //shoot at the center
                    if (!mIsCharging)
                    {
                        mIsCharging = true;
                        FireEnergyBalls(mCurrentTargetShip.Position);
                    }
                    else
                    {
                        UpdateChargingEnergyBalls(gameTime);
                    }
                    break;
                // An inner ring never fires energy balls itself; its turrets do its attacking.
                case LargeType.InnerRing:
                    for (int i = 0; i < mTurretList.Count; i++)
                    {
                        mTurretList[i].Update(gameTime, playerList);
                    }
                    break;
                default:
                    break;
            }
           
        }

        /// <summary>
        /// The world matrix is built from the bone transform, then the same Y rotation and
        /// translation used for the collision data. This keeps the drawn model aligned with its
        /// boxes. mWorld is not used here.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch)
        {
            if (mIsAlive)
            {
                // Bone transforms are copied again every frame before they are multiplied into the
                // world matrix.
                mModel.CopyAbsoluteBoneTransformsTo(mBoneTransforms);
                foreach (ModelMesh mesh in mModel.Meshes)
                {
                    foreach (Effect effect in mesh.Effects)
                    {
                        // mEffectTechnique indexes the technique collection of the shared effect.
                        effect.CurrentTechnique = effect.Techniques[mEffectTechnique];
                        effect.Parameters["World"].SetValue(mBoneTransforms[mesh.ParentBone.Index] * Matrix.CreateRotationY(mRotationAroundY)
                            * Matrix.CreateTranslation(mPosition));
                        effect.Parameters["View"].SetValue(Globals.mView);
                        effect.Parameters["Projection"].SetValue(Globals.mProjection);
                        effect.Parameters["LightDirection"].SetValue(Globals.mLightDirection);
                        effect.Parameters["ColorTexture"].SetValue(mTexture);
                        effect.Parameters["NormalMap"].SetValue(mNormalsTexture);
                        effect.Parameters["GlowTexture"].SetValue(mGlowTexture);
                        effect.Parameters["GlowValue"].SetValue(1.0f);
                    }
                    mesh.Draw();
                }
            }
        }

        /// <summary>
        /// Draws every turret in the list, dead ones too. SpawnAt and ApplyDamage switch each
        /// turret's IsDrawn flag.
        /// </summary>
        public void DrawTurret(SpriteBatch spriteBatch)
        {
            foreach (Turret turret in mTurretList)
            {
                turret.Draw(spriteBatch);
            }
        }

        /// <summary>
        /// Two-phase test. A cheap point-in-box check against the broad-phase box comes first, then
        /// sphere tests against the weak point, turrets or body boxes. A true result leaves exactly
        /// one marker set for Collide, so Collide must run before another CheckCollision call
        /// overwrites it. Energy entities never register a hit.
        /// </summary>
        public override bool CheckCollision(Entity ent)
        {
            if (mIsAlive)
            {
                // Only the entity's centre is tested, so an entity whose sphere overlaps the box
                // while its centre stays outside gets no finer test.
                if (mBroadPhaseBox.Contains(ent.Position) == ContainmentType.Contains)
                {
                    switch (ent.EntityType)
                    {
                        case ENTITY_TYPE.Energy:
                            break;
                        case ENTITY_TYPE.Laser:
                            // For lasers the first match wins: weak point, then turrets (inner
                            // ring only), then body boxes. A laser touching both the weak point
                            // and a body box therefore counts as a weak-point hit.
                            if (mWeakPointEnabled && mWeakPoint.Intersects(ent.BoundingSphere))
                            {
                                mWeakPointHit = true;
                                return true;
                            }
                            else
                            {
                                //a hack to make turrets easier to hit
                                if (mType == LargeType.InnerRing && mTurretList != null && mTurretList.Count > 0)
                                {
                                    // Turrets are tested before the body boxes, so a laser
                                    // overlapping both a turret and a box damages the turret.
                                    for (int i = 0; i < mTurretList.Count; i++)
                                    {
                                        if (mTurretList[i].Alive)
                                        {
                                            if (mTurretList[i].BoundingSphere.Intersects(ent.BoundingSphere))
                                            {
                                                mTurretHit = i;
                                                return true;
                                            }
                                        }
                                    }
                                    // Inner-ring body boxes are still tested when no turret
                                    // matched. Collide's laser case deals no damage for a body box
                                    // hit but still releases the laser.
                                    for (int i = 0; i < mBodyBox.Count; i++)
                                    {
                                        BoundingBox box = mBodyBox[i];
                                        if (box.Intersects(ent.BoundingSphere))
                                        {
                                            mSectionHit = i;
                                            return true;
                                        }
                                    }
                                }
                                else
                                {
                                    // Outer rings, and inner rings without turrets, only test body
                                    // boxes once the weak point misses.
                                    for (int i = 0; i < mBodyBox.Count; i++)
                                    {
                                        BoundingBox box = mBodyBox[i];
                                        if (box.Intersects(ent.BoundingSphere))
                                        {
                                            mSectionHit = i;
                                            return true;
                                        }
                                    }
                                }
                            }
                            break;
                        // Pods test body boxes before the weak point. A pod touching a box returns
                        // true with only mSectionHit set, and Collide's pod case ignores that. The
                        // weak point only counts for pods that are not attached to a ship.
                        case ENTITY_TYPE.Pod:
                            {
                                for (int i = 0; i < mBodyBox.Count; i++)
                                {
                                    BoundingBox box = mBodyBox[i];
                                    if (box.Intersects(ent.BoundingSphere))
                                    {
                                        mSectionHit = i;
                                        return true;
                                    }
                                }

                                if (mWeakPointEnabled && !((Pods.BasePod)ent).AttachedToShip())
                                {
                                    if (mWeakPoint.Intersects(ent.BoundingSphere))
                                    {
                                        mWeakPointHit = true;
                                        return true;
                                    }
                                }
                            }
                            break;
                        // Player ships are only tested against body boxes, and Collide pushes them
                        // back from the box they struck.
                        case ENTITY_TYPE.PlayerShip:
                            {
                                for (int i = 0; i < mBodyBox.Count; i++)
                                {
                                    if (mBodyBox[i].Intersects(ent.BoundingSphere))
                                    {
                                        mSectionHit = i;
                                        return true;
                                    }
                                }
                            }
                            break;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Reads the marker that CheckCollision left and acts on it. mSectionHit is cleared at the
        /// end for every entity type, so each hit is handled once.
        /// </summary>
        public void Collide(Entity en2)
        {
            switch (en2.EntityType)
            {
                case ENTITY_TYPE.Laser:
                    // A weak-point laser hit takes one point of shield. A turret hit takes one
                    // point from that turret and clears mTurretHit.
                    if (mWeakPointHit)
                    {
                        ApplyDamage(1);
                    }
                    else if (mTurretHit > -1)
                    {
                        mTurretList[mTurretHit].ApplyGeneralDamage(1);
                        mTurretHit = -1;
                    }
                    // The laser goes back to its pool on every path through this case, including
                    // body box hits that deal no damage.
                    LaserPoolManager.Release(en2.ID);
                    break;
                case ENTITY_TYPE.Pod:
                    if (mWeakPointHit)
                    {
                        // Pod effects on the weak point: a weapon pod deals 10, a big bomb deals
                        // 1000 but only to an inner ring, and a gravity pod only starts an outer
                        // ring's energy-ball collapse. The pod self-destructs whatever its type.
                        switch (((Pods.BasePod)en2).PodType)
                        {
                            case Pods.POD_TYPE.WEAPON:
                                ApplyDamage(10);
                                break;
                            case Pods.POD_TYPE.BIGBOMB:
                                if (mType == LargeType.InnerRing)
                                {
                                    ApplyDamage(1000);
                                }
                                break;
                            case Pods.POD_TYPE.GRAVITY:
                                if (mType == LargeType.OuterRing)
                                {
                                    mEngergyBallsCollapsing = true;
                                }
                                break;
                        }
                        ((Pods.BasePod)en2).SelfDestruct(true);
                    }
                    break;
                case ENTITY_TYPE.PlayerShip:
                    // IsCollided gates the response, so a ship that stays inside a box is pushed
                    // and damaged once until that flag is cleared elsewhere.
                    if (!((Ships.PlayerShip)en2).IsCollided)
                    {
                        PlayerShip ship = (PlayerShip)en2;
                        ship.IsCollided = true;
                        // The vector runs from the ship toward the struck box's centre, and its
                        // negation pushes the ship away. For example, with a box centre at (0,0,0)
                        // and the ship at (100,0,0), the subtraction gives (-100,0,0). Normalised
                        // and scaled that is (-200,0,0), and the applied force is (200,0,0). A
                        // ship exactly at the centre would make Normalize divide by zero.
                        Vector3 pushBack = Vector3.Normalize(Vector3.Subtract(mTransformedBodyBoxLocations[mSectionHit],
                            en2.Position)) * 200.0f;
                        ((Ships.PlayerShip)en2).ApplyForce(-pushBack);
                        ((Ships.PlayerShip)en2).ApplyGeneralDamage(10);
                    }
                    mSectionHit = -1;
                    break;
                case ENTITY_TYPE.Energy:
                default:
                    break;
            }
            // Cleared for every entity type, including Energy and the default case, so no stale
            // section index reaches the next player collision.
            mSectionHit = -1;
        }

        /// <summary>
        /// Hides the looping weak-point sprite and zeroes its frames. The guard makes repeated
        /// calls harmless, including the call from ApplyDamage when the weak point was never
        /// enabled.
        /// </summary>
        public void DisableWeakPoint()
        {
            if (WeakPointEnabled)
            {
                mWeakPointEnabled = false;
                mWeakPointSprite.IsDrawn = false;
                mWeakPointSprite.TotalFrames = 0;
            }
        }

        /// <summary>
        /// The guard stops a second sprite from being spawned while one is already showing. The
        /// sprite is placed at the current weak-point centre, so this should follow SpawnAt.
        /// </summary>
        public void EnableWeakPoint()
        {
            if (!mWeakPointEnabled)
            {
                mWeakPointEnabled = true;
                mWeakPointSprite = AnimatedSpriteManager.mSelf.SpawnAnimatedSprite(
                    mWeakPoint.Center, AnimatedSprite.AnimatedBillboard.WEAK_POINT, 0.75f, -1, 4);
                mWeakPointSprite.IsDrawn = true;
            }
        }

        //Make the ring section shoot like a twin turbo laser or big foerster
        protected override void UpdateChargingEnergyBalls(GameTime gameTime)
        {
            // Each call adds 0.0008 to a ball's EnergyScale and lerps its position from gun base
            // to gun end. Growth counts calls, not elapsed time, so a ball needs about 1250
            // updates to reach 1.0. A full ball launches only if the target is alive; otherwise it
            // waits at the barrel end and is updated on each call.
            if (!mEngergyBallsCollapsing)
            {
                //move the balls from the gun base to the gun end
                List<int> discardedKeys = new List<int>();
                // Launched keys are collected and removed after the loop, because removing from a
                // Dictionary while enumerating it throws InvalidOperationException.
                foreach (KeyValuePair<int, EnergyBall> kv in mChargingEnergyBalls)
                {
                    EnergyBall ball = kv.Value;
                    //gun array is fully charged...stop charging and fire
                    if (ball.EnergyScale >= 1.0f)
                    {
                        if (!mCurrentTargetShip.IsDead)
                        {
                            // Clearing the flag lets UpdateAi call FireEnergyBalls next, which
                            // refills only the slots emptied here.
                            mIsCharging = false;
                            //let's calculate the normal
                            Vector3 dir = Vector3.Subtract(
                                mTransformedPlasmaEnds[kv.Key], mTransformedPlasmaBases[kv.Key]);
                            // The launch velocity runs along the barrel, from base to end, with a
                            // length of 1000.
                            dir.Normalize();
                            dir *= 1000.0f;
                            // The ball steers along the section's Direction unless the target is
                            // ahead. In that case it steers toward the lead point from the ball's
                            // position.
                            Vector3 intercept = Direction;
                            if (TargetAhead(mCurrentTargetShip))
                            {
                                intercept = Vector3.Normalize(LeadTarget(mCurrentTargetShip) - ball.Position);
                            }
                            Globals.mAudioManager.PlaySound("EnergyLaunch");
                            MasterPoolManager.mSelf.AddEnergyBallFromCapShip(ball, intercept, dir);
                            discardedKeys.Add(kv.Key);
                        }
                    }
                    else
                    {
                        mIsCharging = true;
                        ball.EnergyScale += 0.0008f;
                        Vector3 linearPos = Vector3.Lerp(mTransformedPlasmaBases[kv.Key],
                            mTransformedPlasmaEnds[kv.Key], ball.EnergyScale);
                        ball.Position = linearPos;
                    }
                    // Charging balls and balls waiting for a live target both get their own update
                    // every call.
                    ball.LameUpdate(gameTime);
                }
                for (int i = 0; i < discardedKeys.Count; i++)
                {
                    mChargingEnergyBalls.Remove(discardedKeys[i]);
                }
            }
            else
            {
                UpdateCollapsingBalls(gameTime);
            }
        }
 
      
        /// <summary>
        /// Creates one tracking ball at each gun base for indices 0 to Count-1, skipping slots that
        /// still hold a ball. This relies on the gun keys being contiguous from 0, which
        /// InitBoundingSphereLocations ensures by keying on Count. targetPos is not read; each ball
        /// tracks mCurrentTargetShip.
        /// </summary>
        protected override void FireEnergyBalls(Vector3 targetPos)
        {
            Globals.mAudioManager.PlaySound("EnergyCharge");
            for (int i = 0; i < mTransformedPlasmaBases.Count; i++)
            {
                if (!mChargingEnergyBalls.ContainsKey(i))
                {
                    TrackingEnergyBall tball = new TrackingEnergyBall(0, mTransformedPlasmaBases[i], ENTITY_TYPE.CapitalShip,
                        mCurrentTargetShip);
                    mChargingEnergyBalls.Add(i, tball);
                }
            } 
        }

        /// <summary>
        /// Runs after a gravity pod hits an outer ring. Each ball flies from its barrel end into
        /// the section's own weak point and explodes there, turning its charge into damage to the
        /// section. Once every ball has arrived, charging state is reset so UpdateAi can start a
        /// fresh volley.
        /// </summary>
        protected override void UpdateCollapsingBalls(GameTime gameTime)
        {
            // Elapsed time accumulates across calls and is reset only when the collapse finishes
            // or the section dies.
            mDurationCollasped += gameTime.ElapsedGameTime;
            float dmg = 0;
            int aliveCount = 0;
            bool applyDmg = false;

            foreach (KeyValuePair<int, EnergyBall> kv in mChargingEnergyBalls)
            {
                EnergyBall ball = kv.Value;
                // Progress is 1 - EnergyScale plus the elapsed fraction, so less-charged balls
                // start further along. For example, scale 0.6, 500 ms elapsed and a total of 2000
                // ms give 0.4 + 0.25 = 0.65, so the ball sits 65% of the way from its gun end to
                // the weak point.
                float time = 1.0f - ball.EnergyScale + 
                    System.Convert.ToSingle(mDurationCollasped.TotalMilliseconds / mTotalCollapsingTime.TotalMilliseconds);
                if (time < 1.0f)
                {
                    Vector3 linearPos = Vector3.Lerp(
                        mTransformedPlasmaEnds[kv.Key], mWeakPoint.Center, time);
                    ball.Position = linearPos;
                    ball.LameUpdate(gameTime);
                }
                else
                {
                    // A ball that arrives while alive explodes once and is then marked dead. Later
                    // calls count it without dealing its damage again.
                    if (kv.Value.Alive)
                    {
                        aliveCount++;
                        applyDmg = true;
                        // Damage is the charge times 1000, rounded to an integer: a ball at scale
                        // 0.6 deals 600.
                        dmg += System.Convert.ToInt32(kv.Value.EnergyScale * 1000.0f);
                        AnimatedSpriteManager.mSelf.SpawnAnimatedSprite(
                            kv.Value.Position, AnimatedSprite.AnimatedBillboard.EXPLOSION, 1.0f, 128, 4);
                        kv.Value.Alive = false;
                        kv.Value.Sprite.IsDrawn = false;
                    }
                    else
                    {
                        aliveCount++;
                    }
                }
            }
            if (applyDmg)
            {
                ApplyDamage(Convert.ToInt32(dmg));
            }
            // Once every ball has reached the weak point, the collapse ends and the dictionary is
            // emptied for a new volley.
            if (aliveCount == mChargingEnergyBalls.Count)
            {
                mDurationCollasped = TimeSpan.Zero;
                mEngergyBallsCollapsing = false;
                mIsCharging = false;
                mChargingEnergyBalls.Clear();
            }
        }

        /// <summary>
        /// Shield is lowered and clamped at zero. Reaching zero kills the section: charging balls
        /// are discarded, turrets die, an explosion appears at the weak point, and all world-space
        /// data is cleared.
        /// </summary>
        private void ApplyDamage(int dmg)
        {
            mCurrentShieldStrength = mCurrentShieldStrength - dmg;
            mCurrentShieldStrength = mCurrentShieldStrength < 0 ? 0 : mCurrentShieldStrength;
            if (mCurrentShieldStrength <= 0)
            {
                // Balls are only discarded while charging, since they live in mChargingEnergyBalls
                // until launched. The collapse flag is cleared here as well so a later spawn
                // starts from normal charging.
                if (mIsCharging)
                {
                    mDurationCollasped = TimeSpan.Zero;
                    mIsCharging = false;
                    mEngergyBallsCollapsing = false;
                    foreach (KeyValuePair<int, EnergyBall> kv in mChargingEnergyBalls)
                    {
                        EnergyBall ball = kv.Value;
                        ball.Alive = false;
                        ball.Sprite.IsDrawn = false;
                        ball.Sprite.TotalFrames = 0;
                    }
                    mChargingEnergyBalls.Clear();
                }
      
                for (int i = 0; i < mTurretList.Count; i++)
                {
                    if (mTurretList[i].Alive)
                    {
                        mTurretList[i].Alive = false;
                        mTurretList[i].IsDrawn = false;
                        mLastLaserFired = 0;
                    }
                }
                // TargetPosition is the weak-point centre set in UpdateBoundingSpheres, so the
                // explosion appears at the weak point rather than the section origin.
                AnimatedSpriteManager.mSelf.SpawnAnimatedSprite(
                    TargetPosition, AnimatedSprite.AnimatedBillboard.EXPLOSION, 8.0f, 1, 4);
                mIsAlive = false;
                // These lists and dictionaries are refilled with Add by UpdateBoundingSpheres.
                // Clearing them here is what lets the next SpawnAt rebuild them without duplicate
                // keys or stale boxes. The model-space locators are kept.
                mTransformedPlasmaBases.Clear();
                mTransformedPlasmaEnds.Clear();
                mTransformedBodyBoxLocations.Clear();
                mBodyBox.Clear();

                // The orientation is reset to Forward and Up because SetupWorld rotates the
                // current Direction and Up. Without this reset each spawn would compound the yaw.
                mPosition = Vector3.Zero;
                mVelocity = Vector3.Zero;
                mAcceleration = Vector3.Zero;
                mDirection = Vector3.Forward;
                mUp = Vector3.Up;
                mRight = Vector3.Right;
                mWorld = Matrix.Identity;
                DisableWeakPoint();
            }
        }

        /// <summary>
        /// Set the location for the active bounding spheres
        /// </summary>
        private void InitBoundingSphereLocations()
        {
            // Sorts model bones by name prefix, and the first matching branch wins. Bone order
            // fixes the indices: the nth gun base and the nth gun end share key n, and body box
            // centres keep their order. UpdateBoundingSpheres reads body box indices 0 to 4, so
            // the model needs at least five loc_b_box bones.
            foreach (ModelBone bone in mModel.Bones)
            {
                if (bone.Name.StartsWith("loc_turret"))
                {
                    // A turret bone with no children is skipped. A turret is built from its own
                    // transform and its first child's.
                    if (bone.Children.Count > 0)
                    {
                        int id = MasterPoolManager.mSelf.NextAvailableId;

                        Matrix bTransform = bone.Transform;
                        Matrix cTransform = bone.Children[0].Transform;
                        Turret turret = new Turret(bTransform, cTransform, this, id, null);
                        mTurretList.Add(turret);
                        MasterPoolManager.mSelf.NextAvailableId += 1;
                    }
                }
                else if (bone.Name.StartsWith("loc_weakness"))
                {
                    mWeakPointEnabled = false;
                    mWeakPointLocatorPos = bone.Transform.Translation;
                    // The weak point is a sphere of radius 50 around the locator;
                    // UpdateBoundingSpheres moves its centre to world space.
                    mWeakPoint = new BoundingSphere(mWeakPointLocatorPos, 50.0f);
                    mCurrentShieldStrength = mMaxShieldStrength;
                }
                else if (bone.Name.StartsWith("loc_broadPhase"))
                {
                    mBroadPhasePos = bone.Transform.Translation;
                }
                else if (bone.Name.StartsWith("loc_gun") && bone.Name.EndsWith("1"))
                {
                    // A name such as loc_gun3_1 is a barrel base and loc_gun3_2 a barrel end. The
                    // current count becomes the key, so bases and ends pair up by order of
                    // appearance, not by the digits in their names.
                    mPlasmaBases.Add(mPlasmaBases.Count, bone.Transform);
                }
                else if (bone.Name.StartsWith("loc_gun") && bone.Name.EndsWith("2"))
                {
                    mPlasmaEnds.Add(mPlasmaEnds.Count, bone.Transform);
                }
                else if (bone.Name.StartsWith("loc_b_box"))
                {
                    mOriginalBodyBoxLocations.Add(bone.Transform.Translation);
                }
            }
        }

        

        /// <summary>
        /// Each model-space point is rotated by the section's yaw and then offset by mPosition. For
        /// example, a locator at (100,0,0) with yaw π/2 rotates to (0,0,-100). With a position of
        /// (500,0,0) it ends up at (500,0,-100).
        /// </summary>
        protected override void UpdateBoundingSpheres()
        {
            // SetupWorld rotates the current Direction and Up, so it expects them to have been
            // reset to Forward and Up beforehand.
            SetupWorld();
            mWeakPoint.Center = Vector3.Transform(mWeakPointLocatorPos, Matrix.CreateRotationY(mRotationAroundY));
            mWeakPoint.Center += mPosition;
            // The weak-point centre doubles as the target position that other code aims at and
            // where the death explosion spawns.
            mTargetPosition = mWeakPoint.Center;

            // Keys are copied from the model-space dictionaries, so world-space bases and ends
            // keep their pairing.
            foreach (KeyValuePair<int, Matrix> kv in mPlasmaBases)
            {
                mTransformedPlasmaBases.Add(kv.Key,
                    Vector3.Transform(kv.Value.Translation,
                        Matrix.CreateRotationY(mRotationAroundY)) + mPosition);
            }
            foreach (KeyValuePair<int, Matrix> kv in mPlasmaEnds)
            {
                mTransformedPlasmaEnds.Add(kv.Key,
                    Vector3.Transform(kv.Value.Translation,
                        Matrix.CreateRotationY(mRotationAroundY)) + mPosition);
            }

            for (int i = 0; i < mOriginalBodyBoxLocations.Count; i++)
            {
                mTransformedBodyBoxLocations.Add(
                    Vector3.Transform(mOriginalBodyBoxLocations[i],
                        Matrix.CreateRotationY(mRotationAroundY)) + mPosition);
            }

            // The broad-phase centre is transformed the same way as the other locators before the
            // extents are added.
            Vector3 p = Vector3.Transform(mBroadPhasePos, Matrix.CreateRotationY(mRotationAroundY));
            p += mPosition;
            Vector3 min = Vector3.Zero;

            Vector3 max = Vector3.Zero;

            // BoundingBox is axis-aligned and cannot rotate with the section, so each type has
            // hand-tuned extents for each yaw range. For example, an outer ring with yaw 3.0 takes
            // the second branch (at least 2.0, below 4.1), and an inner ring with yaw 3.1 takes
            // its else branch. Types without a case leave both the broad-phase box and the body
            // boxes untouched.
            switch (mType)
            {

                case LargeType.OuterRing:
                    if (mRotationAroundY < 2.0)
                    {
                        min = new Vector3((p.X - 800), (p.Y - 100), (p.Z - 600));
                        max = new Vector3((p.X + 800), (p.Y + 100), (p.Z + 600));
                        // Each body box is its centre plus or minus per-axis half extents, and
                        // some are uneven. Here box 0 spans the centre ±(115,70,250), which is 230
                        // by 140 by 500 units.
                        Vector3 min0 = new Vector3(mTransformedBodyBoxLocations[0].X - 115.0f,
                            mTransformedBodyBoxLocations[0].Y - 70.0f,
                            mTransformedBodyBoxLocations[0].Z - 250.0f);
                        Vector3 max0 = new Vector3(mTransformedBodyBoxLocations[0].X + 115.0f,
                            mTransformedBodyBoxLocations[0].Y + 70.0f,
                            mTransformedBodyBoxLocations[0].Z + 250.0f);
                        mBodyBox.Add(new BoundingBox(min0, max0));

                        // min0 and max0 are reused for boxes 1 to 4. BoundingBox is a struct, so
                        // the copy already added keeps its own values.
                        min0.X = mTransformedBodyBoxLocations[1].X - 150.0f;
                        min0.Y = mTransformedBodyBoxLocations[1].Y - 70.0f;
                        min0.Z = mTransformedBodyBoxLocations[1].Z - 200.0f;
                        max0.X = mTransformedBodyBoxLocations[1].X + 135.0f;
                        max0.Y = mTransformedBodyBoxLocations[1].Y + 70.0f;
                        max0.Z = mTransformedBodyBoxLocations[1].Z + 200.0f;
                        mBodyBox.Add(new BoundingBox(min0, max0));

                        min0.X = mTransformedBodyBoxLocations[2].X - 150.0f;
                        min0.Y = mTransformedBodyBoxLocations[2].Y - 70.0f;
                        min0.Z = mTransformedBodyBoxLocations[2].Z - 125.0f;
                        max0.X = mTransformedBodyBoxLocations[2].X + 130.0f;
                        max0.Y = mTransformedBodyBoxLocations[2].Y + 70.0f;
                        max0.Z = mTransformedBodyBoxLocations[2].Z + 125.0f;
                        mBodyBox.Add(new BoundingBox(min0, max0));

                        min0.X = mTransformedBodyBoxLocations[3].X - 210.0f;
                        min0.Y = mTransformedBodyBoxLocations[3].Y - 70.0f;
                        min0.Z = mTransformedBodyBoxLocations[3].Z - 135.0f;
                        max0.X = mTransformedBodyBoxLocations[3].X + 150.0f;
                        max0.Y = mTransformedBodyBoxLocations[3].Y + 70.0f;
                        max0.Z = mTransformedBodyBoxLocations[3].Z + 135.0f;
                        mBodyBox.Add(new BoundingBox(min0, max0));

                        min0.X = mTransformedBodyBoxLocations[4].X - 230.0f;
                        min0.Y = mTransformedBodyBoxLocations[4].Y - 70.0f;
                        min0.Z = mTransformedBodyBoxLocations[4].Z - 115.0f;
                        max0.X = mTransformedBodyBoxLocations[4].X + 350.0f;
                        max0.Y = mTransformedBodyBoxLocations[4].Y + 70.0f;
                        max0.Z = mTransformedBodyBoxLocations[4].Z + 115.0f;
                        mBodyBox.Add(new BoundingBox(min0, max0));
                    }
                    else if (mRotationAroundY < 4.1)
                    {
                        // This range is longer in +Z than -Z (400 against 600), so the broad-phase
                        // box is offset from its centre.
                        min = new Vector3((p.X - 800), (p.Y - 100), (p.Z - 400));
                        max = new Vector3((p.X + 800), (p.Y + 100), (p.Z + 600));
                        Vector3 min0 = new Vector3(mTransformedBodyBoxLocations[0].X - 350.0f,
                            mTransformedBodyBoxLocations[0].Y - 70.0f,
                            mTransformedBodyBoxLocations[0].Z - 110.0f);
                        Vector3 max0 = new Vector3(mTransformedBodyBoxLocations[0].X + 230.0f,
                            mTransformedBodyBoxLocations[0].Y + 70.0f,
                            mTransformedBodyBoxLocations[0].Z + 110.0f);
                        mBodyBox.Add(new BoundingBox(min0, max0));

                        min0.X = mTransformedBodyBoxLocations[1].X - 230.0f;
                        min0.Y = mTransformedBodyBoxLocations[1].Y - 70.0f;
                        min0.Z = mTransformedBodyBoxLocations[1].Z - 110.0f;
                        max0.X = mTransformedBodyBoxLocations[1].X + 230.0f;
                        max0.Y = mTransformedBodyBoxLocations[1].Y + 70.0f;
                        max0.Z = mTransformedBodyBoxLocations[1].Z + 110.0f;
                        mBodyBox.Add(new BoundingBox(min0, max0));

                        min0.X = mTransformedBodyBoxLocations[2].X - 150.0f;
                        min0.Y = mTransformedBodyBoxLocations[2].Y - 70.0f;
                        min0.Z = mTransformedBodyBoxLocations[2].Z - 125.0f;
                        max0.X = mTransformedBodyBoxLocations[2].X + 130.0f;
                        max0.Y = mTransformedBodyBoxLocations[2].Y + 70.0f;
                        max0.Z = mTransformedBodyBoxLocations[2].Z + 125.0f;
                        mBodyBox.Add(new BoundingBox(min0, max0));

                        min0.X = mTransformedBodyBoxLocations[3].X - 180.0f;
                        min0.Y = mTransformedBodyBoxLocations[3].Y - 70.0f;
                        min0.Z = mTransformedBodyBoxLocations[3].Z - 120.0f;
                        max0.X = mTransformedBodyBoxLocations[3].X + 180.0f;
                        max0.Y = mTransformedBodyBoxLocations[3].Y + 70.0f;
                        max0.Z = mTransformedBodyBoxLocations[3].Z + 115.0f;
                        mBodyBox.Add(new BoundingBox(min0, max0));

                        min0.X = mTransformedBodyBoxLocations[4].X - 150.0f;
                        min0.Y = mTransformedBodyBoxLocations[4].Y - 70.0f;
                        min0.Z = mTransformedBodyBoxLocations[4].Z - 450.0f;
                        max0.X = mTransformedBodyBoxLocations[4].X + 120.0f;
                        max0.Y = mTransformedBodyBoxLocations[4].Y + 70.0f;
                        max0.Z = mTransformedBodyBoxLocations[4].Z + 350.0f;
                        mBodyBox.Add(new BoundingBox(min0, max0));

                    }
                    else
                    {
                        // In the last yaw range the box is long along Z and narrow along X, the
                        // reverse of the first range.
                        min = new Vector3((p.X - 100), (p.Y - 100), (p.Z - 1100));
                        max = new Vector3((p.X + 500), (p.Y + 100), (p.Z + 1100));
                        Vector3 min0 = new Vector3(mTransformedBodyBoxLocations[0].X - 120.0f,
                            mTransformedBodyBoxLocations[0].Y - 70.0f,
                            mTransformedBodyBoxLocations[0].Z - 150.0f);
                        Vector3 max0 = new Vector3(mTransformedBodyBoxLocations[0].X + 120.0f,
                            mTransformedBodyBoxLocations[0].Y + 70.0f,
                            mTransformedBodyBoxLocations[0].Z + 150.0f);
                        mBodyBox.Add(new BoundingBox(min0, max0));

                        min0.X = mTransformedBodyBoxLocations[1].X - 110.0f;
                        min0.Y = mTransformedBodyBoxLocations[1].Y - 70.0f;
                        min0.Z = mTransformedBodyBoxLocations[1].Z - 230.0f;
                        max0.X = mTransformedBodyBoxLocations[1].X + 110.0f;
                        max0.Y = mTransformedBodyBoxLocations[1].Y + 70.0f;
                        max0.Z = mTransformedBodyBoxLocations[1].Z + 230.0f;
                        mBodyBox.Add(new BoundingBox(min0, max0));

                        min0.X = mTransformedBodyBoxLocations[2].X - 130.0f;
                        min0.Y = mTransformedBodyBoxLocations[2].Y - 70.0f;
                        min0.Z = mTransformedBodyBoxLocations[2].Z - 125.0f;
                        max0.X = mTransformedBodyBoxLocations[2].X + 130.0f;
                        max0.Y = mTransformedBodyBoxLocations[2].Y + 70.0f;
                        max0.Z = mTransformedBodyBoxLocations[2].Z + 360.0f;
                        mBodyBox.Add(new BoundingBox(min0, max0));

                        min0.X = mTransformedBodyBoxLocations[3].X - 140.0f;
                        min0.Y = mTransformedBodyBoxLocations[3].Y - 70.0f;
                        min0.Z = mTransformedBodyBoxLocations[3].Z - 120.0f;
                        max0.X = mTransformedBodyBoxLocations[3].X + 140.0f;
                        max0.Y = mTransformedBodyBoxLocations[3].Y + 70.0f;
                        max0.Z = mTransformedBodyBoxLocations[3].Z + 200.0f;
                        mBodyBox.Add(new BoundingBox(min0, max0));

                        min0.X = mTransformedBodyBoxLocations[4].X - 120.0f;
                        min0.Y = mTransformedBodyBoxLocations[4].Y - 70.0f;
                        min0.Z = mTransformedBodyBoxLocations[4].Z - 120.0f;
                        max0.X = mTransformedBodyBoxLocations[4].X + 200.0f;
                        max0.Y = mTransformedBodyBoxLocations[4].Y + 70.0f;
                        max0.Z = mTransformedBodyBoxLocations[4].Z + 120.0f;
                        mBodyBox.Add(new BoundingBox(min0, max0));
                    }
                    // The broad-phase box is only stored for the two ring types, after their body
                    // boxes.
                    mBroadPhaseBox = new BoundingBox(min, max);
                    break;
                case LargeType.InnerRing:
                    if (mRotationAroundY < 3.1)
                    {
                        // The inner ring has two yaw ranges split at 3.1, and their Z extents
                        // mirror each other: -400/+250 here against -250/+400 below.
                        min = new Vector3((p.X - 600), (p.Y - 75), (p.Z - 400));
                        max = new Vector3((p.X + 600), (p.Y + 75), (p.Z + 250));
                        Vector3 min0 = new Vector3(mTransformedBodyBoxLocations[0].X - 120.0f,
                            mTransformedBodyBoxLocations[0].Y - 70.0f,
                            mTransformedBodyBoxLocations[0].Z - 120.0f);
                        Vector3 max0 = new Vector3(mTransformedBodyBoxLocations[0].X + 80.0f,
                            mTransformedBodyBoxLocations[0].Y + 70.0f,
                            mTransformedBodyBoxLocations[0].Z + 200.0f);
                        mBodyBox.Add(new BoundingBox(min0, max0));

                        min0.X = mTransformedBodyBoxLocations[1].X - 110.0f;
                        min0.Y = mTransformedBodyBoxLocations[1].Y - 70.0f;
                        min0.Z = mTransformedBodyBoxLocations[1].Z - 110.0f;
                        max0.X = mTransformedBodyBoxLocations[1].X + 110.0f;
                        max0.Y = mTransformedBodyBoxLocations[1].Y + 70.0f;
                        max0.Z = mTransformedBodyBoxLocations[1].Z + 110.0f;
                        mBodyBox.Add(new BoundingBox(min0, max0));

                        min0.X = mTransformedBodyBoxLocations[2].X - 350.0f;
                        min0.Y = mTransformedBodyBoxLocations[2].Y - 70.0f;
                        min0.Z = mTransformedBodyBoxLocations[2].Z - 125.0f;
                        max0.X = mTransformedBodyBoxLocations[2].X + 350.0f;
                        max0.Y = mTransformedBodyBoxLocations[2].Y + 70.0f;
                        max0.Z = mTransformedBodyBoxLocations[2].Z + 125.0f;
                        mBodyBox.Add(new BoundingBox(min0, max0));

                        min0.X = mTransformedBodyBoxLocations[3].X - 110.0f;
                        min0.Y = mTransformedBodyBoxLocations[3].Y - 70.0f;
                        min0.Z = mTransformedBodyBoxLocations[3].Z - 110.0f;
                        max0.X = mTransformedBodyBoxLocations[3].X + 110.0f;
                        max0.Y = mTransformedBodyBoxLocations[3].Y + 70.0f;
                        max0.Z = mTransformedBodyBoxLocations[3].Z + 110.0f;
                        mBodyBox.Add(new BoundingBox(min0, max0));

                        min0.X = mTransformedBodyBoxLocations[4].X - 80.0f;
                        min0.Y = mTransformedBodyBoxLocations[4].Y - 70.0f;
                        min0.Z = mTransformedBodyBoxLocations[4].Z - 120.0f;
                        max0.X = mTransformedBodyBoxLocations[4].X + 120.0f;
                        max0.Y = mTransformedBodyBoxLocations[4].Y + 70.0f;
                        max0.Z = mTransformedBodyBoxLocations[4].Z + 200.0f;
                        mBodyBox.Add(new BoundingBox(min0, max0));
                    }
                    else
                    {
                        min = new Vector3((p.X - 600), (p.Y - 75), (p.Z - 250));
                        max = new Vector3((p.X + 600), (p.Y + 75), (p.Z + 400));
                        Vector3 min0 = new Vector3(mTransformedBodyBoxLocations[0].X - 80.0f,
                            mTransformedBodyBoxLocations[0].Y - 70.0f,
                            mTransformedBodyBoxLocations[0].Z - 200.0f);
                        Vector3 max0 = new Vector3(mTransformedBodyBoxLocations[0].X + 120.0f,
                            mTransformedBodyBoxLocations[0].Y + 70.0f,
                            mTransformedBodyBoxLocations[0].Z + 120.0f);
                        mBodyBox.Add(new BoundingBox(min0, max0));

                        min0.X = mTransformedBodyBoxLocations[1].X - 110.0f;
                        min0.Y = mTransformedBodyBoxLocations[1].Y - 70.0f;
                        min0.Z = mTransformedBodyBoxLocations[1].Z - 110.0f;
                        max0.X = mTransformedBodyBoxLocations[1].X + 110.0f;
                        max0.Y = mTransformedBodyBoxLocations[1].Y + 70.0f;
                        max0.Z = mTransformedBodyBoxLocations[1].Z + 110.0f;
                        mBodyBox.Add(new BoundingBox(min0, max0));

                        min0.X = mTransformedBodyBoxLocations[2].X - 350.0f;
                        min0.Y = mTransformedBodyBoxLocations[2].Y - 70.0f;
                        min0.Z = mTransformedBodyBoxLocations[2].Z - 125.0f;
                        max0.X = mTransformedBodyBoxLocations[2].X + 350.0f;
                        max0.Y = mTransformedBodyBoxLocations[2].Y + 70.0f;
                        max0.Z = mTransformedBodyBoxLocations[2].Z + 125.0f;
                        mBodyBox.Add(new BoundingBox(min0, max0));

                        min0.X = mTransformedBodyBoxLocations[3].X - 110.0f;
                        min0.Y = mTransformedBodyBoxLocations[3].Y - 70.0f;
                        min0.Z = mTransformedBodyBoxLocations[3].Z - 110.0f;
                        max0.X = mTransformedBodyBoxLocations[3].X + 110.0f;
                        max0.Y = mTransformedBodyBoxLocations[3].Y + 70.0f;
                        max0.Z = mTransformedBodyBoxLocations[3].Z + 110.0f;
                        mBodyBox.Add(new BoundingBox(min0, max0));

                        min0.X = mTransformedBodyBoxLocations[4].X - 120.0f;
                        min0.Y = mTransformedBodyBoxLocations[4].Y - 70.0f;
                        min0.Z = mTransformedBodyBoxLocations[4].Z - 200.0f;
                        max0.X = mTransformedBodyBoxLocations[4].X + 80.0f;
                        max0.Y = mTransformedBodyBoxLocations[4].Y + 70.0f;
                        max0.Z = mTransformedBodyBoxLocations[4].Z + 120.0f;
                        mBodyBox.Add(new BoundingBox(min0, max0));
                    }
                    mBroadPhaseBox = new BoundingBox(min, max);
                    break;
            }
        }

        /// <summary>
        /// Builds the orientation from pitch, the section's yaw and roll, rotates Direction and Up
        /// by it, re-orthogonalises the axes and writes them and Position into mWorld. Each call
        /// rotates the current axes again, so it is run once per spawn after they have been reset.
        /// </summary>
        private void SetupWorld()
        {
            Quaternion qPitch = Quaternion.CreateFromAxisAngle(mRight, mPitch);
            Quaternion qTurn = Quaternion.CreateFromAxisAngle(mUp, mRotationAroundY);
            Quaternion qRoll = Quaternion.CreateFromAxisAngle(mDirection, mRoll);

            // Axis-angle quaternions are normalised so their product stays a pure rotation.
            qPitch.Normalize();
            qTurn.Normalize();
            qRoll.Normalize();

            //Hamiltonian product doesn't commute so order really matters here
            mRotation = qPitch * qTurn * qRoll;
            mRotation.Normalize();
            // Both vectors are rotated by the same matrix, which keeps them perpendicular apart
            // from rounding.
            Direction = Vector3.TransformNormal(Direction, Matrix.CreateFromQuaternion(mRotation));
            Up = Vector3.TransformNormal(Up, Matrix.CreateFromQuaternion(mRotation));

            Vector3 n = Direction;
            n.Normalize();
            Up.Normalize();
            // Right is Direction × Up. Forward × Up gives (1,0,0), which is Vector3.Right, so an
            // unrotated frame stays unchanged.
            mRight = Vector3.Cross(Direction, Up);
            // Up is rebuilt from the new right vector and Direction, so the three axes are
            // mutually perpendicular even after rounding drift.
            Up = Vector3.Cross(Right, Direction);

            // Starting from identity clears any previous translation and axes before the new frame
            // is written in.
            mWorld = Matrix.Identity;
            mWorld.Forward = Direction;
            mWorld.Up = Up;
            mWorld.Right = mRight;
            mWorld.Translation = Position;
        }
    }
}
