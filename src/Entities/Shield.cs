/*
 * Draws a translucent sphere around a ship with the ShieldShader effect, using a colour and a
 * pulse value that Update advances once per call. The owner sets IsDrawn to show the sphere and
 * UsedPod to choose between a looping blue pulse and a red flash that fades and then hides itself.
 * Update should run before Draw so the sphere follows the ship's current world matrix.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SpaceFighter4.Entities.Ships;
namespace SpaceFighter4.Entities
{
    public class Shield
    {
        /// <summary>
        /// Scales the sphere 25% beyond the ship's model size so it surrounds the hull; a ModelSize
        /// of 40 gives a scale of 50.
        /// </summary>
        public const float SCALE_PADDING = 1.25f;
        /// <summary>
        /// Number of Update calls the pod pulse takes to rise from 0 to 1.
        /// </summary>
        public const int PULSE_COUNT_MAX = 50;

        private Model mModel;
        private Effect mEffect;

        private Vector3 mOpacityDirection;

        Vector3 mColor;

        

        private Ship mParentShip;
        private float mPulseCount;
        /// <summary>
        /// Determines if the shield will draw
        /// </summary>
        public bool IsDrawn;
        public bool UsedPod;

        public float Pulse;

        private Matrix mWorld;
        private Matrix[] mBoneTransforms;

        public Matrix Scale;

        public Shield(Ship parent)
        {
            mParentShip = parent;

            mModel = Globals.mContentManager.Load<Model>(@"Models\sphere");
            mColor = new Vector3(0,0,1);
            mPulseCount = 0;
            Pulse = 1;
            // A ship with a ModelSize of 0 or less gets a scale of 1.
            Scale = Matrix.CreateScale((mParentShip.ModelSize > 0) ? mParentShip.ModelSize * SCALE_PADDING : 1);

            mBoneTransforms = new Matrix[mModel.Bones.Count];
            mModel.CopyAbsoluteBoneTransformsTo(mBoneTransforms);

            mEffect = Globals.mContentManager.Load<Effect>(@"Effects\ShieldShader");

            mEffect.CurrentTechnique = mEffect.Techniques["ShieldShaderTechnique"];

            foreach (var mesh in mModel.Meshes)
            {
                foreach(var meshPart in mesh.MeshParts)
                {
                    // Replaces the model's own effects with the shield shader once, so Draw only
                    // needs to set its parameters.
                    meshPart.Effect = mEffect;
                }
            }
        }

        public void Update()
        {
            mWorld = mParentShip.World;
            // The projection matrix's forward vector is passed to the shader as Direction.
            mOpacityDirection = Globals.mProjection.Forward;

            if (IsDrawn)
            {
                if (UsedPod)
                {
                    // Makes a triangle wave: the count climbs from 0 to 51, flips to -51, then
                    // climbs back to 0, so Pulse runs 0, 0.02 … 1.0, 1.02, 1.0 … 0 over about 102
                    // updates and repeats.
                    Pulse = (float)System.Math.Abs(mPulseCount++) / PULSE_COUNT_MAX;

                    if (mPulseCount > PULSE_COUNT_MAX)
                    {
                        mPulseCount *= -1;
                    }

                    //color switch from red to blue
                    if (mColor.X == 1)
                    {
                        mColor.X = 0;
                        mColor.Z = 1;
                    }
                }
                else
                {
                    // Without a pod the pulse fades by 0.1 per update, so starting from 1 it hides
                    // the shield after about ten updates.
                    Pulse -= 0.1f;
                    
                    //color switch from blue to red
                    if (mColor.Z == 1)
                    {
                        mColor.Z = 0;
                        mColor.X = 1;
                    }

                    if (Pulse <= 0f)
                    {
                        IsDrawn = false;
                    }
                }
            }
            else
            {
                // Restarts the pod pulse from 0 next time; Pulse itself keeps its last value.
                mPulseCount = 0;
            }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            if (IsDrawn)
            {
                mModel.CopyAbsoluteBoneTransformsTo(mBoneTransforms);
                
                // Additive blending makes the sphere glow over whatever is behind it, and
                // DepthRead tests depth without writing it, so the sphere does not hide objects
                // drawn later.
                spriteBatch.GraphicsDevice.BlendState = BlendState.Additive;
                spriteBatch.GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;

                foreach (var mesh in mModel.Meshes)
                {
                    foreach (var effect in mesh.Effects)
                    {
                        effect.Parameters["World"].SetValue(mBoneTransforms[mesh.ParentBone.Index]
                                            * Scale * mWorld);
                        effect.Parameters["View"].SetValue(Globals.mView);
                        effect.Parameters["Projection"].SetValue(Globals.mProjection);
                        effect.Parameters["Direction"].SetValue(mOpacityDirection);
                        effect.Parameters["Color"].SetValue(mColor);
                        effect.Parameters["Pulse"].SetValue(Pulse);
                    }

                    mesh.Draw();
                }
                // Restores the default states so later draws are opaque and write depth again.
                spriteBatch.GraphicsDevice.BlendState = BlendState.Opaque;
                spriteBatch.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            }
        }
       
    }
}
