/*
 * Keeps a fixed pool of animated billboard sprites for each of six effect kinds and hands the pool
 * slots out in turn. The constructor runs Initialize, which fills every pool, points the static
 * mSelf at the new instance and builds a BasicEffect from Globals.mGraphicsDevice and
 * Globals.mProjection, so both must be set before construction. SpawnAnimatedSprite passes the
 * current slot of the chosen pool to SpawnSprite and then advances that pool's index. Update and
 * UpdateIndividualList advance the sprites each frame. Draw renders all pools in one additive
 * batch and then restores the device states for later 3D drawing.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using SpaceFighter4;
using SpaceFighter4.Graphics;

namespace SpaceFighter4.Managers
{
    public class AnimatedSpriteManager
    {
        /// <summary>
        /// Each constant is both the pool's list length and the modulus its index wraps by. With 10
        /// explosions, spawns 1 to 10 use slots 0 to 9, and the 11th spawn is handed slot 0 again.
        /// </summary>
        private const int mMaxExplosions = 10;
        private const int mMaxBlackHoles = 6;
        private const int mMaxWeakPoints = 3;
        private const int mMaxEnergyBalls = 30;
        private const int mMaxImmobilize = 30;
        private const int mMaxWormholes = 10;

        /// <summary>
        /// One list per effect kind. Each is filled once in Initialize and never grows or shrinks
        /// afterwards, so its Count always equals the matching constant.
        /// </summary>
        private List<AnimatedSprite> mExplosionSpriteList;
        private List<AnimatedSprite> mBlackHoleSpriteList;
        private List<AnimatedSprite> mWeakPointSpriteList;
        private List<AnimatedSprite> mEnergyBallSpriteList;
        private List<AnimatedSprite> mImmobilizeSpriteList;
        private List<AnimatedSprite> mWormholeSpriteList;

        /// <summary>
        /// Slot that the next spawn of each kind will use. It stays within zero and its pool size
        /// minus one.
        /// </summary>
        private int mAnimExplosionIndex;
        private int mAnimBlackHoleIndex;
        private int mAnimWeakPointIndex;
        private int mAnimEnergyBallIndex;
        private int mAnimImmobilizeIndex;
        private int mAnimWormholeIndex;

        /// <summary>
        /// Used as the batch effect in Draw and exposed read-only through SpriteEffect.
        /// </summary>
        private BasicEffect m3DSpriteEffect;

        public BasicEffect SpriteEffect
        {
            get { return m3DSpriteEffect; }
        }

        /// <summary>
        /// Holds the most recently constructed manager, because Initialize assigns it. A second
        /// construction replaces the earlier instance here.
        /// </summary>
        public static AnimatedSpriteManager mSelf;

        public AnimatedSpriteManager()
        {
            Initialize();
        }

        /// <summary>
        /// Returns whatever SpawnSprite gives back for the current slot. No check is made on
        /// whether that slot is still in use before it is reused. An enum value that matches no
        /// case returns null and leaves every index unchanged.
        /// </summary>
        public AnimatedSprite SpawnAnimatedSprite(Vector3 position, AnimatedSprite.AnimatedBillboard sprite,
                                                  float scale, int frames, int frameDelay)
        {
            AnimatedSprite temp = null;
            switch (sprite)
            {
                case (AnimatedSprite.AnimatedBillboard.EXPLOSION): //explosion
                    temp = mExplosionSpriteList[mAnimExplosionIndex].SpawnSprite(position, scale, frames, frameDelay);
                    // The index is incremented first and then wrapped. For example, index 9
                    // becomes 10, and 10 % 10 gives 0.
                    mAnimExplosionIndex = (++mAnimExplosionIndex) % mMaxExplosions;
                    break;

                case (AnimatedSprite.AnimatedBillboard.BLACK_HOLE): //black hole
                    temp = mBlackHoleSpriteList[mAnimBlackHoleIndex].SpawnSprite(position, scale, frames, frameDelay);
                    mAnimBlackHoleIndex = (++mAnimBlackHoleIndex) % mMaxBlackHoles;
                    break;

                case (AnimatedSprite.AnimatedBillboard.WEAK_POINT): //weak point opening
                    temp = mWeakPointSpriteList[mAnimWeakPointIndex].SpawnSprite(position, scale, frames, frameDelay);
                    mAnimWeakPointIndex = (++mAnimWeakPointIndex) % mMaxWeakPoints;
                    break;

                case (AnimatedSprite.AnimatedBillboard.ENERGY_BALL):
                    temp = mEnergyBallSpriteList[mAnimEnergyBallIndex].SpawnSprite(position, scale, frames, frameDelay);
                    mAnimEnergyBallIndex = (++mAnimEnergyBallIndex) % mMaxEnergyBalls;
                    break;

                case (AnimatedSprite.AnimatedBillboard.IMMOBILIZE):
                    temp = mImmobilizeSpriteList[mAnimImmobilizeIndex].SpawnSprite(position, scale, frames, frameDelay);
                    mAnimImmobilizeIndex = (++mAnimImmobilizeIndex) % mMaxImmobilize;
                    break;

                case (AnimatedSprite.AnimatedBillboard.WORMHOLE):
                    temp = mWormholeSpriteList[mAnimWormholeIndex].SpawnSprite(position, scale, frames, frameDelay);
                    mAnimWormholeIndex = (++mAnimWormholeIndex) % mMaxWormholes;
                    break;
            }
            return temp;
        }

        /// <summary>
        /// Advances every sprite in all six pools, passing a null position and a scale of -1 to
        /// each. UpdateIndividualList passes the caller's own values instead.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            for (int i = 0; i < mExplosionSpriteList.Count; i++)
            {
                mExplosionSpriteList[i].Update(gameTime, null, -1);
            }
            for (int i = 0; i < mBlackHoleSpriteList.Count; i++)
            {
                mBlackHoleSpriteList[i].Update(gameTime, null, -1);
            }
            for (int i = 0; i < mWeakPointSpriteList.Count; i++)
            {
                mWeakPointSpriteList[i].Update(gameTime, null, -1);
            }
            for (int i = 0; i < mEnergyBallSpriteList.Count; i++)
            {
                mEnergyBallSpriteList[i].Update(gameTime, null, -1);
            }
            for (int i = 0; i < mImmobilizeSpriteList.Count; i++)
            {
                mImmobilizeSpriteList[i].Update(gameTime, null, -1);
            }
            for (int i = 0; i < mWormholeSpriteList.Count; i++)
            {
                mWormholeSpriteList[i].Update(gameTime, null, -1);
            }
        }

        /// <summary>
        /// Updates only the pool named by list, giving each of its sprites the caller's position
        /// and scale. An unmatched list value updates nothing.
        /// </summary>
        public void UpdateIndividualList(GameTime gameTime, Vector3? pos, float scale, AnimatedSprite.AnimatedBillboard list)
        {
            switch (list)
            {
                case (AnimatedSprite.AnimatedBillboard.EXPLOSION):
                    for (int i = 0; i < mExplosionSpriteList.Count; i++)
                        mExplosionSpriteList[i].Update(gameTime, pos, scale);
                    break;

                case (AnimatedSprite.AnimatedBillboard.BLACK_HOLE):
                    for (int i = 0; i < mBlackHoleSpriteList.Count; i++)
                        mBlackHoleSpriteList[i].Update(gameTime, pos, scale);
                    break;

                case (AnimatedSprite.AnimatedBillboard.WEAK_POINT):
                    for (int i = 0; i < mWeakPointSpriteList.Count; i++)
                        mWeakPointSpriteList[i].Update(gameTime, pos, scale);
                    break;

                case (AnimatedSprite.AnimatedBillboard.ENERGY_BALL):
                    for (int i = 0; i < mEnergyBallSpriteList.Count; i++)
                        mEnergyBallSpriteList[i].Update(gameTime, pos, scale);
                    break;

                case (AnimatedSprite.AnimatedBillboard.IMMOBILIZE):
                    for (int i = 0; i < mImmobilizeSpriteList.Count; i++)
                        mImmobilizeSpriteList[i].Update(gameTime, pos, scale);
                    break;

                case (AnimatedSprite.AnimatedBillboard.WORMHOLE):
                    for (int i = 0; i < mWormholeSpriteList.Count; i++)
                        mWormholeSpriteList[i].Update(gameTime, pos, scale);
                    break;
            }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            // Immediate mode draws the sprites in call order. Additive blending adds their colours
            // onto the scene. DepthRead tests the sprites against existing depth without writing
            // their own. CullNone keeps the quads visible from both sides. The custom effect
            // replaces SpriteBatch's default 2D transform.
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Additive,
                              null, DepthStencilState.DepthRead, RasterizerState.CullNone,
                              m3DSpriteEffect);
            for (int i = 0; i < mExplosionSpriteList.Count; i++)
            {
                mExplosionSpriteList[i].Draw(spriteBatch);
            }
            for (int i = 0; i < mBlackHoleSpriteList.Count; i++)
            {
                mBlackHoleSpriteList[i].Draw(spriteBatch);
            }
            for (int i = 0; i < mWeakPointSpriteList.Count; i++)
            {
                mWeakPointSpriteList[i].Draw(spriteBatch);
            }
            for (int i = 0; i < mEnergyBallSpriteList.Count; i++)
            {
                mEnergyBallSpriteList[i].Draw(spriteBatch);
            }
            for (int i = 0; i < mImmobilizeSpriteList.Count; i++)
            {
                mImmobilizeSpriteList[i].Draw(spriteBatch);
            }
            for (int i = 0; i < mWormholeSpriteList.Count; i++)
            {
                mWormholeSpriteList[i].Draw(spriteBatch);
            }
            spriteBatch.End();
            // SpriteBatch leaves its states set on the device after End. Resetting culling, depth
            // writes and opaque blending here keeps following 3D drawing from inheriting the
            // additive, no-depth-write setup.
            spriteBatch.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
            spriteBatch.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            spriteBatch.GraphicsDevice.BlendState = BlendState.Opaque;
        }

        /// <summary>
        /// Function that contains function calls that initialize 
        /// and setup the various AnimatedSpriteLists.
        /// </summary>
        private void Initialize()
        {
            // Set before the lists are built, so mSelf refers to this instance even while its
            // pools are still being filled.
            mSelf = this;
            mExplosionSpriteList = new List<AnimatedSprite>();
            mBlackHoleSpriteList = new List<AnimatedSprite>();
            mWeakPointSpriteList = new List<AnimatedSprite>();
            mEnergyBallSpriteList = new List<AnimatedSprite>();
            mImmobilizeSpriteList = new List<AnimatedSprite>();
            mWormholeSpriteList = new List<AnimatedSprite>();
            // Every slot is created up front, each as its own AnimatedSprite built with the pool's
            // grid asset path. The spawns at runtime then only reuse existing objects.
            for (int i = 0; i < mMaxExplosions; i++)
            {
                mExplosionSpriteList.Add(
                    new AnimatedSprite("AnimatedSprites\\ExplosionGrid"));
            }
            for (int i = 0; i < mMaxBlackHoles; i++)
            {
                mBlackHoleSpriteList.Add(
                    new AnimatedSprite("AnimatedSprites\\BlackHoleGrid"));
            }
            for (int i = 0; i < mMaxWeakPoints; i++)
            {
                mWeakPointSpriteList.Add(
                    new AnimatedSprite("AnimatedSprites\\WeakPointGrid"));
            }
            for (int i = 0; i < mMaxEnergyBalls; i++)
            {
                mEnergyBallSpriteList.Add(
                    new AnimatedSprite("AnimatedSprites\\PlasmaBallGrid"));
            }
            for (int i = 0; i < mMaxImmobilize; i++)
            {
                mImmobilizeSpriteList.Add(
                    new AnimatedSprite("AnimatedSprites\\DisableGrid"));
            }
            // The wormhole pool is built from the same asset path as the black-hole pool but is a
            // separate list with its own size and index.
            for (int i = 0; i < mMaxWormholes; i++)
            {
                mWormholeSpriteList.Add(
                    new AnimatedSprite("AnimatedSprites\\BlackHoleGrid"));
            }
            mAnimExplosionIndex = 0;
            mAnimBlackHoleIndex = 0;
            mAnimWeakPointIndex = 0;
            mAnimEnergyBallIndex = 0;
            mAnimImmobilizeIndex = 0;
            mAnimWormholeIndex = 0;
            // Requires Globals.mGraphicsDevice to exist at construction time.
            m3DSpriteEffect = new BasicEffect(Globals.mGraphicsDevice);
            m3DSpriteEffect.TextureEnabled = true;
            m3DSpriteEffect.VertexColorEnabled = true;
            // The -1 Y scale flips sprite coordinates, whose Y grows downward, so that the images
            // come out upright in world space.
            m3DSpriteEffect.World = Matrix.CreateScale(1,-1,1);
            m3DSpriteEffect.View = Matrix.Identity;
            // Matrix is a value type, so this copies the projection as it is at construction. A
            // later change to Globals.mProjection does not reach this effect unless Projection is
            // assigned again.
            m3DSpriteEffect.Projection = Globals.mProjection;
        }
    }
}
