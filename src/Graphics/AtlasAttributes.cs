/*
 * Each enum keeps its attribute indices between begin and end, and end equals the attribute count.
 */
namespace Graphics
{
    public enum AtlasAttributes
    {
        begin = 0,
        reserved = 0,
        end
    }

    public enum AtlasElementAttributes
    {
        begin = 0,
        path = 0,
        rect,
        rows,
        cols,
        end
    }
}
