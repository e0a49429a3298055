/*
 * Enumerates the large-object kinds that a LargeObjectReference uses as its type.
 */
namespace SpaceFighter4.Entities
{
    public enum LargeType
    {
        OuterRing, InnerRing, UpperPillar, LowerPillar
    }
}
