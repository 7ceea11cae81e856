/*
 * Data holder for one product's figures on a given Date: order and revenue totals, AvgPrice and
 * StdPrice, and its volume and revenue shares, all stored as float.
 */
using System;

namespace QualeBex.Core
{
    public class ProductShares
    {
        public int Key { get; set; }
        public string SKU { get; set; }
        public string ProductTitle { get; set; }
        public DateTime Date { get; set; }
        public float TotalOrders { get; set; }
        public float TotalRevenue { get; set; }
        public float AvgPrice { get; set; }
        public float StdPrice { get; set; }
        public float VolumeShare { get; set; }
        public float RevenueShare { get; set; }
    }
}
