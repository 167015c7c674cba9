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
        CashDats
    }
}
