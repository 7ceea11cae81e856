/*
 * Holds the topseller label configuration and the result rows of topseller and long-runner
 * labeling. TopsellerLabel keeps three volume tiers and three revenue tiers as separate fields
 * together with their scores. RecalcThresholds rescales those tiers from a new set of
 * TopsellerInitialValues and then adopts those values as its baseline. The labeled-product classes
 * share a base with key, SKU, title, label date and label text. Each subclass adds score or
 * long-runner figures. JTLCompany and JTLPlatform are key and name pairs.
 */
using Dapper;
using System;
using System.Data.SqlClient;
using System.Runtime.Remoting.Activation;

namespace QualeBex.Core
{
    public class JTLCompany
    {
        public Int32 Key { get; set; }
        public string Name { get; set; }
    }

    public class JTLPlatform
    {
        public Int32 Key { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// Flat form of one label configuration with numbered threshold and score fields.
    /// kConnectionType and kConnection are stored and copied but used nowhere in this class.
    /// </summary>
    public class TopsellerLabel
    {
        public int LabelKey { get; set; }
        public int kConnectionType { get; set; }
        public int kConnection { get; set; }
        public string LabelName { get; set; }
        public Double TargetScore { get; set; }
        public Double MaxScore { get; set; }
        public int ReviewPeriod { get; set; }
        public Double InitVolumeSum { get; set; }
        public Double InitRevenueSum { get; set; }
        public int InitProductCount { get; set; }
        public Boolean UseRelativeThresholds { get; set; }
        /// <summary>
        /// String copy of UseRelativeThresholds. The two are set together only in the constructors;
        /// changing one later does not update the other.
        /// </summary>
        public String cUseRelativeThresholds { get; set; }
        public Double VolumeThreshold1 { get; set; }
        public Double VolumeThreshold2 { get; set; }
        public Double VolumeThreshold3 { get; set; }
        public Double VolumeThresholdScore1 { get; set; }
        public Double VolumeThresholdScore2 { get; set; }
        public Double VolumeThresholdScore3 { get; set; }
        public Double RevenueThreshold1 { get; set; }
        public Double RevenueThreshold2 { get; set; }
        public Double RevenueThreshold3 { get; set; }
        public Double RevenueThresholdScore1 { get; set; }
        public Double RevenueThresholdScore2 { get; set; }
        public Double RevenueThresholdScore3 { get; set; }
        public int LongRunnerReviewPeriod { get; set; }
        public Double LongRunnerThreshold { get; set; }
        public string LongRunnerLabelName { get; set; }
        public Boolean CalcLoosersToo { get; set; }
        /// <summary>
        /// String copy of CalcLoosersToo, kept in step only by the constructors.
        /// </summary>
        public String cCalcLoosersToo { get; set; }

        /// <summary>
        /// Defaults: 60000 volume over 5000 products, a 28-period review, and long runners at
        /// threshold 50 over 6 periods. These defaults are separate from those in
        /// TopsellerThresholds. InitRevenueSum is not set and stays 0.
        /// </summary>
        public TopsellerLabel()
        {
            VolumeThreshold1 = 0.3;
            VolumeThreshold2 = 0.14;
            VolumeThreshold3 = 0.1;
            VolumeThresholdScore1 = 4;
            VolumeThresholdScore2 = 3;
            VolumeThresholdScore3 = 1;
            RevenueThreshold1 = 0.5;
            RevenueThreshold2 = 0.2;
            RevenueThreshold3 = 0.1;
            RevenueThresholdScore1 = 7;
            RevenueThresholdScore2 = 4;
            RevenueThresholdScore3 = 2;
            TargetScore = 3;
            // 11 equals the sum of the two first-tier scores, 7 and 4.
            MaxScore = 11;
            InitVolumeSum = 60000;
            InitProductCount = 5000;
            UseRelativeThresholds = true;
            cUseRelativeThresholds = "true";
            ReviewPeriod = 28;
            LabelName = "Top Seller";
            LongRunnerThreshold = 50;
            LongRunnerReviewPeriod = 6;
            LongRunnerLabelName = "Dauerbrenner";
            CalcLoosersToo = false;
            cCalcLoosersToo = "false";
        }

        /// <summary>
        /// Copies all 29 properties. All are value types or strings, so the copy is fully
        /// independent of the source; copy must not be null.
        /// </summary>
        public TopsellerLabel(TopsellerLabel copy)
        {
            LabelKey = copy.LabelKey;
            kConnectionType = copy.kConnectionType;
            kConnection = copy.kConnection;
            VolumeThreshold1 = copy.VolumeThreshold1;
            VolumeThreshold2 = copy.VolumeThreshold2;
            VolumeThreshold3 = copy.VolumeThreshold3;
            VolumeThresholdScore1 = copy.VolumeThresholdScore1;
            VolumeThresholdScore2 = copy.VolumeThresholdScore2;
            VolumeThresholdScore3 = copy.VolumeThresholdScore3;
            RevenueThreshold1 = copy.RevenueThreshold1;
            RevenueThreshold2 = copy.RevenueThreshold2;
            RevenueThreshold3 = copy.RevenueThreshold3;
            RevenueThresholdScore1 = copy.RevenueThresholdScore1;
            RevenueThresholdScore2 = copy.RevenueThresholdScore2;
            RevenueThresholdScore3 = copy.RevenueThresholdScore3;
            TargetScore = copy.TargetScore;
            MaxScore = copy.MaxScore;
            InitVolumeSum = copy.InitVolumeSum;
            InitRevenueSum = copy.InitRevenueSum;
            InitProductCount = copy.InitProductCount;
            UseRelativeThresholds = copy.UseRelativeThresholds;
            cUseRelativeThresholds = copy.cUseRelativeThresholds;
            ReviewPeriod = copy.ReviewPeriod;
            LabelName = copy.LabelName;
            LongRunnerThreshold = copy.LongRunnerThreshold;
            LongRunnerReviewPeriod = copy.LongRunnerReviewPeriod;
            LongRunnerLabelName = copy.LongRunnerLabelName;
            CalcLoosersToo = copy.CalcLoosersToo;
            cCalcLoosersToo = copy.cCalcLoosersToo;
        }

        /// <summary>
        /// Volume and revenue tiers are both scaled by the same factor, InitProductCount /
        /// initials.InitProductCount, because the volume sums cancel out. Example: the defaults
        /// with initials of 80000 over 4000 give a factor of 1.25, so VolumeThreshold1 goes from
        /// 0.3 to 0.375.
        /// </summary>
        public void RecalcThresholds(TopsellerInitialValues initials)
        {
            Double oldAvgVolume = InitVolumeSum / InitProductCount;
            // A zero product count or volume sum in initials makes the results infinity or NaN,
            // not an exception.
            Double newAvgVolume = initials.InitVolumeSum / initials.InitProductCount;

            VolumeThreshold1 = (VolumeThreshold1 * InitVolumeSum / 100) / oldAvgVolume * newAvgVolume * 100 / initials.InitVolumeSum;
            VolumeThreshold2 = (VolumeThreshold2 * InitVolumeSum / 100) / oldAvgVolume * newAvgVolume * 100 / initials.InitVolumeSum;
            VolumeThreshold3 = (VolumeThreshold3 * InitVolumeSum / 100) / oldAvgVolume * newAvgVolume * 100 / initials.InitVolumeSum;

            RevenueThreshold1 = (RevenueThreshold1 * InitVolumeSum / 100) / oldAvgVolume * newAvgVolume * 100 / initials.InitVolumeSum;
            RevenueThreshold2 = (RevenueThreshold2 * InitVolumeSum / 100) / oldAvgVolume * newAvgVolume * 100 / initials.InitVolumeSum;
            RevenueThreshold3 = (RevenueThreshold3 * InitVolumeSum / 100) / oldAvgVolume * newAvgVolume * 100 / initials.InitVolumeSum;

            // Adopting the new baseline here makes a second call with the same initials a no-op
            // (factor 1). Moving these lines above the formulas would break that, and
            // InitRevenueSum is never updated.
            InitVolumeSum = initials.InitVolumeSum;
            InitProductCount = initials.InitProductCount;
        }
    }

    /// <summary>
    /// Baseline sums and product count passed to RecalcThresholds.
    /// </summary>
    public class TopsellerInitialValues
    {
        public Double InitRevenueSum { get; set; }
        public Int32 InitProductCount { get; set; }
        public Double InitVolumeSum { get; set; }
    }

    /// <summary>
    /// Shared base for labeled-product rows. Labeled is an Int32 flag and Label holds the label
    /// text.
    /// </summary>
    public class LabeledProduct
    {
        public int Key { get; set; }
        public string SKU { get; set; }
        public string ProductTitle { get; set; }
        public DateTime LabelDate { get; set; }
        public Int32 Labeled { get; set; }
        public string Label { get; set; }
    }

    /// <summary>
    /// Adds the total score and its maximum, plus the revenue and volume sum, share and score for
    /// each dimension, and the average and standard price.
    /// </summary>
    public class TopsellerLabeledProduct : LabeledProduct
    {
        public Double Score { get; set; }
        public Double MaxScore { get; set; }
        public Double RevenueSum { get; set; }
        public Double RevenueShare { get; set; }
        public Double RevenueScore { get; set; }
        public Double VolumeSum { get; set; }
        public Double VolumeShare { get; set; }
        public Double VolumeScore { get; set; }
        public Double AvgPrice { get; set; }
        public Double StdPrice { get; set; }
    }

    /// <summary>
    /// Adds how often and how recently a product carried the topseller label over a review period.
    /// </summary>
    public class LongRunnerLabeledProduct : LabeledProduct
    {
        public DateTime LastTopsellerLabelDate { get; set; }
        public Double TopsellerQuote { get; set; }
        public Int32 DaysLabeledAsTopseller { get; set; }
        public Int32 ReviewPeriod { get; set; }

        public LongRunnerLabeledProduct()
        {

        }

        /// <summary>
        /// Copies all four own fields and all six inherited fields, so the new row is independent;
        /// copy must not be null.
        /// </summary>
        public LongRunnerLabeledProduct(LongRunnerLabeledProduct copy)
        {
            Key = copy.Key;
            SKU = copy.SKU;
            ProductTitle = copy.ProductTitle;
            LabelDate = copy.LabelDate;
            Label = copy.Label;
            Labeled = copy.Labeled;
            LastTopsellerLabelDate = copy.LastTopsellerLabelDate;
            DaysLabeledAsTopseller = copy.DaysLabeledAsTopseller;
            ReviewPeriod = copy.ReviewPeriod;
            TopsellerQuote = copy.TopsellerQuote;
        }
    }

}
