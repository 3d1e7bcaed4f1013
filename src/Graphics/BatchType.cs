/*
 * Tells whether a graphics batch is drawn as quads or as lines.
 */
namespace Graphics
{
    public enum BatchType
    {
        Quad,
        Lines,
    }
}
