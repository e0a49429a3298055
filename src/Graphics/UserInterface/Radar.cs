using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SpaceFighter4.Entities.Ships;

namespace SpaceFighter4.Graphics.UserInterface
{
    /// <summary>
    /// Forward and rear radar discs with a blip for each enemy within radar range. The discs sit
    /// in the top-right corner, mirroring the shield gauges on the left: the forward disc on top,
    /// the smaller rear disc below it. A ship ahead of the player shows on the forward disc, one
    /// behind on the rear disc, each at its offset across the player's line of flight.
    /// </summary>
    class Radar
    {
        #region Fields

        /// <summary>
        /// Blips are drawn this many pixels wide whatever the blip texture's size.
        /// </summary>
        private const float mBlipSize = 8.0f;

        private Rectangle mTitleSafe;
        private Vector2 mFrontCenter;
        private Vector2 mRearCenter;
        private float mFrontRadius;
        private float mRearRadius;
        private Vector2 mRadarOrigin;
        private Vector2 mBlipOrigin;
        private float mFrontScale;
        private float mRearScale;
        private float mBlipScale;

        #endregion

        #region Constructor

        public Radar(ContentManager content, PauseDisplay pause)
        {
            Globals.mRadarImage = content.Load<Texture2D>(@"HUD\Radar");
            Globals.mEnemyImage = content.Load<Texture2D>(@"HUD\RadarBlip");

            // With a 1280x720 safe area: buffer 20, the forward disc (radius 100) centred at
            // (1160, 120) and the rear disc (radius 70) at (1190, 310). The pause labels end 150
            // and 120 pixels left of these centres, 50 pixels short of each disc.
            mTitleSafe = Globals.mGraphicsDevice.Viewport.TitleSafeArea;
            float buffer = mTitleSafe.Width / 64;
            mFrontRadius = Globals.mRadarScreenRadius;
            mRearRadius = mFrontRadius * 0.7f;
            mFrontCenter = new Vector2(mTitleSafe.Right - mFrontRadius - buffer, mTitleSafe.Y + mFrontRadius + buffer);
            mRearCenter = new Vector2(mTitleSafe.Right - mRearRadius - buffer, mFrontCenter.Y + mFrontRadius + buffer + mRearRadius);

            mRadarOrigin = new Vector2(Globals.mRadarImage.Width, Globals.mRadarImage.Height) / 2;
            mBlipOrigin = new Vector2(Globals.mEnemyImage.Width, Globals.mEnemyImage.Height) / 2;
            mFrontScale = mFrontRadius / (Globals.mRadarImage.Width / 2);
            mRearScale = mRearRadius / (Globals.mRadarImage.Width / 2);
            mBlipScale = mBlipSize / Globals.mEnemyImage.Width;

            pause.InitializeRadarComponents(mFrontCenter, mRearCenter);
        }

        #endregion

        #region Draw

        /// <summary>
        /// Red is the target, white an immobilized ship, blue a capital ship, yellow any other
        /// fighter, as the pause legend lists them.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, Vector3 playerPos, Matrix rotation, int targetId,
            Dictionary<int, AiShip> enemyShipList)
        {
            spriteBatch.Draw(Globals.mRadarImage, mFrontCenter, null, Color.White, 0, mRadarOrigin, mFrontScale, SpriteEffects.None, 0);
            spriteBatch.Draw(Globals.mRadarImage, mRearCenter, null, Color.White, 0, mRadarOrigin, mRearScale, SpriteEffects.None, 0);

            // The target's blip is drawn last, so the wingmen around it never hide it.
            AiShip target = null;
            foreach (AiShip ship in enemyShipList.Values)
            {
                if (ship.ShipId == targetId)
                {
                    target = ship;
                    continue;
                }

                Color color = Color.Yellow;
                if (ship.Disabled) { color = Color.White; }
                else if (ship is CapitalShips) { color = Color.Blue; }
                DrawBlip(spriteBatch, playerPos, rotation, ship.Position, color);
            }
            if (target != null)
            {
                DrawBlip(spriteBatch, playerPos, rotation, target.Position, Color.Red);
            }
        }

        private void DrawBlip(SpriteBatch spriteBatch, Vector3 playerPos, Matrix rotation, Vector3 shipPos, Color color)
        {
            bool front;
            Vector2 position;
            if (PlaceBlip(playerPos, rotation, shipPos, out front, out position))
            {
                spriteBatch.Draw(Globals.mEnemyImage, position, null, color, 0, mBlipOrigin, mBlipScale, SpriteEffects.None, 0);
            }
        }

        /// <summary>
        /// Where a ship's blip goes: on the forward disc (front) when the ship is in the player's
        /// forward hemisphere, on the rear disc otherwise, placed by its offset to the player's
        /// right and up, with radar range at the disc's rim. False for a ship beyond radar range.
        /// </summary>
        internal bool PlaceBlip(Vector3 playerPos, Matrix rotation, Vector3 shipPos, out bool front, out Vector2 position)
        {
            Vector3 offset = shipPos - playerPos;
            front = Vector3.Dot(offset, rotation.Forward) >= 0;
            position = Vector2.Zero;
            if (offset.LengthSquared() > Globals.mRadarRange * Globals.mRadarRange)
            {
                return false;
            }

            Vector2 across = new Vector2(Vector3.Dot(offset, rotation.Right), -Vector3.Dot(offset, rotation.Up)) / Globals.mRadarRange;
            if (front)
            {
                position = mFrontCenter + across * mFrontRadius;
            }
            else
            {
                position = mRearCenter + across * mRearRadius;
            }
            return true;
        }

        #endregion
    }
}
