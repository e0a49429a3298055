/*
 * Models one pillar of the boss space station, which acts as one of two kinds: an upper pillar
 * whose turrets are built from model bones and take the laser hits, or a lower pillar that slides
 * up and down and exposes a weak point. The constructor reads the model's bones once to build
 * turrets, the hangar spawn offset, the weak point sphere and the broad-phase locator, and SpawnAt
 * then makes the pillar live. Each frame Update moves a lower pillar or updates the turrets, and
 * UpdateBoundingSpheres carries the collision shapes along. CheckCollision records which part was
 * struck in mTurretHit and mWeakPointHit, and Collide reads that record, so it must follow
 * CheckCollision for the same entity.
 */
using System;
using System.Collections.Generic;

using SpaceFighter4.Managers;
using SpaceFighter4.Graphics;
using SpaceFighter4.Entities;
using SpaceFighter4.Entities.Pods;
using SpaceFighter4.Entities.Ships;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceFighter4.Entities.BossSpaceStation
{
    public class StationPillar : CapitalShips
    {
        /// <summary>
        /// Chooses between upper-pillar behaviour (turrets, no movement) and lower-pillar behaviour
        /// (movement, weak point) in Update, CheckCollision and the broad-phase box size.
        /// </summary>
        private LargeType mType;
        /// <summary>
        /// World position of the hangar bone, recomputed in UpdateBoundingSpheres by offsetting
        /// mOriginalSpawnLocations by the pillar position.
        /// </summary>
        private Vector3 mSpawnLocations = Vector3.Zero;
        private Vector3 mOriginalSpawnLocations = Vector3.Zero;
        /// <summary>
        /// Distance still to travel in the current move; Update subtracts the absolute thrust each
        /// frame, so it counts down the same way whichever direction the pillar moves.
        /// </summary>
        private float mDistanceToMove;
        /// <summary>
        /// Position given to SpawnAt; a slow pod measures how far the pillar has already travelled
        /// from here, so that its move always stops 150 units below this Y.
        /// </summary>
        private Vector3 mOriginalPillarLocation = Vector3.Zero;

        /// <summary>
        /// Axis-aligned box rebuilt from mBroadPhasePos on every bounding update; it stands for the
        /// whole pillar in every collision test that has no finer part to check.
        /// </summary>
        private BoundingBox mBroadPhaseBox;
        private Vector3 mBroadPhasePos = Vector3.Zero;
        /// <summary>
        /// Index into mTurretList of the turret found by the last laser check, or -1 when none;
        /// Collide consumes it and resets it to -1.
        /// </summary>
        private int mTurretHit = -1;
        private bool mWeakPointEnable;

        /// <summary>
        /// Slow-pod state: mHitBySlowPod is set while the pillar travels to its slowed position,
        /// and mStartSlowEffect once it has arrived and the 20-second hold is running. The pillar
        /// itself only takes damage during the hold.
        /// </summary>
        private bool mHitBySlowPod;
        private bool mStartSlowEffect;
        /// <summary>
        /// Time spent in the hold, accumulated only while mStartSlowEffect is set.
        /// </summary>
        private TimeSpan mCurrentElapsedTime = TimeSpan.Zero;

        public Vector3 SpawnLocations
        {
            get { return mSpawnLocations; }
        }

        public bool WeakPointEnable
        {
            get { return mWeakPointEnable; }
        }

        public BoundingBox BroadPhaseBox
        {
            get { return mBroadPhaseBox; }
        }

        /// <summary>
        /// Hit points start at maxHp until SpawnAt rescales them by difficulty. The pillar stays
        /// dead, though marked drawable, until SpawnAt is called. Every mesh part is switched to
        /// the shared Globals effect so Draw can set its parameters. InitBoundingSpheres runs
        /// before the pillar claims its own id, so the turret ids are taken first.
        /// </summary>
        public StationPillar(Model model, Texture2D texture, Texture2D normal, Texture2D glow, LargeType type, int maxHp)
            : base(-9999)
        {
            mType = type;
            mMaxHp = maxHp;
            mMaxShieldStrength = maxHp;
            mMaxShieldStrengthInverted = 1f / mMaxShieldStrength;
            mCurrentShieldStrength = mMaxShieldStrength;

            // model properties
            mModel = model;
            mTexture = texture;
            mNormalsTexture = normal;
            mGlowTexture = glow;
            // Absolute bone transforms are cached here and refreshed again in each Draw.
            mBoneTransforms = new Matrix[mModel.Bones.Count];
            mModel.CopyAbsoluteBoneTransformsTo(mBoneTransforms);

            // setup the effect on the model
            foreach (ModelMesh mm in mModel.Meshes)
                foreach (ModelMeshPart mmp in mm.MeshParts)
                    mmp.Effect = Globals.mEffect;

            mIsAlive = false;
            mIsDrawn = true;
            mHitBySlowPod = false;
            mStartSlowEffect = false;

            // Get bone positions for the larger bounding boxes
            InitBoundingSpheres();

            mDistanceToMove = 0f;
            mTurretHit = -1;
            mOriginalPillarLocation = Vector3.Zero;

            // get a valid Id for this ship
            int id = MasterPoolManager.GetNextAvailableId();
            mShipId = id;
            MasterPoolManager.SetNextAvailableId(id + 1);
        }

        /// <summary>
        /// Revives the pillar at pos and clears the weak-point, slow-pod, movement, timer and
        /// turret-hit state left from an earlier life, so the same pillar can be spawned again. The
        /// weak point starts off and must be switched on with EnableWeakPoint.
        /// </summary>
        public void SpawnAt(Vector3 pos, int difficulty)
        {
            mIsAlive = true;
            mPosition = pos;
            mOriginalPillarLocation = pos;
            mWeakPointEnable = false;
            mWeakPointHit = false;
            mHitBySlowPod = false;
            mStartSlowEffect = false;
            // Hit points scale with difficulty from the constructor's maxHp, so respawns do not
            // compound; for example, a maxHp of 500 at difficulty 3 gives 1500. The inverse and
            // the current value are then refreshed from the scaled maximum.
            mMaxShieldStrength = mMaxHp * difficulty;
            mMaxShieldStrengthInverted = 1f / mMaxShieldStrength;
            mCurrentShieldStrength = mMaxShieldStrength;
            mDistanceToMove = 0f;
            mCurrentElapsedTime = TimeSpan.Zero;
            mTurretHit = -1;

            // Moves the weak point, hangar position and broad-phase box to the new position before
            // the first collision test.
            UpdateBoundingSpheres();

            // reset all station hp/parameters
            for (int i = 0; i < mTurretList.Count; ++i)
            {
                // Turrets are revived at full shield, undoing the hiding that a kill in
                // ApplyDamage leaves behind.
                mTurretList[i].Alive = true;
                mTurretList[i].IsDrawn = true;
                mTurretList[i].ShieldStrength = mTurretList[i].MaxShieldStrength;
            }
        }

        /// <summary>
        /// Builds a new list holding only the turrets whose IsAlive is true at this moment; adding
        /// to or removing from the returned list leaves mTurretList unchanged.
        /// </summary>
        public List<Turret> GetSpaceStationTurrets()
        {
            List<Turret> turrets = new List<Turret>();

            for (int i = 0; i < mTurretList.Count; ++i)
            {
                if (mTurretList[i].IsAlive)
                {
                    turrets.Add(mTurretList[i]);
                }
            }

            return turrets;
        }

        /// <summary>
        /// Upper pillars only update their turrets. Lower pillars run one of three states: holding
        /// in the slowed position while the 20-second timer runs, travelling toward the slowed
        /// position after a slow pod, or the normal back-and-forth sweep. Nothing moves until a
        /// MovePillar call gives mDistanceToMove a positive value.
        /// </summary>
        public override void Update(GameTime gameTime, List<Player> playerList)
        {
            // update the space station
            if (mIsAlive)
            {
                if (mType == LargeType.LowerPillar)
                {
                    if (mStartSlowEffect)
                    {
                        // track the 20 seconds in slow state
                        mCurrentElapsedTime += gameTime.ElapsedGameTime;
                        float elapsedMs = (float)mCurrentElapsedTime.TotalMilliseconds;

                        // turn off the slow state
                        if (elapsedMs > 20000f)
                        {
                            // After 20000 ms the immobilise sprite is ended and MovePillar(-1,
                            // 150) starts the pillar back at one unit per frame; with both slow
                            // flags now clear, the normal sweep branch carries out that move.
                            DisabledSprite.TotalFrames = 0;
                            mStartSlowEffect = false;
                            mHitBySlowPod = false;
                            mCurrentElapsedTime = TimeSpan.Zero;
                            MovePillar(-1f, 150f);
                        }
                    }
                    else if (mHitBySlowPod)
                    {
                        // raise the spire to the top
                        if (mDistanceToMove > 0f)
                        {
                            // Positive thrust lowers Y and negative thrust raises it; the slow pod
                            // always sets a positive thrust.
                            mPosition.Y -= mThrust;
                            mDistanceToMove -= (Math.Abs(mThrust));

                            // finally update the bounding spheres for the model
                            UpdateBoundingSpheres();

                            // update weak point
                            if (mWeakPointSprite != null)
                                mWeakPointSprite.Update(gameTime, mWeakPoint.Center, -1f);
                        }
                        else
                        {
                            // Once the travel is used up the hold begins; from the next frame on
                            // only the timer branch runs, so the pillar stays where it is.
                            mStartSlowEffect = true;
                        }
                    }
                    else
                    {
                        // raise the spire to the top
                        if (mDistanceToMove > 0f)
                        {
                            mPosition.Y -= mThrust;
                            mDistanceToMove -= (Math.Abs(mThrust));

                            // The end of a sweep reverses the thrust and sets another 150 units,
                            // so the pillar keeps going back and forth; for example, thrust 2
                            // lowers Y by 150 over 75 frames, then thrust -2 raises it by 150 over
                            // the next 75.
                            if (mDistanceToMove <= 0f)
                            {
                                MovePillar(-mThrust, 150f);
                            }

                            // finally update the bounding spheres for the model
                            UpdateBoundingSpheres();

                            // update weak point
                            if (mWeakPointSprite != null)
                                mWeakPointSprite.Update(gameTime, mWeakPoint.Center, -1f);
                        }
                    }
                }
                else
                {
                // update turrets
                    for (int i = 0; i < mTurretList.Count; ++i)
                    {
                        // Upper pillars never move, so their collision shapes are not refreshed in
                        // Update.
                        mTurretList[i].Update(gameTime, playerList);
                    }
                }

            }
        }

        /// <summary>
        /// Each mesh is placed by its bone transform followed by a translation to mPosition only,
        /// so the rotation built in SetupWorld is not applied when drawing. Every effect gets its
        /// technique, matrices, light, the three textures and a full glow before the mesh is drawn.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch)
        {
            if (mIsAlive)
            {
                mModel.CopyAbsoluteBoneTransformsTo(mBoneTransforms);

                foreach (ModelMesh mesh in mModel.Meshes)
                {
                    foreach (Effect currentEffect in mesh.Effects)
                    {
                        currentEffect.CurrentTechnique = currentEffect.Techniques[mEffectTechnique];
                        currentEffect.Parameters["World"].SetValue(mBoneTransforms[mesh.ParentBone.Index] * Matrix.CreateTranslation(mPosition));
                        currentEffect.Parameters["View"].SetValue(Globals.mView);
                        currentEffect.Parameters["Projection"].SetValue(Globals.mProjection);
                        currentEffect.Parameters["LightDirection"].SetValue(Globals.mLightDirection);
                        currentEffect.Parameters["ColorTexture"].SetValue(mTexture);
                        currentEffect.Parameters["NormalMap"].SetValue(mNormalsTexture);
                        currentEffect.Parameters["GlowTexture"].SetValue(mGlowTexture);
                        currentEffect.Parameters["GlowValue"].SetValue(1.0f);
                    }
                    mesh.Draw();
                }
            }
        }

        /// <summary>
        /// Draws every turret in the list, with no check of the pillar's own mIsAlive.
        /// </summary>
        public void DrawTurret(SpriteBatch spriteBatch)
        {
            foreach (Turret t in mTurretList)
            {
                t.Draw(spriteBatch);
            }
        }

        public override bool CheckCollision(Entity ent)
        {
            // Each check records its own weak-point hit, so an earlier one is not read again by
            // Collide or by the station.
            mWeakPointHit = false;
            if (mIsAlive)
            {
                // Upper pillars can only be hit by lasers, on a live turret, and by the player
                // ship, on the broad-phase box; every other entity type passes through.
                if (mType == LargeType.UpperPillar)
                {
                    switch (ent.EntityType)
                    {
                        case ENTITY_TYPE.Laser:
                            
                            // look for the turret that was hit
                            {
                                // Only the first live turret whose sphere touches the laser is
                                // recorded, so one laser damages at most one turret.
                                if ( mTurretList != null && mTurretList.Count > 0)
                                    for (int i = 0; i < mTurretList.Count; ++i)
                                        if (mTurretList[i].Alive)
                                            if (mTurretList[i].BoundingSphere.Intersects(ent.BoundingSphere))
                                            {
                                                mTurretHit = i;
                                                return true;
                                            }
                            }
                            break;

                        // only the player can crash into the spawn chamber
                        case ENTITY_TYPE.PlayerShip:
                            {
                                if (mBroadPhaseBox.Intersects(ent.BoundingSphere))
                                {
                                    return true;
                                }
                            }
                            break;
                    }
                }
                else
                {

                    // Lower pillars ignore energy; lasers and pods are tested against the weak
                    // point first when it is enabled and then against the broad-phase box, so a
                    // shot inside both counts as a weak-point hit.
                    switch (ent.EntityType)
                    {
                        case ENTITY_TYPE.Energy:
                            break;
                        // "laser" is used to cover both "Xwing laser" and "purplebullet" aka "boss laser"
                        case ENTITY_TYPE.Laser:
                            // do weak point bounding sphere testing first for efficiency reasons
                            if (mWeakPointEnable && mWeakPoint.Intersects(ent.BoundingSphere))
                            {
                                mWeakPointHit = true;
                                return true;
                            }
                            // do the broad phase box next
                            else if (mBroadPhaseBox.Intersects(ent.BoundingSphere))
                            {
                                return true;
                            }
                            break;

                        case ENTITY_TYPE.PlayerShip:
                            {
                                if (mBroadPhaseBox.Intersects(ent.BoundingSphere))
                                {
                                    return true;
                                }
                            }
                            break;

                        // A pod still attached to a ship never counts as a weak-point hit, though
                        // it can still meet the broad-phase box.
                        case ENTITY_TYPE.Pod:
                            {
                                // do weak point bounding sphere testing first for efficiency reasons
                                if (mWeakPointEnable && !((BasePod)ent).AttachedToShip() && mWeakPoint.Intersects(ent.BoundingSphere))
                                {
                                    mWeakPointHit = true;
                                    return true;
                                }
                                else if (mBroadPhaseBox.Intersects(ent.BoundingSphere))
                                {
                                    return true;
                                }
                            }
                            break;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Applies the effects of a contact that CheckCollision has just reported, reading the
        /// weak-point and turret records that check left behind.
        /// </summary>
        public void Collide(Entity en2)
        {
            switch (en2.EntityType)
            {
                case ENTITY_TYPE.Laser:
                    {
                        // A laser on the weak point does 1 damage only during the hold; outside
                        // the hold it does nothing, and in every case the laser is released back
                        // to its pool below.
                        if(mWeakPointHit && mStartSlowEffect)
                        {
                            this.ApplyDamage(1);
                        }
                        // damage the individual turrets instead
                        else if(mTurretHit > -1)
                        {
                            // The recorded turret takes the damage and the index is cleared so the
                            // next laser needs a fresh check.
                            mTurretList[mTurretHit].ApplyGeneralDamage(1);
                            mTurretHit = -1;
                        }
                        

                        // release the Laser
                        LaserPoolManager.Release(en2.ID);
                    }
                    break;

                case ENTITY_TYPE.Pod:
                    // Only weak-point pod hits have any effect here; each such pod is destroyed
                    // below, whatever its type and whether or not it did damage, while a pod that
                    // met only the broad-phase box is left untouched.
                    if (mWeakPointHit)
                    {
                        switch (((BasePod)en2).PodType)
                        {
                            case POD_TYPE.WEAPON:
                                {
                                    if(mStartSlowEffect)
                                        ApplyDamage(10);
                                }
                                break;

                            case POD_TYPE.BIGBOMB:
                                {
                                    // explode on contact
                                    if (mStartSlowEffect)
                                        ApplyDamage(1000);
                                }
                                break;

                            case POD_TYPE.SLOW:
                                {
                                    // A pod that lands while an earlier one still holds the pillar
                                    // ends that one's sprite, and the 20 seconds start again.
                                    if (mHitBySlowPod)
                                    {
                                        DisabledSprite.TotalFrames = 0;
                                    }
                                    mHitBySlowPod = true;
                                    mStartSlowEffect = false;
                                    mCurrentElapsedTime = TimeSpan.Zero;

                                    // The thrust is forced positive and the distance shortened by
                                    // how far the pillar already sits below its spawn Y; for
                                    // example, 40 units below gives 150 - 40 = 110, so the move
                                    // ends 150 below the spawn position.
                                    mThrust = Math.Abs(mThrust);
                                    MovePillar(mThrust, 150f - (mOriginalPillarLocation.Y - mPosition.Y));
                                    // The immobilise billboard is kept in DisabledSprite so the
                                    // timer branch in Update and ApplyDamage can end it.
                                    DisabledSprite = AnimatedSpriteManager.mSelf.SpawnAnimatedSprite(
                                        Position, AnimatedSprite.AnimatedBillboard.IMMOBILIZE, 4.0f, -1, 4);
                                }
                                break;
                        }

                        ((BasePod)en2).SelfDestruct(true);
                    }

                    break;

                case ENTITY_TYPE.PlayerShip:
                    {
                        {
                            // The push and the 10 damage happen only while the player's IsCollided
                            // flag is clear, and setting it here keeps repeated contacts from
                            // stacking them. The force is the direction from the player to the
                            // pillar scaled to length 150 and negated, so it pushes the player
                            // straight away from the pillar's position.
                            if (!((PlayerShip)en2).IsCollided)
                            {
                                ((PlayerShip)en2).IsCollided = true;

                                // apply velocity to the player
                                Vector3 direction = Vector3.Normalize(Vector3.Subtract(mPosition, en2.Position)) * 150f;
                                ((PlayerShip)en2).ApplyForce(-direction);

                                // hurt the player too
                                ((PlayerShip)en2).ApplyGeneralDamage(10);
                            }
                        }
                    }
                    break;

                case ENTITY_TYPE.Energy:
                    // do nothing since energy is cosmetics and has no effect on the laser station
                    break;
            }
        }


        /// <summary>
        /// Starts a move of distance units at thrust units per frame, which Update carries out; it
        /// replaces any move in progress rather than adding to it.
        /// </summary>
        public void MovePillar(float thrust, float distance)
        {
            mDistanceToMove = distance;
            mThrust = thrust;
        }

        /// <summary>
        /// A second call does nothing; the sprite it touches exists because mWeakPointEnable only
        /// becomes true in EnableWeakPoint, which spawns that sprite.
        /// </summary>
        public void DisableWeakPoint()
        {
            if (mWeakPointEnable)
            {
                mWeakPointEnable = false;
                mWeakPointSprite.IsDrawn = false;
                mWeakPointSprite.TotalFrames = 0;
            }
        }

        /// <summary>
        /// Spawns the weak-point billboard at the current weak-point centre only on the change from
        /// off to on, so repeated calls do not stack sprites.
        /// </summary>
        public void EnableWeakPoint()
        {
            if (!mWeakPointEnable)
            {
                mWeakPointEnable = true;
                mWeakPointSprite = AnimatedSpriteManager.mSelf.SpawnAnimatedSprite(mWeakPoint.Center,
                            AnimatedSprite.AnimatedBillboard.WEAK_POINT, 0.75f, -1, 4);
            }
        }

        /// <summary>
        /// Marks the pillar dead so Update, Draw and CheckCollision skip it, and clears both slow
        /// flags.
        /// </summary>
        public void Destroy()
        {
            mIsAlive = false;
            mHitBySlowPod = false;
            mStartSlowEffect = false;
        }

        /// <summary>
        /// When the weak point is hit
        /// </summary>
        /// <param name="dmg"></param>
        private void ApplyDamage(int dmg)
        {
            // Shield strength is clamped at 0, so a 1000-damage bomb on a pillar with 300 left
            // gives 0 rather than -700.
            mCurrentShieldStrength = mCurrentShieldStrength - dmg;
            mCurrentShieldStrength = (mCurrentShieldStrength < 0) ? 0 : mCurrentShieldStrength;

            // check if the ship is destroyed
            if (mCurrentShieldStrength <= 0)
            {
                // turn off all the turrets
                for (int i = 0; i < mTurretList.Count; ++i)
                {
                    // Killing the pillar switches off and hides each live turret; SpawnAt revives
                    // them.
                    if (mTurretList[i].Alive)
                    {
                        mTurretList[i].Alive = false;
                        mTurretList[i].IsDrawn = false;
                        mLastLaserFired = 0d;
                    }
                }

                // The explosion is placed at TargetPosition, which UpdateBoundingSpheres keeps at
                // the weak-point centre.
                AnimatedSpriteManager.mSelf.SpawnAnimatedSprite(
                TargetPosition, AnimatedSprite.AnimatedBillboard.EXPLOSION, 8.0f, 1, 4);

                // turn off the health bar too
                DisabledSprite.TotalFrames = 0;
                
                // Collide is the only caller and damages only during a slow-pod hold, so
                // DisabledSprite has already been set by the slow-pod case when it is ended above.
                // Destroy and DisableWeakPoint then remove the pillar and its weak-point
                // billboard.
                Destroy();
                DisableWeakPoint();
            }
        }

        #region LargeStructures

        /// <summary>
        /// Model-space offset of the weakness bone, kept so the weak point can be moved along with
        /// the pillar.
        /// </summary>
        private Vector3 mWeakPointLocatorPos = Vector3.Zero;

        /// <summary>
        /// Initialize all the bounding spheres of the station
        /// </summary>
        private void InitBoundingSpheres()
        {
            // Scans every bone by name prefix: a turret bone with at least one child becomes a
            // Turret from its own and its first child's transform, the hangar and broad-phase
            // bones store their translations, and the weakness bone makes a 40-unit sphere. If
            // several bones share one of the single-value prefixes, the last one read wins.
            foreach (ModelBone modelBone in mModel.Bones)
            {
                // IMPORTANT NOTE: All turret bone ids must end with a unique number
                //                  to identify the ordering of bone_child
                // This is ULTRA Important in ensure turret rotation will work
                //  For base up pair: bone will be named: loc_turretUp1_bone
                //                      child will be named: loc_turretUp1_child>
                if (modelBone.Name.StartsWith("loc_turret"))
                {
                    // Turret bones without a child are skipped and take no id.
                    if (modelBone.Children.Count > 0)
                    {
                        // unique ID for each weapon base pair
                        int id = MasterPoolManager.mSelf.NextAvailableId;

                        // save the base and the connected child bone bone positions (there will only be 1 child bone)
                        Matrix turretBone = modelBone.Transform;
                        Matrix childBone = modelBone.Children[0].Transform;

                        Turret newTurret = new Turret(turretBone, childBone, this, id, null);
                        mTurretList.Add(newTurret);

                        // increment the next available id store in the Master entity pool
                        MasterPoolManager.mSelf.NextAvailableId += 1;
                    }
                }
                else if (modelBone.Name.StartsWith("loc_hangar"))
                {
                    mOriginalSpawnLocations = modelBone.Transform.Translation;
                }
                else if (modelBone.Name.StartsWith("loc_weakness"))
                {
                    mWeakPointEnable = false;      // disable weak point
                    mWeakPointLocatorPos = modelBone.Transform.Translation;
                    // The sphere is built at the model-space position; UpdateBoundingSpheres moves
                    // it to world space.
                    mWeakPoint = new BoundingSphere(modelBone.Transform.Translation, 40f);
                    mCurrentShieldStrength = mMaxShieldStrength;
                }
                else if (modelBone.Name.StartsWith("loc_broadPhase"))
                {
                    mBroadPhasePos = modelBone.Transform.Translation;
                }
            }
        }

        /// <summary>
        /// Every shape is moved by translation only: each locator is offset by mPosition, so, for
        /// example, a weakness locator at (0, 50, 0) with the pillar at (100, -20, 0) puts the weak
        /// point and TargetPosition at (100, 30, 0).
        /// </summary>
        protected override void UpdateBoundingSpheres()
        {
            SetupWorld();

            // update transform data of the specific bounding spheres
            mWeakPoint.Center = Vector3.Transform(mWeakPointLocatorPos, Matrix.CreateTranslation(mPosition));
            mTargetPosition = mWeakPoint.Center;
            mSpawnLocations = Vector3.Transform(mOriginalSpawnLocations, Matrix.CreateTranslation(mPosition));

            Vector3 v3Tmp = Vector3.Transform(mBroadPhasePos, Matrix.CreateTranslation(mPosition));
            Vector3 Min = Vector3.Zero;
            Vector3 Max = Vector3.Zero;


            



            // The upper box is 210 wide in X and Z and reaches from 200 below to 700 above the
            // broad-phase locator; the lower box is 200 wide and reaches from 300 below the
            // locator up to it. Any other type leaves the previous box in place.
            switch (mType)
            {
                // these are the arbitrary Box Size based off of:
                // http://en.wikipedia.org/wiki/Approximate_bounding_box
                // we are using BoundingBox for faster testing speed, and we can afford to be rough about
                // %error in this case. Larger percentange for smaller objects though!!!!!
                case LargeType.UpperPillar:
                    {
                        Min = new Vector3(v3Tmp.X - 105f, v3Tmp.Y - 200f, v3Tmp.Z - 105.0f);
                        Max = new Vector3(v3Tmp.X + 105f, v3Tmp.Y + 700f, v3Tmp.Z + 105.0f);
                        mBroadPhaseBox = new BoundingBox(Min, Max);
                    }
                    break;

                case LargeType.LowerPillar:
                    {
                        Min = new Vector3(v3Tmp.X - 100f, v3Tmp.Y - 300f, v3Tmp.Z - 100.0f);
                        Max = new Vector3(v3Tmp.X + 100f, v3Tmp.Y + 0.0f, v3Tmp.Z + 100.0f);
                        mBroadPhaseBox = new BoundingBox(Min, Max);
                    }
                    break;
            }
        }

        /// <summary>
        /// Builds a rotation from mPitch, mYaw and mRoll about the current right, up and direction
        /// axes, turns Direction and Up by it, rebuilds the right and up axes with cross products,
        /// and stores them with Position in mWorld.
        /// </summary>
        private void SetupWorld()
        {
            Quaternion qPitch = Quaternion.CreateFromAxisAngle(mRight, mPitch);
            Quaternion qYaw = Quaternion.CreateFromAxisAngle(mUp, mYaw);
            Quaternion qRoll = Quaternion.CreateFromAxisAngle(mDirection, mRoll);

            qPitch.Normalize();
            qYaw.Normalize();
            qRoll.Normalize();

            // combine rotational displacement
            mRotation = qPitch * qYaw * qRoll;
            mRotation.Normalize();

            // update forward, right, up directional vectors and normalize again
            Direction = Vector3.TransformNormal(Direction, Matrix.CreateFromQuaternion(mRotation));
            Up = Vector3.TransformNormal(Up, Matrix.CreateFromQuaternion(mRotation));
            Vector3 t1 = Direction;

            t1.Normalize();
            Up.Normalize();

            mRight = Vector3.Cross(Direction, Up);
            Up = Vector3.Cross(Right, Direction);

            // update world matrix
            mWorld = Matrix.Identity;
            mWorld.Forward = Direction;
            mWorld.Up = Up;
            mWorld.Right = mRight;
            mWorld.Translation = Position;
        }

        #endregion
    }
}
