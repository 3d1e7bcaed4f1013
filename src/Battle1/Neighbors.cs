/*
 * Numbers six neighbor directions clockwise from RIGHT_UP; MAX_VAL equals six.
 */
using Common;

using UnityEngine;

namespace Battle1
{
    public enum Neighbors
    {
        RIGHT_UP = 0,
        RIGHT,
        RIGHT_DOWN,
        LEFT_DOWN,
        LEFT,
        LEFT_UP,
        MAX_VAL
    }
}
