/*
 * Describes a data file's layout: its field list, lookup by name or index, starting line, target
 * table and format switches. Also declares character-coded field kinds and numeric trade type
 * codes. Schemas are released through IDisposable.
 */
using System;

namespace MATCH.ImpExp
{
	/// <summary>
	/// Each member's value is a character code, so a single letter can be cast directly to this
	/// enum.
	/// </summary>
	public enum FieldTypeEnum
	{
		FileField='F',
		ConstantField='C',
		DummyField='D'
	}
    /// <summary>
    /// Values are fixed numeric codes that do not follow declaration order, so conversions rely on
    /// the listed numbers.
    /// </summary>
    internal enum TradeType
    {
        NSE_Equity_WITH_CTCL_Trades = 18,
        NSE_Equity_WITHOUT_CTCL_Trades = 19,
        NSE_Derivative_NEAT_Trades = 14,
        NSE_Derivative_NOTIS_WITH_CTCL_Trades = 51,
        NSE_Derivative_GL_Trades = 89,
        NSE_Derivative_Omnesys_Trades=90,
        NSE_Derivative_NOTIS_WITHOUT_CTCL_Trades = 115,
        NSE_Currency_NSE_Currency_Trades = 29,
        NSE_Currency_NOTIS_CTCL_Trades = 52,
        BSE_Currency = 112,
        NSE_Derivative_GIVEUP_Trades = 23,
        NSE_Currency_GIVEUP_Trades = 55,
        NSE_Derivative_NCMS_WITH_CTCL_Trades = 164,
        NSE_Derivatives_NCMS_WITHOUT_CTCL_Trades = 165,
        NSE_Currency_NCMS_CTCL_Trades = 168,
        NSE_Derivative_NCMS_GIVEUP_Trades=163,
        NSE_Currency_NCMS_GIVEUP_Trades =166,
        NSE_Derivative_NOTIS_Online_Trades=191,
        NSE_Currency_NOTIS_Online_Trades=192
    }
    public interface IDataFileSchema : IDisposable
    {
        DataField[] Fields {get;}
        DataField this[String name] {  get; }
        DataField this[int index] {  get; }
        int FieldCount {get;}
        int IndexOfField (String name);
        int StartLineNumber {get;}
        String TargetTable {get;}
        bool IsFixedLength {get;}
        bool ExportHeaders {get;}
        bool UseFileStreamOnly {get;}
    }
}
