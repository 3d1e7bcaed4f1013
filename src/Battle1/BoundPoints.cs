/*
 * Numbers six bound points clockwise from UP; COUNT equals six.
 */
namespace Battle1
{
    public enum BoundPoints
    {
        UP = 0,
        RIGHT_UP,
        RIGHT_DOWN,
        DOWN,
        LEFT_DOWN,
        LEFT_UP,
        COUNT
    }
}
