/*
 * Flat per-customer record of contact data, classification and aggregated order, revenue, credit
 * and return figures; CustomerTopMarks takes maxima and averages over a list of these and
 * CustomerHealth scores one entry against them.
 */
using System;

namespace QualeBex.Core
{
	public class CustomerStatistic
	{
		public int Key { get; set; }
		public string CustomerNr { get; set; }
		public string FirstName { get; set; }
		public string LastName { get; set; }
		public string Company { get; set; }
		public string Mail { get; set; }
		public string Origin { get; set; }
		public string Birthday { get; set; }
		public bool NewsletterSubscriber { get; set; }
		public string CustomerCategory { get; set; }
		public string CustomerGroup { get; set; }
		public string Country { get; set; }
		public string CountryIso { get; set; }
		public int AllOrdersCount { get; set; }
		public int CanceledOrdersCount { get; set; }
		public double CancelQuote { get; set; }
		/// <summary>
		/// OrdersCount, not AllOrdersCount, is the order figure that CustomerHealth and
		/// CustomerTopMarks read.
		/// </summary>
		public int OrdersCount { get; set; }
		public int QtySum { get; set; }
		public int RetQtySum { get; set; }
		public double RetQuote { get; set; }
		public double RevenueSum { get; set; }
		public int CreditCount { get; set; }
		public double CreditValue { get; set; }
		public double RevenueLessCredit { get; set; }
		/// <summary>
		/// Both dates are non-nullable, so an unset date reads as DateTime.MinValue.
		/// </summary>
		public DateTime Created { get; set; }
		public DateTime LastOrderDate { get; set; }
		public string RevenueClass { get; set; }
		public string SoldClass { get; set; }
		public string RevenueLessCreditClass { get; set; }
	}
}
