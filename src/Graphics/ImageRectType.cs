namespace Graphics
{
    public enum ImageRectType
    {
        Image = 0,
        /// <summary>
        /// Glyph kinds are distinct bits, 1, 2 and 4, so they can be tested as flags.
        /// </summary>
        GlyphChannel1 = 1,
        GlyphChannel2 = 2,
        GlyphWithBorder = 4,
        /// <summary>
        /// A glyph of a font that keeps each glyph whole reads channel 0; one packed into colour
        /// channels (stacked) reads channel 1.
        /// </summary>
        Glyph = GlyphChannel1,
        StackedGlyph = GlyphChannel2
    }
}
