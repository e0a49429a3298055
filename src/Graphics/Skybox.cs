/*
 * Draws a skybox model centred on the position passed to the last Update, loading the model
 * through the global content manager at construction. Draw switches the device to clamped sampling
 * and read-only depth, renders every mesh with the global view and projection, then sets wrap
 * sampling, default depth and opaque blending.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceFighter4.Managers;

namespace SpaceFighter4.Graphics
{
    public class SkyBox
    {
        private Model mModel;
        private Vector3 mPosition;
                    
        public SkyBox(string model, string texture)
        {
            Initialize(model, texture);
        }

        public void Update(GameTime gameTime, Vector3 pos)
        {
            mPosition = pos;
        }
        
        public void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.GraphicsDevice.SamplerStates[0] = SamplerState.AnisotropicClamp;
            // Depth is tested but not written, so the sky never hides geometry drawn after it.
            spriteBatch.GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;

            Matrix[] transforms = new Matrix[mModel.Bones.Count];
            // Each mesh is placed by its parent bone's absolute transform and then translated to
            // the stored position.
            mModel.CopyAbsoluteBoneTransformsTo(transforms);

            foreach (ModelMesh mesh in mModel.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.World = transforms[mesh.ParentBone.Index] *
                        Matrix.CreateTranslation(mPosition);
                    effect.View = Globals.mView;
                    effect.Projection = Globals.mProjection;
                }
                mesh.Draw();
            }

            // These are set to fixed values, not to whatever was active before Draw.
            spriteBatch.GraphicsDevice.SamplerStates[0] = SamplerState.AnisotropicWrap;
            spriteBatch.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            spriteBatch.GraphicsDevice.BlendState = BlendState.Opaque;
      }

        private void Initialize(string model, string texture)
        {
            mModel = Globals.mContentManager.Load<Model>(model);
            mPosition = Vector3.Zero;
        }
    }
}
