/*
 * Bit-style values without the Flags attribute. PLAYER_PAYER_ANY is 0x11, the OR of 0x1 and 0x10,
 * so a mask test against it matches both cases.
 */
namespace SharedTypes
{
    public enum PAYMENT_CONDITION_TYPE : int
    {
        PLAYER_NOT_PAYER = 0x1,
        PLAYER_PAYER = 0x10,
        PLAYER_PAYER_ANY = 0x11
    }
}
