#region File Description
//-----------------------------------------------------------------------------
// SpaceDust.cs
//-----------------------------------------------------------------------------
#endregion

#region Using Statements
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace SpaceFighter4.Graphics
{
	/// <summary>
	/// Adds a lightweight particle effect that draws 2d space dust at a location in 3D space.
	/// </summary>
	public class SpaceDust
	{
		#region Fields
		private Texture2D mTexture;
		private Vector3 mPosition;
		private Vector2 mSpriteOrigin;
		private Matrix mInvertY;
		#endregion

		#region Properties
		public Vector3 Position { get { return mPosition; } }
		public float Distance = 50;
		#endregion

		#region Constructor

		public SpaceDust()
			: base()
		{
			Initialize("Particles\\WhiteDot");
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// Draws the particle using a SpriteBatch, called on the sprite batch object from the calling state
		/// </summary>
		public void Draw(SpriteBatch spriteBatch)
		{
			// The view matrix is followed by a Y flip so that world "up" maps to decreasing screen
			// Y; no projection is applied, so X and Y are view-space units used directly as
			// pixels.
			Vector3 screenPos = Vector3.Transform(mPosition, Globals.mView * mInvertY);
			Vector2 pos2d = new Vector2(screenPos.X, screenPos.Y);
			// The view-space Z, clamped to the 0 to 1 range that SpriteBatch draws, is passed as the
			// sprite layer depth, which SpriteBatch only honours under a depth-sorted sort mode.
			spriteBatch.Draw(mTexture, pos2d, null, Color.White, 0f, mSpriteOrigin, 0.025f, SpriteEffects.None, MathHelper.Clamp(screenPos.Z, 0f, 1f));

		}
		#endregion

		#region Private Methods


		/// <summary>
		/// Initializes the sprite with a 3d position
		/// </summary>
		private void Initialize(String texture)
		{
			mTexture = Globals.mContentManager.Load<Texture2D>(texture);

			// Centering the origin makes the drawn dot sit on the projected point; at scale 0.025
			// a 64 pixel texture draws about 1.6 pixels wide.
			mSpriteOrigin = new Vector2(mTexture.Width, mTexture.Height) * .5f;

			mInvertY = Matrix.CreateScale(1, -1, 1);
		}




		#endregion
		/// <summary>
		/// Place the space dust at the desired location in 3D space, out of viewable range
		/// </summary>
		/// <param name="position">Position in real world coordinates</param>
		public void SpawnSprite(Vector3 position)
		{
			// Only the stored position changes; the texture and origin set at construction are
			// reused on every respawn.
			mPosition = position;
		}
	}
}
