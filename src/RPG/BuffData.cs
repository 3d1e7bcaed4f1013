/*
 * One parameter change for a buff: which parameter to change and by how much.
 */
using Battle1;

namespace RPG
{
    /// <summary>
    /// Дата бафа, сколько и какого типа добавить.
    /// </summary>
    public class BuffData
    {
        public RpgParams unitParam;
        public int delta;
        public BuffData(int delta, RpgParams up)
        {
            this.unitParam = up;
            this.delta = delta;
        }

        public void setDelta(int newVal)
        {
            delta = newVal;
        }

        /// <summary>
        /// Returns a separate object with the same delta and parameter, so calling setDelta on it
        /// leaves the original unchanged.
        /// </summary>
        public BuffData getCopy()
        {
            return new BuffData(delta, unitParam);
        }
    }
}
