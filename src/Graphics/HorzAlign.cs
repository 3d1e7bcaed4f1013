namespace Graphics
{
    /// <summary>
    /// Наша система координат имеет ось x, направленную вправо
    /// </summary>
    public enum HorzAlign
    {
        /// <summary>
        /// Signs follow the x axis pointing right: left is -1, right is +1.
        /// </summary>
        left = -1,
        center = 0,
        right = +1
    }
}
