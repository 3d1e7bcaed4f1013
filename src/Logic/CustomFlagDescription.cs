/*
 * Pairs a flag type number with a bit position inside that type's value, as registered by
 * CustomSettings.
 */
namespace Logic
{
    public class CustomFlagDescription
    {
        public int flagType;
        public byte flagBit;
        
        
        public CustomFlagDescription(int flagType, byte flagBit)
        {
            this.flagType = flagType;
            this.flagBit = flagBit;
        }
    }
}
