/*
 * Scores one customer on one aspect as a 0 to 100 value with a German label for a radar chart, by
 * comparing the customer's CustomerStatistic figures with the group's CustomerTopMarks. The
 * constructor does all the work: the aspect type picks the label and the figure, and avg picks the
 * yardstick, either the group average or the group maximum. Orders, revenue and quantity score
 * higher the larger they are, while credits, returns and cancellations are inverted as 100 minus a
 * share, so fewer scores higher.
 */
namespace QualeBex.Core
{
	/// <summary>
	/// Represents a label-percentage Value for a Radar-Graph show a customers performance aspects
	/// </summary>
	public class CustomerHealth
	{
		/// <summary>
		/// With avg false the yardstick is the group maximum; customer and marks are both read in
		/// every listed aspect, and a type outside the switch leaves Label null and Value 0.
		/// </summary>
		public CustomerHealth(CustomerStatistic customer, CustomerTopMarks marks, CustomerHealthType type, bool avg = false)
		{
			if (avg)
			{
				switch (type)
				{
					case CustomerHealthType.ORDERS:
						Label = "Bestellungen";

						// A non-positive average gives 100 outright; otherwise a customer at the
						// average scores 50 and the score is capped at 100, e.g. an average of 4
						// orders and 6 placed gives 6 * 50 / 4 = 75, while 10 placed gives 125 and
						// is capped.
						if (marks.AvgOrders <= 0 || customer.OrdersCount * 50 / marks.AvgOrders > 100)
						{
							Value = 100;
						}
						else
						{
							Value = customer.OrdersCount * 50 / marks.AvgOrders;
						}
						break;
					case CustomerHealthType.REVLESCREDIT:
						Label = "Umsatz";
						if (marks.AvgRevenueLessCredit <= 0 || customer.RevenueLessCredit * 50 / marks.AvgRevenueLessCredit > 100)
						{
							Value = 100;
						}
						else
						{
							Value = customer.RevenueLessCredit * 50 / marks.AvgRevenueLessCredit;
						}
						break;
					case CustomerHealthType.REV:
						Label = "Umsatz (ges)";
						if (marks.AvgRevenue <= 0 || customer.RevenueSum * 50 / marks.AvgRevenue > 100)
						{
							Value = 100;
						}
						else
						{
							Value = customer.RevenueSum * 50 / marks.AvgRevenue;
						}
						break;
					case CustomerHealthType.CREDITVAL:
						Label = "Gutschr.-Wert";
						if (marks.AvgCreditValue <= 0)
						{
							Value = 100;
						}
						else
						{
							// Inverted aspect: none scores 100, the average scores 50 and twice
							// the average or more reaches 0 after the clamps below, e.g. average
							// 200 and value 100 gives 100 - 25 = 75.
							Value = 100 - customer.CreditValue * 50 / marks.AvgCreditValue;
						}
						if (Value > 100)
						{
							Value = 100;
						}
						if (Value < 0)
						{
							Value = 0;
						}
						break;
					case CustomerHealthType.CREDITCOUNT:
						Label = "Gutschriften";
						if (marks.AvgCreditCount <= 0)
						{
							Value = 100;
						}
						else
						{
							Value = 100 - customer.CreditCount * 50 / marks.AvgCreditCount;
						}
						if (Value > 100)
						{
							Value = 100;
						}
						if (Value < 0)
						{
							Value = 0;
						}
						break;
					case CustomerHealthType.RET:
						Label = "Retouren";
						if (marks.AvgRetoures <= 0)
						{
							Value = 100;
						}
						else
						{
							Value = 100 - customer.RetQtySum * 50 / marks.AvgRetoures;
						}
						if (Value > 100)
						{
							Value = 100;
						}
						if (Value < 0)
						{
							Value = 0;
						}
						break;
					case CustomerHealthType.CANCELED:
						Label = "Stornos";
						if (marks.AvgCanceled <= 0)
						{
							Value = 100;
						}
						else
						{
							Value = 100 - customer.CanceledOrdersCount * 50 / marks.AvgCanceled;
						}
						if (Value > 100)
						{
							Value = 100;
						}
						if (Value < 0)
						{
							Value = 0;
						}
						break;
					case CustomerHealthType.QTY:
						Label = "Artikel";
						if (marks.AvgQty <= 0 || customer.QtySum * 50 / marks.AvgQty > 100)
						{
							Value = 100;
						}
						else
						{
							Value = customer.QtySum * 50 / marks.AvgQty;
						}
						break;
					default:
						break;
				}
			}
			else
			{
				// Against the maximum the ratio is neither capped nor clamped, unlike the average
				// branch.
				switch (type)
				{
					case CustomerHealthType.ORDERS:
						Label = "Bestellungen";
						if (marks.MostOrders <= 0)
						{
							Value = 100;
						}
						else
						{
							// Both operands are ints, so this divides as integers and truncates: 3
							// orders against a best of 7 gives 300 / 7 = 42.
							Value = customer.OrdersCount * 100 / marks.MostOrders;
						}
						break;
					case CustomerHealthType.REVLESCREDIT:
						Label = "Umsatz";
						if (marks.HighestRevenueLessCredit <= 0)
						{
							Value = 100;
						}
						else
						{
							Value = customer.RevenueLessCredit * 100 / marks.HighestRevenueLessCredit;
						}
						break;
					case CustomerHealthType.REV:
						Label = "Umsatz (ges)";
						if (marks.HighestRevenue <= 0)
						{
							Value = 100;
						}
						else
						{
							Value = customer.RevenueSum * 100 / marks.HighestRevenue;
						}
						break;
					case CustomerHealthType.CREDITVAL:
						Label = "Gutschr.-Wert";
						if (marks.HighestCreditValue <= 0)
						{
							Value = 100;
						}
						else
						{
							Value = 100 - customer.CreditValue * 100 / marks.HighestCreditValue;
						}
						break;
					case CustomerHealthType.CREDITCOUNT:
						Label = "Gutschriften";
						if (marks.HighestCreditCount <= 0)
						{
							Value = 100;
						}
						else
						{
							Value = 100 - customer.CreditCount * 100 / marks.HighestCreditCount;
						}
						break;
					case CustomerHealthType.RET:
						Label = "Retouren";
						if (marks.MostRetoures <= 0)
						{
							Value = 100;
						}
						else
						{
							// Integer division again: 2 returned against a most of 8 gives 100 -
							// 200 / 8 = 75.
							Value = 100 - customer.RetQtySum * 100 / marks.MostRetoures;
						}
						break;
					case CustomerHealthType.CANCELED:
						Label = "Stornos";
						if (marks.MostCanceled <= 0)
						{
							Value = 100;
						}
						else
						{
							Value = 100 - customer.CanceledOrdersCount * 100 / marks.MostCanceled;
						}
						break;
					case CustomerHealthType.QTY:
						Label = "Artikel";
						if (marks.MostQty <= 0)
						{
							Value = 100;
						}
						else
						{
							Value = customer.QtySum * 100 / marks.MostQty;
						}
						break;
					default:
						break;
				}
			}
			
		}
		public string Label { get; set; }

		public double Value { get; set; }
	}
}
