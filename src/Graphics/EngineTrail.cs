using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceFighter4.Graphics
{
    /// <summary>
    /// A fading trail of an engine's recent positions: one point per update, drawn as a strip
    /// that faces the camera, InitialWidth wide at the engine and narrowing to nothing at the
    /// oldest point, its colour fading out along the way. Drawn additively in the 3D pass.
    /// </summary>
    public class EngineTrail
    {
        #region Fields

        /// <summary>
        /// Camera position, set by the camera every frame.
        /// </summary>
        public static Vector3 CamPosition;

        /// <summary>
        /// Number of recent positions kept; at 60 updates a second the trail is a third of a
        /// second long.
        /// </summary>
        private const int mMaxPoints = 20;

        /// <summary>
        /// One effect serves every trail.
        /// </summary>
        private static BasicEffect mEffect;

        // Ring of recent points, newest at mHead.
        private Vector3[] mPoints = new Vector3[mMaxPoints];
        private Vector3[] mDirections = new Vector3[mMaxPoints];
        private int mHead;
        private int mCount;

        private VertexPositionColor[] mVertices = new VertexPositionColor[mMaxPoints * 2];

        #endregion

        #region Properties

        public float InitialWidth { get; set; }

        #endregion

        #region Constructor

        public EngineTrail()
        {
            InitialWidth = 1.0f;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Adds the engine's position this frame; the oldest point drops off once the trail is
        /// full.
        /// </summary>
        public void Update(Vector3 position, Vector3 direction)
        {
            mHead = (mHead + 1) % mMaxPoints;
            mPoints[mHead] = position;
            mDirections[mHead] = direction;
            if (mCount < mMaxPoints) { mCount++; }
        }

        public void Draw(SpriteBatch spriteBatch, Vector3 color)
        {
            if (mCount < 2) { return; }

            GraphicsDevice device = spriteBatch.GraphicsDevice;
            if (mEffect == null)
            {
                mEffect = new BasicEffect(device) { VertexColorEnabled = true };
            }

            for (int i = 0; i < mCount; i++)
            {
                int index = (mHead - i + mMaxPoints) % mMaxPoints;
                float fade = 1.0f - (float)i / (mCount - 1);

                // The strip's width lies across the flight direction and the line of sight, so
                // the strip faces the camera.
                Vector3 side = Vector3.Cross(mDirections[index], CamPosition - mPoints[index]);
                if (side.LengthSquared() > 0) { side.Normalize(); }
                side *= InitialWidth * 0.5f * fade;

                Color vertexColor = new Color(color) * fade;
                mVertices[i * 2] = new VertexPositionColor(mPoints[index] + side, vertexColor);
                mVertices[i * 2 + 1] = new VertexPositionColor(mPoints[index] - side, vertexColor);
            }

            mEffect.World = Matrix.Identity;
            mEffect.View = Globals.mView;
            mEffect.Projection = Globals.mProjection;

            device.BlendState = BlendState.Additive;
            device.DepthStencilState = DepthStencilState.DepthRead;
            device.RasterizerState = RasterizerState.CullNone;

            mEffect.CurrentTechnique.Passes[0].Apply();
            device.DrawUserPrimitives(PrimitiveType.TriangleStrip, mVertices, 0, mCount * 2 - 2);

            // Back to the 3D defaults for the models drawn after the trail.
            device.BlendState = BlendState.Opaque;
            device.DepthStencilState = DepthStencilState.Default;
            device.RasterizerState = RasterizerState.CullCounterClockwise;
        }

        public void ClearTrails()
        {
            mCount = 0;
        }

        #endregion
    }
}
