/*
 * Two-value AI state enum, where Normal is the zero default.
 */
namespace SpaceFighter4.Entities.Ships
{
    public enum AiState
    {
        Normal,
        Flee
    }
}
