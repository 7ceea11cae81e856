using System.Collections.Generic;
using System.Linq;

namespace QualeBex.Core
{
	/// <summary>
	/// Model class that holds important metrics for each customer center aggregation
	/// </summary>
	public class CustomerTopMarks
	{
		public CustomerTopMarks() { }

		public CustomerTopMarks(List<CustomerStatistic> res)
		{
			MostOrders = res.Max<CustomerStatistic>(r => r.OrdersCount);
			AvgOrders = (double)(res.Sum(r => r.OrdersCount)) / res.Count;

			HighestRevenueLessCredit = res.Max<CustomerStatistic>(r => r.RevenueLessCredit);
			AvgRevenueLessCredit = res.Sum(r => r.RevenueLessCredit) / res.Count;

			HighestRevenue = res.Max<CustomerStatistic>(r => r.RevenueSum);
			AvgRevenue = res.Sum(r => r.RevenueSum) / res.Count;

			HighestCreditValue = res.Max<CustomerStatistic>(r => r.CreditValue);
			AvgCreditValue = res.Sum(r => r.CreditValue) / res.Count;

			HighestCreditCount = res.Max<CustomerStatistic>(r => r.CreditCount);
			AvgCreditCount = (double)(res.Sum(r => r.CreditCount)) / res.Count;

			MostRetoures = res.Max<CustomerStatistic>(r => r.RetQtySum);
			AvgRetoures = (double)(res.Sum(r => r.RetQtySum)) / res.Count;

			MostCanceled = res.Max<CustomerStatistic>(r => r.CanceledOrdersCount);
			AvgCanceled = (double)(res.Sum(r => r.CanceledOrdersCount)) / res.Count;

			MostQty = res.Max<CustomerStatistic>(r => r.QtySum);
			AvgQty = (double)(res.Sum(r => r.QtySum)) / res.Count;
		}

		/// <summary>
		/// Like the name suggests
		/// </summary>
		public int MostOrders { get; set; }

		/// <summary>
		/// Average orders value
		/// </summary>
		public double AvgOrders { get; set; }

		
		/// <summary>
		/// Highest revenue value (less credits) in set
		/// </summary>
		public double HighestRevenueLessCredit { get; set; }

		/// <summary>
		/// Average revenue value in set (less credits)
		/// </summary>
		public double AvgRevenueLessCredit { get; set; }

		/// <summary>
		/// Like the name suggests
		/// </summary>
		public double HighestRevenue { get; set; }

		/// <summary>
		/// Average revenue value
		/// </summary>
		public double AvgRevenue { get; set; }

		/// <summary>
		/// Like the name suggests
		/// </summary>
		public double HighestCreditValue { get; set; }

		/// <summary>
		/// Average value of all customer credit values
		/// </summary>
		public double AvgCreditValue { get; set; }

		/// <summary>
		/// Like the name suggests
		/// </summary>
		public double HighestCreditCount { get; set; }

		/// <summary>
		/// Average of all customers credits count
		/// </summary>
		public double AvgCreditCount { get; set; }

		/// <summary>
		/// Like the name suggests
		/// </summary>
		public int MostCanceled { get; set; }

		/// <summary>
		/// Like the name suggests
		/// </summary>
		public double AvgCanceled { get; set; }

		/// <summary>
		/// Like the name suggests
		/// </summary>
		public int MostRetoures { get; set; }

		/// <summary>
		/// Like the name suggests
		/// </summary>
		public double AvgRetoures { get; set; }

		/// <summary>
		/// Like the name suggests
		/// </summary>
		public double MostQty { get; set; }

		/// <summary>
		/// Like the name suggests
		/// </summary>
		public double AvgQty { get; set; }
	}
}
