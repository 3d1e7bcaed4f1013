/*
 * Gives each of six directions its own bit, so directions can be OR'ed into one mask, with None as
 * zero.
 */
namespace Battle
{
    public enum HighlightForMaxRange
    {
        None        = 0,
        RightUp     = 1,	
        Right       = 1<<1, 
        RightDown   = 1<<2, 
        LeftDown    = 1<<3,
        Left        = 1<<4,
        LeftUp      = 1<<5,
    }
}
