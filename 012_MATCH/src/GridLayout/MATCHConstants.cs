/*
 * Declares aggregate kinds, numbered from one so a zero default matches none, and grouped-row
 * positions.
 */
namespace MATCH.GridLayout
{
    public enum AggregateEnum
    { 
        Sum = 1,
        Max = 2,
        Min = 3,
        Avg = 4,
        Count = 5,
        None = 6
    }

    public enum GroupedRowPosition
    {
        None,
        Header,
        Footer,
        HeaderAndFooter
    }
}
