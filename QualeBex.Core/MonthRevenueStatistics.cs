/*
 * Plain record of one month's revenue figures: net, gross and VAT for revenue, deposits and
 * credits, plus profit and net cost price.
 */
namespace QualeBex.Core
{
	/// <summary>
	/// Represents the revenue statistics of a month
	/// </summary>
	public class MonthRevenueStatistics
	{
		/// <summary>
		/// Month number as given by whoever fills the record; no range is enforced here.
		/// </summary>
		public int Month { get; set; }
		public double NetRevenue { get; set; }
		public double GrossRevenue { get; set; }
		public double Vat { get; set; }
		public double GrossDeposit { get; set; }
		public double NetDeposit { get; set; }
		public double DepositsVat { get; set; }
		public double RemainingInvoiceNetValue { get; set; }
		public double GrossProfit { get; set; }
		public double NetCostPrice { get; set; }
		public double TotalDeposits { get; set; }
		public double NetCredits { get; set; }
		public double GrossCredits { get; set; }
		public double NetCreditsWithoutRef { get; set; }
		public double GrossCreditsWithoutRef { get; set; }
	}
}
