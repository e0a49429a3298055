using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceFighter4.Graphics
{
    /// <summary>
    /// A fading trail of an engine's recent positions.
    /// </summary>
    public class EngineTrail
    {
        #region Fields

        /// <summary>
        /// Camera position, set by the camera every frame.
        /// </summary>
        public static Vector3 CamPosition;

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

        public void Update(Vector3 position, Vector3 direction)
        {
        }

        public void Draw(SpriteBatch spriteBatch, Vector3 color)
        {
        }

        public void ClearTrails()
        {
        }

        #endregion
    }
}
