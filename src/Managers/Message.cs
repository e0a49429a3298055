/*
 * Holds what is needed to draw one text string (position, origin, text, color, scale and font)
 * plus boolean flags and integer counters, as a plain struct with no logic of its own.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceFighter4.Managers
{
    public struct Message
    {
        public Vector2 mPos;
        public Vector2 mOrigin;
        public string  mMessage;
        public Color   mColor;
        public float   mScale;
        public SpriteFont mFont;
        public bool drawBool;


        public bool blinks;
        
        public bool infinite;
        public int lifespan;
        public int delay;
        public int timer;
    }
}
