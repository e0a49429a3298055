/*
 * Pairs a LargeType with an integer id as a small value type.
 */
using Microsoft.Xna.Framework;
using SpaceFighter4.Entities;

namespace SpaceFighter4.Managers
{
    public struct LargeObjectReference
    {
        public LargeType mType;
        public int mId;
    }
}
