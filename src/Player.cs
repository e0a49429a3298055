using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceFighter4.Entities.Ships;

namespace SpaceFighter4
{
    /// <summary>
    /// A player: the ship, its chase camera and its HUD, with the player's kills and score.
    /// </summary>
    public class Player
    {
        #region Properties

        public PlayerShip PlayerShip { get; private set; }
        public Vector3 CameraPosition { get { return Vector3.Zero; } }
        public BoundingFrustum CameraFrustum { get { return null; } }
        public int Kills { get; set; }
        public int Score { get; set; }
        public int KillTypeCount { get; set; }

        #endregion

        #region Constructor

        public Player(string texture, string normal, string glow, string model, int numberPlayers)
        {
        }

        #endregion

        #region Update and Draw

        public void Update(GameTime gameTime, Dictionary<int, AiShip> enemyShips)
        {
        }

        public void Draw(SpriteBatch spriteBatch)
        {
        }

        public void DrawHUD(SpriteBatch spriteBatch, Dictionary<int, AiShip> enemyShips)
        {
        }

        #endregion
    }
}
