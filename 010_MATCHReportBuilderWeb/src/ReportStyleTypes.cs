namespace MATCH.ReportBuilder.Web
{
	/// <summary>
	/// The names under which a report keeps its styles (Report.Styles).
	/// </summary>
	public static class ReportStyleTypes
	{
		public const string GroupHeader = "GRS";
		public const string ReportHeaderFooter = "RHS";
		public const string OddRows = "ORS";
		public const string EvenRows = "ERS";
		public const string ColumnHeader = "CHS";
		public const string ColumnFooter = "CFS";
	}
}
