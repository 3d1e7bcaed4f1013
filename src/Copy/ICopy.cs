namespace Copy
{
    /// <summary>
    /// Представляет методикус для создания копии
    /// созданного объекта
    /// </summary>
    public interface ICopy
    {
        /// <summary>
        /// Returns a new copy typed as ICopy, so the caller must cast it back.
        /// </summary>
        ICopy getCopy();
    }
}
