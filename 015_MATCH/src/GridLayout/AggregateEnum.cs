/*
 * Declares positions for grouped-row summaries, where HeaderAndFooter combines the Header and
 * Footer bits, and numeric codes for aggregate functions.
 */
namespace MATCH.GridLayout
{
    public enum GroupedRowPosition
    {
        None = 0x00,
        Header = 0x01,
        Footer = 0x02,
        HeaderAndFooter = 0x03
    }

    public enum AggregateEnum
    {
        Sum = 0x01,
        Max = 0x02,
        Min = 0x03,
        Avg = 0x04,
        Count = 0x05,
        None = 0x06
    }
}
