/*
 * Defines product labels and the tiers of thresholds that award scores to products.
 * TopsellerThresholds starts with three revenue tiers and three volume tiers, each listed from the
 * highest threshold to the lowest, and RecalcThresholds rescales every tier for a new product
 * population. A label definition ties a ProductLabel to either topseller or long-runner
 * thresholds. LabeledProduct<T> attaches a label, a score and a payload of any type to a product
 * key.
 */
using System;
using System.Collections.Generic;

namespace QualeBex.Core
{
    public class ProductLabel
    {
        public int LabelKey { get; set; }
        public string LabelName { get; set; }
        public float TargetScore { get; set; }
        public int ReviewPeriod { get; set; }
        public ProductLabelType LabelType { get; set; }
    }

    public abstract class LabelDefinition
    {
        public ProductLabel Label { get; set; }
    }

    public class TopsellerDefinition : LabelDefinition
    {
        public TopsellerThresholds Thresholds { get; set; }
    }

    public class LongRunnerDefinition : LabelDefinition
    {
        public LongRunnerThresholds Thresholds { get; set; }
    }

    /// <summary>
    /// Generic holder for a labeled product whose extra data has type T. It shares its name with
    /// the non-generic LabeledProduct, which is legal because the two differ in type-parameter
    /// count.
    /// </summary>
    public class LabeledProduct<T>
    {
        public int Key { get; set; }
        public DateTime LabelDate { get; set; }
        public float Score { get; set; }
        public ProductLabel Label { get; set; }
        public T Information { get; set; }

        public LabeledProduct()
        {
            // Each new instance is stamped with the local creation time, so a label date is never
            // left at DateTime.MinValue.
            LabelDate = DateTime.Now;
        }
    }

    public class ProductLabelThreshold
    {
        public int MyProperty { get; set; }
        public float Threshold { get; set; }
        public float Score { get; set; }
    }

    public class TopsellerThresholds
    {
        public int kTopsellerThreshold { get; set; }
        public List<ProductLabelThreshold> VolumeThresholds { get; set; }
        public List<ProductLabelThreshold> RevenueThresholds { get; set; }
        public float InitVolumeSum { get; set; }
        /// <summary>
        /// The constructor does not set this value, so it stays 0, and RecalcThresholds never reads
        /// it.
        /// </summary>
        public float InitRevenueSum { get; set; }
        public int InitProductCount { get; set; }
        /// <summary>
        /// Set to true by the constructor. RecalcThresholds does not read it and rescales whatever
        /// its value.
        /// </summary>
        public bool UseRelativeThresholds { get; set; }

        /// <summary>
        /// Defaults: 90000 volume over 8500 products. Revenue tiers 0.5, 0.2 and 0.1 score 7, 4 and
        /// 2. Volume tiers 0.3, 0.14 and 0.05 score 4, 3 and 1.
        /// </summary>
        public TopsellerThresholds()
        {
            InitVolumeSum = 90000;
            InitProductCount = 8500;
            UseRelativeThresholds = true;
            RevenueThresholds = new List<ProductLabelThreshold>
            {
                new ProductLabelThreshold{Threshold = 0.5f, Score =7},
                new ProductLabelThreshold{Threshold = 0.2f, Score =4},
                new ProductLabelThreshold{Threshold = 0.1f, Score =2}
            };

            VolumeThresholds = new List<ProductLabelThreshold>
            {
                new ProductLabelThreshold{Threshold = 0.3f, Score =4},
                new ProductLabelThreshold{Threshold = 0.14f, Score =3},
                new ProductLabelThreshold{Threshold = 0.05f, Score =1}
            };
        }

        /// <summary>
        /// Both loops reduce to Threshold * InitProductCount / productCount. Example with the
        /// defaults and productCount 10000: volume 0.3 becomes 0.3 * 8500 / 10000 = 0.255, and
        /// revenue 0.5 becomes 0.425. The sums cancel out, but a zero sum or count yields infinity
        /// or NaN rather than an exception, because the math is float.
        /// </summary>
        public void RecalcThresholds(float volumeSum, float revenueSum, int productCount)
        {
            float initAvgVolume = InitVolumeSum / InitProductCount;
            float nowAvgVolume = volumeSum / productCount;
            float nowAvgRevenue = revenueSum / productCount;

            int i = 0;
            // Thresholds are overwritten in place, and the Init fields are not updated, so calling
            // this twice with the same arguments applies the factor twice.
            foreach (ProductLabelThreshold volThreshold in VolumeThresholds)
            {
                float initThreshold = (volThreshold.Threshold * InitVolumeSum / 100) / initAvgVolume * nowAvgVolume;
                VolumeThresholds[i].Threshold = initThreshold * 100 / volumeSum;
                i++;
            }

            i = 0;
            foreach (ProductLabelThreshold revThreshold in RevenueThresholds)
            {
                float initThreshold = revThreshold.Threshold * InitProductCount / 100 * nowAvgRevenue;
                RevenueThresholds[i].Threshold = initThreshold * 100 / revenueSum;
                i++;
            }
        }

    }
    public class LongRunnerThresholds
    {
        public List<ProductLabelThreshold> Thresholds { get; set; }
    }
}
