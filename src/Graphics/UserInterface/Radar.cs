using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SpaceFighter4.Entities.Ships;

namespace SpaceFighter4.Graphics.UserInterface
{
    /// <summary>
    /// Forward and rear radar discs with a blip for each enemy within radar range.
    /// </summary>
    class Radar
    {
        #region Constructor

        public Radar(ContentManager content, PauseDisplay pause)
        {
        }

        #endregion

        #region Draw

        public void Draw(SpriteBatch spriteBatch, Vector3 playerPos, Matrix rotation, int targetId,
            Dictionary<int, AiShip> enemyShipList)
        {
        }

        #endregion
    }
}
