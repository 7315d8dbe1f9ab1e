/*
 * Position, spacing and rotation mode enums; each defaults to its first member.
 */
namespace Spine
{
    public enum PositionMode
    {
        Fixed, Percent
    }

    public enum SpacingMode
    {
        Length, Fixed, Percent
    }

    public enum RotateMode
    {
        Tangent, Chain, ChainScale
    }
}
