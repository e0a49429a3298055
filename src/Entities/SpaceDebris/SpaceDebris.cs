/*
 * Stationary debris that tests collisions against a set of small spheres placed at the model's
 * locator bones, not against one bounding sphere. The constructor loads the model through the base
 * class as immovable and alive with the shared effect, and collects every bone whose name starts
 * with BS as a sphere. It then builds the world matrix from the start position and moves the main
 * sphere and each locator sphere into world space once. Update does nothing and Move is gated on
 * movability, so those positions stay fixed. On a hit, collide applies 10000 damage to the player
 * ship or returns an AI ship to its pool.
 */
namespace SpaceFighter4.Entities.SpaceDebris
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// Stationary debris that damages or destroys ships colliding with it
    /// </summary>
    [SuppressMessage("Microsoft.StyleCop.CSharp.DocumentationRules",
        "SA1633:FileMustHaveHeader",
        Justification = "Reviewed. Suppression is OK here.")]
    public class SpaceDebris : Entity
    {
        private List<BoundingSphere> mBoundingSphereList = new List<BoundingSphere>();
        /// <summary>
        /// Untransformed bone positions, matched by index with mBoundingSphereList, so the spheres
        /// can be placed again from mWorld.
        /// </summary>
        private List<Vector3> mOriginalLocations = new List<Vector3>();

        #region Constructor

        public SpaceDebris(int id, String model, String texture, Vector3 startingPos, float scale) : 
            base(id, 0, false, true, texture, null, null, model, true)
        {
            mPosition = startingPos;
            mScale = Matrix.CreateScale(scale);
            
            // Needs the model loaded by the base constructor, and must run before
            // UpdateLocatorBoundingSpheres, which reads the lists it fills.
            GetLocatorBoundingSpheres(scale);

            // All angles are zero here, so the rotation is identity and the world matrix only
            // translates to startingPos; it holds no scale, so locator centers are not multiplied
            // by the scale factor.
            UpdateRotationVectors();
            UpdateWorldMatrix();

            UpdateBoundingSpheres();
            UpdateLocatorBoundingSpheres();

            mEntityType = ENTITY_TYPE.SpaceDebris;
        }

        #endregion Constructor

        #region Drawing

        public override void Draw(SpriteBatch spriteBatch)
        {
            if(mIsAlive && mIsDrawn)
                base.Draw(spriteBatch);
        }

        #endregion Drawing

        public List<BoundingSphere> BoundingSphereList
        {
            get { return mBoundingSphereList; }
        }

        public override void Update(GameTime gameTime)
        {

        }

        /// <summary>
        /// need to check for collisions on all of the spheres because
        /// there may be some bounding spheres not centered on the main sphere
        /// </summary>
        public override bool CheckCollision(Entity otherEntity)
        {
            // True if any locator sphere meets the other entity's main sphere; no alive check is
            // made, and with no BS bones the result is always false.
            foreach (BoundingSphere bs in mBoundingSphereList)
                if (bs.Intersects(otherEntity.BoundingSphere))
                    return true;

            return false;
        }

        public override void collide(Entity en2)
        {
            switch (en2.EntityType)
            {
                case ENTITY_TYPE.PlayerShip:
                    ((Ships.PlayerShip)en2).ApplyGeneralDamage(10000);
                    break;
                case ENTITY_TYPE.AIShip:
                    Managers.EnemyShipPoolManager.Release(en2.ID);
                    break;
            }
        }

        private void GetLocatorBoundingSpheres(float scale)
        {
            GenerateBoundingSpheres();
            // Regenerates the model-space sphere first, so the scale is applied once to a fresh
            // radius: with scale 5, a radius of 2 becomes 10.
            mBoundingSphere.Radius = BoundingSphere.Radius * scale;

            mBoundingSphereList = new List<BoundingSphere>();
            foreach (ModelBone bone in mModel.Bones)
            {
                if (bone.Name.StartsWith("BS"))
                {
                    BoundingSphere bs = new BoundingSphere();
                    bs.Center = bone.Transform.Translation;
                    // Each locator radius equals the scale factor, so scale 5 gives radius 5.
                    bs.Radius = scale;

                    mBoundingSphereList.Add(bs);
                    mOriginalLocations.Add(bs.Center);
                }
            }
        }

        //stationary object
        protected override void Move(GameTime dt)
        {
            if(mIsMovable)
                base.Move(dt);
        }

        private void UpdateLocatorBoundingSpheres()
        {
            for (int i = 0; i < mBoundingSphereList.Count; ++i)
            {
                // BoundingSphere is a struct, so the copy is edited and then stored back into the
                // list.
                BoundingSphere sphere = mBoundingSphereList[i];
                sphere.Center = Vector3.Transform(mOriginalLocations[i], mWorld);
                mBoundingSphereList[i] = sphere;
            }
        }
    }
}
