namespace Gui
{
    /// <summary>
    /// How the player left a BuyingByCrystalForm: Yes with the buy button, No when he closed it.
    /// </summary>
    public enum BuyingByCrystalFormResult
    {
        No,
        Yes,
    }
}
