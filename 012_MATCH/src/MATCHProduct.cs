/*
 * Product identifiers, implicitly numbered from zero in declared order.
 */
using MATCH.Logger;

namespace MATCH
{
    public enum MATCHProduct 
    {
        MATCHDerivatives,
        MATCHCash,
        NumberDats
    }
}
