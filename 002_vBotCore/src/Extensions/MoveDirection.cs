/*
 * A two-value int enum for a move direction, where Up is the default zero.
 */
namespace vBot.Core.Extensions
{
    public enum MoveDirection : int
    {
        Up = 0,
        Down = 1
    }
}
