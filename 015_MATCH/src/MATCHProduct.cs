namespace MATCH
{
	/// <summary>
	/// Summary description for Product.
	/// </summary>
	public enum MATCHProduct
    {
        MATCHDerivatives,
        MATCHCash,
        NumberDats,
        CashDats,
        // The names the report builder's save on disk uses.
        MATCH = MATCHDerivatives,
        MARS = MATCHCash
    }
}
