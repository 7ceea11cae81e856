/*
 * Assigns top-seller and long-runner labels to products for one date or a series of dates, then
 * writes the newest label per product back as checkbox attributes through an Ameise import. The
 * two Calc methods do the per-date work. They read figures and each product's latest stored label
 * through the data access class that matches the database version, score the figures against the
 * TopsellerLabel settings, and add an unlabeled row for every previously labeled product the
 * current pass did not return. The Recalc methods call a Calc method once per step between two
 * dates and concatenate the results. The Import methods reduce such a series to one row per
 * product and hand it to ImportLabelAttributes, which writes a CSV file and runs the import.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace QualeBex.Core
{
    /// <summary>
    /// All members are static and the class has no fields; the only object carried from call to
    /// call is the TopsellerLabel passed in.
    /// </summary>
    public class LabelManager
    {
        // --------------------------------------
        // Functions for Topseller
        public static async Task<List<TopsellerLabeledProduct>> RecalcTopseller(SQLConnectionModel db, DateTime LabelDateTo, DateTime LabelDateFrom, TimeSpan Steps, TopsellerLabel label)
        {
            // Walks from LabelDateFrom towards LabelDateTo in Steps and returns every per-date set
            // concatenated in date order. Example: From 1 March, To 10 March, Steps 4 days gives
            // sets for 1, 5 and 9 March. From then becomes 13 March, which is past To, so it is
            // clamped and a final set is computed for 10 March.
            List<TopsellerLabeledProduct> topsellerproducts = new List<TopsellerLabeledProduct>();
            List<TopsellerLabeledProduct> lastSet = new List<TopsellerLabeledProduct>();
            List<TopsellerLabeledProduct> latestSet = new List<TopsellerLabeledProduct>();

            bool breakloop = false;
            while (!breakloop)
            {
                // When the step lands on or overshoots LabelDateTo, the date is clamped to it and
                // this becomes the last pass, so LabelDateTo always gets a set. A start date
                // already at or after LabelDateTo yields exactly one set, dated LabelDateTo.
                if (DateTime.Compare(LabelDateFrom, LabelDateTo) >= 0)
                {
                    breakloop = true;
                    LabelDateFrom = LabelDateTo;
                }

                // lastSet is the previous step's result including its own filler rows; it is empty
                // on the first pass, so no fillers are added then.
                lastSet = new List<TopsellerLabeledProduct>(latestSet);
                // The filler step inside CalcTopsellerLabel compares with labels read from the
                // database, while the loop below compares with the previous step's in-memory set.
                latestSet = new List<TopsellerLabeledProduct>(await CalcTopsellerLabel(db, LabelDateFrom, label));

                foreach(TopsellerLabeledProduct latest in lastSet)
                {
                    if (latestSet.Where(k => k.Key == latest.Key).Count() == 0)
                    {
                        TopsellerLabeledProduct missedProduct = new TopsellerLabeledProduct();
                        missedProduct.Label = "";
                        missedProduct.Labeled = 0;
                        missedProduct.LabelDate = LabelDateFrom;
                        missedProduct.MaxScore = label.MaxScore;
                        // The filler row's sums are copied from the first row of the new set, or
                        // set to 0 when that set is empty.
                        if (latestSet.Count != 0)
                        {
                            missedProduct.RevenueSum = latestSet[0].RevenueSum;
                            missedProduct.VolumeSum = latestSet[0].VolumeSum;
                        }
                        else
                        {
                            missedProduct.RevenueSum = 0.0;
                            missedProduct.VolumeSum = 0.0;
                        }
                        missedProduct.SKU = latest.SKU;
                        missedProduct.ProductTitle = latest.ProductTitle;
                        missedProduct.AvgPrice = latest.AvgPrice;
                        missedProduct.StdPrice = latest.StdPrice;
                        missedProduct.Key = latest.Key;
                        latestSet.Add(missedProduct);
                    }
                }

                topsellerproducts.AddRange(latestSet);

                // Steps is added only after the set is stored, so the check at the top of the loop
                // sees the next date.
                LabelDateFrom = LabelDateFrom.Add(Steps);
            }

            return topsellerproducts;
        }

        /// <summary>
        /// Computes one label set for LabelDate. It loads each product's shares over
        /// label.ReviewPeriod and the latest stored labels up to that date, then scores the shares.
        /// It appends an unlabeled row for every stored product that got no row here. With
        /// CalcLoosersToo false, only products reaching TargetScore are returned, besides those
        /// filler rows.
        /// </summary>
        public static async Task<List<TopsellerLabeledProduct>> CalcTopsellerLabel(SQLConnectionModel db, DateTime LabelDate, TopsellerLabel label)
        {
            // Get latest Label of product up to LabelDate 
            List<TopsellerLabeledProduct> latestLabeledProducts = new List<TopsellerLabeledProduct>();
            List<ProductShares> productShares = new List<ProductShares>();
            // Only v14xx and v16xx load data; for any other version both lists stay empty and the
            // method returns no product rows.
            switch (db.Version)
            {
                case JTLVERSION.v14xx:
                    latestLabeledProducts = (await JTLSQLAccess.GetLatestLabelsTilDate(db, LabelDate)).Data;
                    productShares = (await JTLSQLAccess.GetProductLabels(db, LabelDate, label.ReviewPeriod)).Data;
                    break;

                case JTLVERSION.v16xx:
                    latestLabeledProducts = (await JTLSQLAccess16.GetLatestLabelsTilDate(db, LabelDate)).Data;
                    productShares = (await JTLSQLAccess16.GetProductLabels(db, LabelDate, label.ReviewPeriod)).Data;
                    break;
            }
            List<TopsellerLabeledProduct> topsellerproducts = new List<TopsellerLabeledProduct>();

            if (label.UseRelativeThresholds)
            {
                TopsellerInitialValues initialValues = new TopsellerInitialValues();
                switch (db.Version)
                {
                    case JTLVERSION.v14xx:
                        initialValues = (await JTLSQLAccess.GetTopsellerInitialValues(db, LabelDate, label.ReviewPeriod)).Data;
                        break;

                    case JTLVERSION.v16xx:
                        initialValues = (await JTLSQLAccess16.GetTopsellerInitialValues(db, LabelDate, label.ReviewPeriod)).Data;
                        break;
                }
                // RecalcThresholds is called on the caller's label object, so the threshold fields
                // read in the loop below are whatever it leaves there. The same holds for later
                // calls that reuse this label, such as each step of RecalcTopseller.
                label.RecalcThresholds(initialValues);
            }

            foreach (ProductShares product in productShares)
            {
                TopsellerLabeledProduct lProduct = new TopsellerLabeledProduct();
                // Tiers are tested from 1 downwards and only the first share strictly above its
                // threshold adds a score. Example: thresholds 10, 5 and 1 with a share of 5 skip
                // tier 2, since 5 is not above 5, and score tier 3. A share at or below threshold
                // 3 adds nothing.
                if (product.VolumeShare > label.VolumeThreshold1)
                {
                    lProduct.VolumeScore += label.VolumeThresholdScore1;
                }
                else if (product.VolumeShare > label.VolumeThreshold2)
                {
                    lProduct.VolumeScore += label.VolumeThresholdScore2;
                }
                else if (product.VolumeShare > label.VolumeThreshold3)
                {
                    lProduct.VolumeScore += label.VolumeThresholdScore3;
                }

                // Revenue share is tiered the same way, independently of the volume result.
                if (product.RevenueShare > label.RevenueThreshold1)
                {
                    lProduct.RevenueScore += label.RevenueThresholdScore1;
                }
                else if (product.RevenueShare > label.RevenueThreshold2)
                {
                    lProduct.RevenueScore += label.RevenueThresholdScore2;
                }
                else if (product.RevenueShare > label.RevenueThreshold3)
                {
                    lProduct.RevenueScore += label.RevenueThresholdScore3;
                }

                // A product is labeled when the summed score reaches TargetScore; e.g. volume
                // score 2 plus revenue score 1 meets a target of 3.
                lProduct.Score = lProduct.VolumeScore + lProduct.RevenueScore;
                lProduct.Key = product.Key;
                lProduct.LabelDate = LabelDate;
                lProduct.MaxScore = label.MaxScore;
               
                lProduct.RevenueSum = product.TotalRevenue;
                lProduct.RevenueShare = product.RevenueShare;
                lProduct.VolumeSum = product.TotalOrders;
                lProduct.VolumeShare = product.VolumeShare;
                lProduct.SKU = product.SKU;
                lProduct.ProductTitle = product.ProductTitle;
                lProduct.AvgPrice = product.AvgPrice;
                lProduct.StdPrice = product.StdPrice;
                if (lProduct.Score >= label.TargetScore)
                {
                    lProduct.Label = label.LabelName;
                    lProduct.Labeled = 1;
                    topsellerproducts.Add(lProduct);
                }
                else
                {
                    if(label.CalcLoosersToo)
                    {
                        lProduct.Label = "";
                        lProduct.Labeled = 0;
                        topsellerproducts.Add(lProduct);
                    }
                }
            }

            // A previously labeled product with no row here gets a row with Labeled 0 dated
            // LabelDate. This covers products below target with CalcLoosersToo off and products
            // missing from the shares query. An import of the newest rows then writes 0 for such a
            // product instead of leaving its earlier value.
            foreach(TopsellerLabeledProduct latest in latestLabeledProducts)
            {
                if (topsellerproducts.Where(k => k.Key == latest.Key).Count() == 0)
                {
                    TopsellerLabeledProduct missedProduct = new TopsellerLabeledProduct();
                    missedProduct.Label = "";
                    missedProduct.Labeled = 0;
                    missedProduct.LabelDate = LabelDate;
                    missedProduct.MaxScore = label.MaxScore;
                    // The filler's sums come from the first row of this result, or 0 when there is
                    // none yet.
                    if(topsellerproducts.Count != 0)
                    {
                        missedProduct.RevenueSum = topsellerproducts[0].RevenueSum;
                        missedProduct.VolumeSum = topsellerproducts[0].VolumeSum;
                    }
                    else
                    {
                        missedProduct.RevenueSum = 0.0;
                        missedProduct.VolumeSum = 0.0;
                    }
                    missedProduct.SKU = latest.SKU;
                    missedProduct.ProductTitle = latest.ProductTitle;
                    missedProduct.AvgPrice = latest.AvgPrice;
                    missedProduct.StdPrice = latest.StdPrice;
                    missedProduct.Key = latest.Key;
                    topsellerproducts.Add(missedProduct);
                }
            }

            return topsellerproducts;
        }

        /// <summary>
        /// Long-runner counterpart of CalcTopsellerLabel. Rows from CalcLongRunners over
        /// LongRunnerReviewPeriod are labeled when TopsellerQuote reaches LongRunnerThreshold;
        /// there is no tiered scoring and no threshold recalculation.
        /// </summary>
        public static async Task<List<LongRunnerLabeledProduct>> CalcLongrunnerLabel(SQLConnectionModel db, DateTime LabelDate, TopsellerLabel label)
        {
            List<LongRunnerLabeledProduct> longrunners = new List<LongRunnerLabeledProduct>();
            List<LongRunnerLabeledProduct> labeledLongrunners = new List<LongRunnerLabeledProduct>();
            List<LongRunnerLabeledProduct> latestLabeledLongrunners = new List<LongRunnerLabeledProduct>();
            
            switch (db.Version)
            {
                case JTLVERSION.v14xx:
                    longrunners = (await JTLSQLAccess.CalcLongRunners(db, LabelDate, label.LongRunnerReviewPeriod)).Data;
                    latestLabeledLongrunners = (await JTLSQLAccess.GetLatestLongrunnerLabelsTilDate(db, LabelDate)).Data;
                    break;

                case JTLVERSION.v16xx:
                    longrunners = (await JTLSQLAccess16.CalcLongRunners(db, LabelDate, label.LongRunnerReviewPeriod)).Data;
                    latestLabeledLongrunners = (await JTLSQLAccess16.GetLatestLongrunnerLabelsTilDate(db, LabelDate)).Data;
                    break;
            }

            foreach (LongRunnerLabeledProduct lprod in longrunners)
            {
                LongRunnerLabeledProduct labeledProduct = new LongRunnerLabeledProduct(lprod);
                // The test is inclusive, so a quote of 0.4 against a threshold of 0.4 is labeled,
                // unlike the strict comparisons of the top-seller tiers.
                if (labeledProduct.TopsellerQuote >= label.LongRunnerThreshold)
                {
                    labeledProduct.Labeled = 1;
                    labeledProduct.Label = label.LongRunnerLabelName;
                    labeledLongrunners.Add(labeledProduct);
                }
                else
                {
                    if(label.CalcLoosersToo)
                    {
                        labeledProduct.Labeled = 0;
                        labeledProduct.Label = "";
                        labeledLongrunners.Add(labeledProduct);
                    }
                }
            }

            // Return Missing Products to Prevent them from wrongly being labeled
            foreach (LongRunnerLabeledProduct latest in latestLabeledLongrunners)
            {
                if (labeledLongrunners.Where(k => k.Key == latest.Key).Count() == 0)
                {
                    // This copies the earlier labeled row's figures, resets the label fields and
                    // dates it LabelDate, so it supersedes the earlier label as top sellers do.
                    LongRunnerLabeledProduct missedProduct = new LongRunnerLabeledProduct(latest);
                    missedProduct.Labeled = 0;
                    missedProduct.Label = "";
                    missedProduct.LabelDate = LabelDate;
                    labeledLongrunners.Add(missedProduct);
                }
            }

            return labeledLongrunners;
        }

        // Calculate sets of labels for a given time interval and a given step size
        public static async Task<List<LongRunnerLabeledProduct>> RecalcLongrunners(SQLConnectionModel db, DateTime LabelDateTo, DateTime LabelDateFrom, TimeSpan Steps, TopsellerLabel label)
        {
            // Same stepping, clamping and carry-over of the previous set as RecalcTopseller.
            // Filler rows are built from the previous step's row with the label cleared and the
            // date moved to the current step.
            List<LongRunnerLabeledProduct> labeledLongrunners = new List<LongRunnerLabeledProduct>();
            List<LongRunnerLabeledProduct> lastSet = new List<LongRunnerLabeledProduct>();
            List<LongRunnerLabeledProduct> latestSet = new List<LongRunnerLabeledProduct>();

            bool breakloop = false;
            while (!breakloop)
            {
                if (DateTime.Compare(LabelDateFrom, LabelDateTo) >= 0)
                {
                    breakloop = true;
                    LabelDateFrom = LabelDateTo;
                }

                lastSet = new List<LongRunnerLabeledProduct>(latestSet);
                latestSet = new List<LongRunnerLabeledProduct>(await CalcLongrunnerLabel(db, LabelDateFrom, label));

                foreach (LongRunnerLabeledProduct latest in lastSet)
                {
                    if (latestSet.Where(k => k.Key == latest.Key).Count() == 0)
                    {
                        LongRunnerLabeledProduct missedProduct = new LongRunnerLabeledProduct(latest);
                        missedProduct.Labeled = 0;
                        missedProduct.Label = "";
                        missedProduct.LabelDate = LabelDateFrom;
                        latestSet.Add(missedProduct);
                    }
                }

                labeledLongrunners.AddRange(latestSet);

                LabelDateFrom = LabelDateFrom.Add(Steps);
            }

            return labeledLongrunners;
        }

        // Import multiple labels at ones using ameise

        public static async Task<Info> ImportTopsellerLabels(List<TopsellerLabeledProduct> labeledProducts, string attributeName, AmeiseTemplate importTemplate, SQLConnectionModel sql)
        {
            // A null or empty list returns a failed Info and nothing is written or imported.
            if (labeledProducts == null || labeledProducts.Count == 0)
            {
                return new Info("Keine Topseller zum importieren gefunden", false);
            }

            // Collapses a stepped series to one row per product, the one with the latest
            // LabelDate. Example: rows for key 7 dated 1 and 10 March with Labeled 1 and 0 leave
            // only the 10 March row, so 0 is imported. On equal dates the stable sort keeps
            // whichever row came first in the list.
            List<TopsellerLabeledProduct> filteredProducts = labeledProducts
                .GroupBy(t => t.Key)
                .SelectMany(t => t
                                .OrderByDescending(d => d.LabelDate)
                                .Take(1)
                               )
                .ToList();

            List<JTLProductAttribute> labelAttributes = new List<JTLProductAttribute>();
            foreach (LabeledProduct product in filteredProducts)
            {                
                // Labeled becomes the checkbox value as text, so unlabeled rows are written with
                // value 0 rather than skipped.
                labelAttributes.Add(new JTLProductAttribute()
                {
                    ProductKey = product.Key,
                    SKU = product.SKU,
                    AttributeName = attributeName,
                    AttributeValue = product.Labeled.ToString(),
                    DataType = "Checkbox"
                });
            }
            return await ImportLabelAttributes(labelAttributes, importTemplate, sql);
        }

        /// <summary>
        /// Long-runner counterpart of ImportTopsellerLabels, with the same newest-per-product
        /// filter and the same attribute layout.
        /// </summary>
        public static async Task<Info> ImportLongrunnerLabels(List<LongRunnerLabeledProduct> labeledProducts, string attributeName, AmeiseTemplate importTemplate, SQLConnectionModel sql)
        {
            if (labeledProducts == null || labeledProducts.Count == 0)
            {
                return new Info("Keine Dauerbrenner zum importieren gefunden", false);
            }

            List<LongRunnerLabeledProduct> filteredProducts = labeledProducts
                .GroupBy(t => t.Key)
                .SelectMany(t => t
                                .OrderByDescending(d => d.LabelDate)
                                .Take(1)
                               )
                .ToList();
            
            List<JTLProductAttribute> labelAttributes = new List<JTLProductAttribute>();

            foreach (LabeledProduct product in filteredProducts)
            {
                labelAttributes.Add(new JTLProductAttribute()
                {
                    ProductKey = product.Key,
                    SKU = product.SKU,
                    AttributeName = attributeName,
                    AttributeValue = product.Labeled.ToString(),
                    DataType = "Checkbox"
                });
            }

           return await ImportLabelAttributes(labelAttributes, importTemplate, sql);
        }

        /// <summary>
        /// Writes the attributes to a semicolon-separated CSV file in the temp import folder, named
        /// after the current Unix time in milliseconds. It then runs the Ameise import with the
        /// given template on that file and returns the Info the import reports.
        /// </summary>
        private static async Task<Info> ImportLabelAttributes(List<JTLProductAttribute> labels, AmeiseTemplate template, SQLConnectionModel sql)
        {
            var now = DateTimeOffset.UtcNow;
            long ms = now.ToUnixTimeMilliseconds();
            string path = string.Format("{0}\\{1}.csv", APPPATH.GetTempImportPath(), ms);
            CSVHandler.WriteDataCSV(path, labels, false, ';', null);

            return await AmeiseConnector.Import(template, sql, path);
        }    
    }
}
