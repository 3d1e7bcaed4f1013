namespace Graphics
{
    /// <summary>
    /// Наша система координат имеет направленную вниз ось y
    /// </summary>
    public enum VertAlign
    {
        /// <summary>
        /// y points down, so top is -1 and bottom is +1.
        /// </summary>
        top = -1,
        center = 0,
        bottom = +1
    }
}
