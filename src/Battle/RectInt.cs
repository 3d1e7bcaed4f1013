/*
 * Mutable integer rectangle (position x, y and size w, h) that EditorCellInfo uses to describe
 * pixel blocks copied from the glyph strip to a cell texture.
 */
namespace Battle
{
    public class RectInt
    {
        public int x;
        public int y;
        public int w;
        public int h;

        public RectInt() { }

        public RectInt(int x, int y, int w, int h)
        {
            this.x = x;
            this.y = y;
            this.w = w;
            this.h = h;
        }
    }
}
