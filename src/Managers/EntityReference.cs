/*
 * Pairs an ENTITY_TYPE with an integer id as a small value type.
 */
using SpaceFighter4.Entities;

namespace SpaceFighter4.Managers
{
    internal struct EntityReference
    {
        public ENTITY_TYPE mType;
        public int mId;
    }
}
