/*
 * Groups a model with its texture, glow and normal textures as one value type, with no logic of
 * its own.
 */
using Microsoft.Xna.Framework.Graphics;

namespace SpaceFighter4.Managers
{
    internal struct CapitalShipAssetInformation
    {
        public Model mModel;
        public Texture2D mTexture;
        public Texture2D mGlow;
        public Texture2D mNormal;
    }
}
