/*
 * Models which paid features are enabled, with credit counters and reset state at the top and six
 * feature groups below. Each group is an ECCoreFunction subclass that owns further ECCoreFunction
 * sub-features, so the tree is two levels deep and every node has its own Active, Demo and
 * DemoStartDate. DeepCopy and CreateDeepCopy both build independent trees, by hand and by cloning
 * respectively. IsDemoOutdated and Reset walk the tree by reflection, matching groups by class
 * name and sub-features by exact type. DBFunction stores the whole tree as JSON text.
 */
using Google.Cloud.Firestore;
using System;

namespace QualeBex.Core
{
    /// <summary>
    /// Root of the settings tree. Only the five scalar members carry FirestoreProperty, so
    /// Firestore's attribute mapping leaves the six groups out. Newtonsoft serialization, as used
    /// by DBFunction, writes every public property and so keeps them.
    /// </summary>
    [Serializable]
    [FirestoreData]
    public class ECSetting : IPrototype<ECSetting>
    {
        [FirestoreProperty]
        public long Credits { get; set; }
        [FirestoreProperty]
        public long CreditsLeft { get; set; }
        [FirestoreProperty]
        public bool ForceReset { get; set; }
        [FirestoreProperty]
        public string ResetCode { get; set; }
        [FirestoreProperty]
        public DateTimeOffset LastResetDate { get; set; }
        public PotentialAnalysisCoreFunction PotentialAnalysis { get; set; }
        public CustomSQLExporterCoreFunction CustomSQLExporter { get; set; }
        public RevenueStatisticsCoreFunction RevenueStatistics { get; set; }
        public ProductStatisticsCoreFunction ProductStatistics { get; set; }
        public CustomerStatisticsCoreFunction CustomerStatistics { get; set; }
        public ProductLabelManagerCoreFunction ProductLabelManager { get; set; }

        /// <summary>
        /// Every group is created here, and each group constructor creates its sub-features. A new
        /// instance therefore has no null nodes for the copy and reflection methods to trip on.
        /// </summary>
        public ECSetting()
        {
            PotentialAnalysis = new PotentialAnalysisCoreFunction();
            CustomSQLExporter = new CustomSQLExporterCoreFunction();
            RevenueStatistics = new RevenueStatisticsCoreFunction();
            ProductStatistics = new ProductStatisticsCoreFunction();
            CustomerStatistics = new CustomerStatisticsCoreFunction();
            ProductLabelManager = new ProductLabelManagerCoreFunction();
        }

        /// <summary>
        /// Builds the copy by listing every node and field explicitly. For each function only Name,
        /// Cost, Active and DemoStartDate are copied. Demo keeps the constructor default of false
        /// in the result, unlike CreateDeepCopy, which clones every field. A null group or
        /// sub-feature in the source throws NullReferenceException here.
        /// </summary>
        public ECSetting DeepCopy()
        {
            // The object initializer runs after each group's constructor. A sub-feature left out
            // below therefore keeps the fresh instance that constructor made instead of the
            // source's values. A new sub-feature property must be listed here as well as in the
            // group's CreateDeepCopy.
            return new ECSetting
            {
                Credits = Credits,
                CreditsLeft = CreditsLeft,
                ForceReset = ForceReset,
                ResetCode = ResetCode,
                LastResetDate = LastResetDate,
                PotentialAnalysis = new PotentialAnalysisCoreFunction
                {
                    Name = PotentialAnalysis.Name,
                    Cost = PotentialAnalysis.Cost,
                    Active = PotentialAnalysis.Active,
                    DemoStartDate = PotentialAnalysis.DemoStartDate,

                    Export = new ECCoreFunction
                    {
                        Name = PotentialAnalysis.Export.Name,
                        Cost = PotentialAnalysis.Export.Cost,
                        Active = PotentialAnalysis.Export.Active,
                        DemoStartDate = PotentialAnalysis.Export.DemoStartDate,
                    },

                    ProductHistory = new ECCoreFunction
                    {
                        Name = PotentialAnalysis.ProductHistory.Name,
                        Cost = PotentialAnalysis.ProductHistory.Cost,
                        Active = PotentialAnalysis.ProductHistory.Active,
                        DemoStartDate = PotentialAnalysis.ProductHistory.DemoStartDate,
                    },

                    AdditionalFactors = new ECCoreFunction
                    {
                        Name = PotentialAnalysis.AdditionalFactors.Name,
                        Cost = PotentialAnalysis.AdditionalFactors.Cost,
                        Active = PotentialAnalysis.AdditionalFactors.Active,
                        DemoStartDate = PotentialAnalysis.AdditionalFactors.DemoStartDate,
                    },

                    AttributeFilters = new ECCoreFunction
                    {
                        Name = PotentialAnalysis.AttributeFilters.Name,
                        Cost = PotentialAnalysis.AttributeFilters.Cost,
                        Active = PotentialAnalysis.AttributeFilters.Active,
                        DemoStartDate = PotentialAnalysis.AttributeFilters.DemoStartDate,
                    },

                    TopMarks = new ECCoreFunction
                    {
                        Name = PotentialAnalysis.TopMarks.Name,
                        Cost = PotentialAnalysis.TopMarks.Cost,
                        Active = PotentialAnalysis.TopMarks.Active,
                        DemoStartDate = PotentialAnalysis.TopMarks.DemoStartDate,
                    },

                    FooterGroups = new ECCoreFunction
                    {
                        Name = PotentialAnalysis.FooterGroups.Name,
                        Cost = PotentialAnalysis.FooterGroups.Cost,
                        Active = PotentialAnalysis.FooterGroups.Active,
                        DemoStartDate = PotentialAnalysis.FooterGroups.DemoStartDate,
                    },

                    VisibilityFilters = new ECCoreFunction
                    {
                        Name = PotentialAnalysis.VisibilityFilters.Name,
                        Cost = PotentialAnalysis.VisibilityFilters.Cost,
                        Active = PotentialAnalysis.VisibilityFilters.Active,
                        DemoStartDate = PotentialAnalysis.VisibilityFilters.DemoStartDate,
                    },

                    DefaultFilters = new ECCoreFunction
                    {
                        Name = PotentialAnalysis.DefaultFilters.Name,
                        Cost = PotentialAnalysis.DefaultFilters.Cost,
                        Active = PotentialAnalysis.DefaultFilters.Active,
                        DemoStartDate = PotentialAnalysis.DefaultFilters.DemoStartDate,
                    },

                    LastOrderDate = new ECCoreFunction
                    {
                        Name = PotentialAnalysis.LastOrderDate.Name,
                        Cost = PotentialAnalysis.LastOrderDate.Cost,
                        Active = PotentialAnalysis.LastOrderDate.Active,
                        DemoStartDate = PotentialAnalysis.LastOrderDate.DemoStartDate,
                    },
                },

                CustomSQLExporter = new CustomSQLExporterCoreFunction()
                {
                    Name = CustomSQLExporter.Name,
                    Cost = CustomSQLExporter.Cost,
                    Active = CustomSQLExporter.Active,
                    DemoStartDate = CustomSQLExporter.DemoStartDate,

                    Export = new ECCoreFunction
                    {
                        Name = CustomSQLExporter.Export.Name,
                        Cost = CustomSQLExporter.Export.Cost,
                        Active = CustomSQLExporter.Export.Active,
                        DemoStartDate = CustomSQLExporter.Export.DemoStartDate,
                    },

                    Filter = new ECCoreFunction
                    {
                        Name = CustomSQLExporter.Filter.Name,
                        Cost = CustomSQLExporter.Filter.Cost,
                        Active = CustomSQLExporter.Filter.Active,
                        DemoStartDate = CustomSQLExporter.Filter.DemoStartDate,
                    },
                },

                RevenueStatistics = new RevenueStatisticsCoreFunction()
                {
                    Name = RevenueStatistics.Name,
                    Cost = RevenueStatistics.Cost,
                    Active = RevenueStatistics.Active,
                    DemoStartDate = RevenueStatistics.DemoStartDate,

                    Filter = new ECCoreFunction
                    {
                        Name = RevenueStatistics.Filter.Name,
                        Cost = RevenueStatistics.Filter.Cost,
                        Active = RevenueStatistics.Filter.Active,
                        DemoStartDate = RevenueStatistics.Filter.DemoStartDate,
                    },

                    Distribution = new ECCoreFunction
                    {
                        Name = RevenueStatistics.Distribution.Name,
                        Cost = RevenueStatistics.Distribution.Cost,
                        Active = RevenueStatistics.Distribution.Active,
                        DemoStartDate = RevenueStatistics.Distribution.DemoStartDate,
                    },
                },

                ProductStatistics = new ProductStatisticsCoreFunction()
                {
                    Name = ProductStatistics.Name,
                    Cost = ProductStatistics.Cost,
                    Active = ProductStatistics.Active,
                    DemoStartDate = ProductStatistics.DemoStartDate,

                    Export = new ECCoreFunction
                    {
                        Name = ProductStatistics.Export.Name,
                        Cost = ProductStatistics.Export.Cost,
                        Active = ProductStatistics.Export.Active,
                        DemoStartDate = ProductStatistics.Export.DemoStartDate,
                    },

                    ABCAnalysis = new ECCoreFunction
                    {
                        Name = ProductStatistics.ABCAnalysis.Name,
                        Cost = ProductStatistics.ABCAnalysis.Cost,
                        Active = ProductStatistics.ABCAnalysis.Active,
                        DemoStartDate = ProductStatistics.ABCAnalysis.DemoStartDate,
                    },

                    VariationGroups = new ECCoreFunction
                    {
                        Name = ProductStatistics.VariationGroups.Name,
                        Cost = ProductStatistics.VariationGroups.Cost,
                        Active = ProductStatistics.VariationGroups.Active,
                        DemoStartDate = ProductStatistics.VariationGroups.DemoStartDate,
                    },

                    StockHistory = new ECCoreFunction
                    {
                        Name = ProductStatistics.StockHistory.Name,
                        Cost = ProductStatistics.StockHistory.Cost,
                        Active = ProductStatistics.StockHistory.Active,
                        DemoStartDate = ProductStatistics.StockHistory.DemoStartDate,
                    },
                },

                CustomerStatistics = new CustomerStatisticsCoreFunction()
                {
                    Name = CustomerStatistics.Name,
                    Cost = CustomerStatistics.Cost,
                    Active = CustomerStatistics.Active,
                    DemoStartDate = CustomerStatistics.DemoStartDate,

                    Export = new ECCoreFunction
                    {
                        Name = CustomerStatistics.Export.Name,
                        Cost = CustomerStatistics.Export.Cost,
                        Active = CustomerStatistics.Export.Active,
                        DemoStartDate = CustomerStatistics.Export.DemoStartDate,
                    },

                    HealthStatus = new ECCoreFunction
                    {
                        Name = CustomerStatistics.HealthStatus.Name,
                        Cost = CustomerStatistics.HealthStatus.Cost,
                        Active = CustomerStatistics.HealthStatus.Active,
                        DemoStartDate = CustomerStatistics.HealthStatus.DemoStartDate,
                    },

                    ABCAnalysis = new ECCoreFunction
                    {
                        Name = CustomerStatistics.ABCAnalysis.Name,
                        Cost = CustomerStatistics.ABCAnalysis.Cost,
                        Active = CustomerStatistics.ABCAnalysis.Active,
                        DemoStartDate = CustomerStatistics.ABCAnalysis.DemoStartDate,
                    },
                },

                ProductLabelManager = new ProductLabelManagerCoreFunction()
                {
                    Name = ProductLabelManager.Name,
                    Cost = ProductLabelManager.Cost,
                    Active = ProductLabelManager.Active,
                    DemoStartDate = ProductLabelManager.DemoStartDate,

                    Export = new ECCoreFunction
                    {
                        Name = ProductLabelManager.Export.Name,
                        Cost = ProductLabelManager.Export.Cost,
                        Active = ProductLabelManager.Export.Active,
                        DemoStartDate = ProductLabelManager.Export.DemoStartDate,
                    },

                    Import = new ECCoreFunction
                    {
                        Name = ProductLabelManager.Import.Name,
                        Cost = ProductLabelManager.Import.Cost,
                        Active = ProductLabelManager.Import.Active,
                        DemoStartDate = ProductLabelManager.Import.DemoStartDate,
                    },

                    TopsellerLabel = new ECCoreFunction
                    {
                        Name = ProductLabelManager.TopsellerLabel.Name,
                        Cost = ProductLabelManager.TopsellerLabel.Cost,
                        Active = ProductLabelManager.TopsellerLabel.Active,
                        DemoStartDate = ProductLabelManager.TopsellerLabel.DemoStartDate,
                    },

                    LongrunnerLabel = new ECCoreFunction
                    {
                        Name = ProductLabelManager.LongrunnerLabel.Name,
                        Cost = ProductLabelManager.LongrunnerLabel.Cost,
                        Active = ProductLabelManager.LongrunnerLabel.Active,
                        DemoStartDate = ProductLabelManager.LongrunnerLabel.DemoStartDate,
                    },
                },
            };
        }

        /// <summary>
        /// Ends every demo older than 14 whole days by clearing both Demo and Active on that node.
        /// It covers all six groups and all of their sub-features, and returns true if at least one
        /// node changed in this call.
        /// </summary>
        public bool IsDemoOutdated()
        {
            var change = false;

            // PotentialAnalysis is tested here and again by the loop below. Once this step clears
            // its Demo flag, the second test sees Demo false and changes nothing more.
            if (PotentialAnalysis.Demo && IsOutdated(PotentialAnalysis.DemoStartDate))
            {
                PotentialAnalysis.Demo = false;
                PotentialAnalysis.Active = false;
                change = true;
            }

            // Groups are picked by the simple type name in the case labels. A renamed group class,
            // or a new one not added to these labels, is skipped without error.
            foreach (var property in GetType().GetProperties())
            {
                switch (property.PropertyType.Name)
                {
                    case "PotentialAnalysisCoreFunction":
                    case "CustomSQLExporterCoreFunction":
                    case "RevenueStatisticsCoreFunction":
                    case "ProductStatisticsCoreFunction":
                    case "CustomerStatisticsCoreFunction":
                    case "ProductLabelManagerCoreFunction":
                        // The groups are classes, so this is the instance the property holds, and
                        // changes made through it apply in place.
                        var reflectionObject = property.GetValue(this);

                        // There is no null check at the group level, so a null group throws here.
                        // This step expires the group's own demo before its sub-features are
                        // checked.
                        if (((ECCoreFunction)reflectionObject).Demo && IsOutdated(((ECCoreFunction)reflectionObject).DemoStartDate))
                        {
                            ((ECCoreFunction)reflectionObject).Demo = false;
                            ((ECCoreFunction)reflectionObject).Active = false;
                            change = true;
                        }

                        // GetProperties also returns inherited members such as Name and Demo. The
                        // exact-type test below keeps only properties declared as ECCoreFunction,
                        // so a property typed as a subclass would not be visited.
                        foreach (var insideProperty in property.PropertyType.GetProperties())
                        {
                            if (insideProperty.PropertyType == typeof(ECCoreFunction))
                            {
                                var coreFunction = ((ECCoreFunction)insideProperty.GetValue(reflectionObject));

                                // A null sub-feature is skipped here, whereas Reset has no such
                                // check.
                                if (coreFunction != null && coreFunction.Demo && IsOutdated(coreFunction.DemoStartDate))
                                {
                                    coreFunction.Demo = false;
                                    coreFunction.Active = false;
                                    change = true;

                                    insideProperty.SetValue(reflectionObject, coreFunction);
                                }
                            }
                        }

                        // The group was changed through the reference GetValue returned, so this
                        // stores the same reference back.
                        property.SetValue(this, reflectionObject);
                        break;
                }

            }
            return change;
        }

        /// <summary>
        /// TimeSpan.Days counts whole days, truncated toward zero. For example, 13 days 23 hours
        /// gives 13, which is not outdated, while 14 days 1 hour gives 14, which is. A start date
        /// in the future gives a negative count and is never outdated.
        /// </summary>
        private bool IsOutdated(DateTimeOffset date)
        {
            if ((DateTimeOffset.Now - date).Days >= 14)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Deep copy by cloning: each level clones itself and then replaces its child references
        /// with clones. The result shares no mutable node with the source, and unlike DeepCopy it
        /// keeps every Demo flag.
        /// </summary>
        public ECSetting CreateDeepCopy()
        {
            // MemberwiseClone copies the credits, flags and date by value and shares the strings,
            // which are immutable. Only the six group references need replacing.
            var copy = (ECSetting)this.MemberwiseClone();
            // Each group's typed CreateDeepCopy is called through its declared type, so the hiding
            // version that also clones sub-features runs, not the shallow base one.
            copy.PotentialAnalysis = this.PotentialAnalysis.CreateDeepCopy();
            copy.CustomSQLExporter = this.CustomSQLExporter.CreateDeepCopy();
            copy.RevenueStatistics = this.RevenueStatistics.CreateDeepCopy();
            copy.ProductStatistics = this.ProductStatistics.CreateDeepCopy();
            copy.CustomerStatistics = this.CustomerStatistics.CreateDeepCopy();
            copy.ProductLabelManager = this.ProductLabelManager.CreateDeepCopy();

            return copy;
        }

        /// <summary>
        /// Stores the new reset code, then turns off every group and sub-feature that is not a
        /// demo. Running demos keep their Active state. Credits, CreditsLeft, ForceReset and
        /// LastResetDate are left unchanged.
        /// </summary>
        public void Reset(string resetCode)
        {
            ResetCode = resetCode;

            foreach (var property in GetType().GetProperties())
            {
                switch (property.PropertyType.Name)
                {
                    case "PotentialAnalysisCoreFunction":
                    case "CustomSQLExporterCoreFunction":
                    case "RevenueStatisticsCoreFunction":
                    case "ProductStatisticsCoreFunction":
                    case "CustomerStatisticsCoreFunction":
                    case "ProductLabelManagerCoreFunction":
                        var reflectionObject = property.GetValue(this);

                        // A node with Demo set keeps Active exactly as it was, whether true or
                        // false.
                        if (!((ECCoreFunction)reflectionObject).Demo)
                        {
                            ((ECCoreFunction)reflectionObject).Active = false;
                        }

                        foreach (var insideProperty in property.PropertyType.GetProperties())
                        {
                            if (insideProperty.PropertyType == typeof(ECCoreFunction))
                            {
                                var coreFunction = ((ECCoreFunction)insideProperty.GetValue(reflectionObject));

                                // There is no null check here, so a null sub-feature throws
                                // NullReferenceException and leaves the remaining nodes of the
                                // reset unvisited.
                                if (!coreFunction.Demo)
                                {
                                    coreFunction.Active = false;
                                }

                                insideProperty.SetValue(reflectionObject, coreFunction);
                                // Runs once per sub-feature and writes back the same group
                                // reference each time. The changes are already in place.
                                property.SetValue(this, reflectionObject);
                            }
                        }
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Feature group with nine sub-features. Like every group, it is itself an ECCoreFunction, so
    /// it has its own Active and demo state alongside its children's.
    /// </summary>
    public class PotentialAnalysisCoreFunction : ECCoreFunction
    {
        public ECCoreFunction Export { get; set; }
        public ECCoreFunction ProductHistory { get; set; }
        public ECCoreFunction AdditionalFactors { get; set; }
        public ECCoreFunction AttributeFilters { get; set; }
        public ECCoreFunction TopMarks { get; set; }
        public ECCoreFunction FooterGroups { get; set; }
        public ECCoreFunction VisibilityFilters { get; set; }
        public ECCoreFunction DefaultFilters { get; set; }
        public ECCoreFunction LastOrderDate { get; set; }

        /// <summary>
        /// Only the group receives a display name; the sub-features' Name stays null unless set
        /// later.
        /// </summary>
        public PotentialAnalysisCoreFunction()
        {
            Active = false;
            Demo = false;
            Export = new ECCoreFunction();
            ProductHistory = new ECCoreFunction();
            AdditionalFactors = new ECCoreFunction();
            AttributeFilters = new ECCoreFunction();
            TopMarks = new ECCoreFunction();
            FooterGroups = new ECCoreFunction();
            VisibilityFilters = new ECCoreFunction();
            DefaultFilters = new ECCoreFunction();
            LastOrderDate = new ECCoreFunction();
            Name = "Potentialanalyse";
        }

        /// <summary>
        /// Hides the base method with new rather than overriding it. A call through an
        /// ECCoreFunction-typed reference gets the base shallow clone, whose sub-features would
        /// still be shared with the source.
        /// </summary>
        public new PotentialAnalysisCoreFunction CreateDeepCopy()
        {
            // MemberwiseClone keeps the runtime type, so this cast succeeds. Sub-feature
            // references are then swapped for clones.
            var copy = (PotentialAnalysisCoreFunction)base.MemberwiseClone();
            copy.Export = this.Export.CreateDeepCopy();
            copy.ProductHistory = this.ProductHistory.CreateDeepCopy();
            copy.AdditionalFactors = this.AdditionalFactors.CreateDeepCopy();
            copy.AttributeFilters = this.AttributeFilters.CreateDeepCopy();
            copy.TopMarks = this.TopMarks.CreateDeepCopy();
            copy.FooterGroups = this.FooterGroups.CreateDeepCopy();
            copy.VisibilityFilters = this.VisibilityFilters.CreateDeepCopy();
            copy.DefaultFilters = this.DefaultFilters.CreateDeepCopy();
            copy.LastOrderDate = this.LastOrderDate.CreateDeepCopy();

            return copy;
        }
    }

    /// <summary>
    /// Feature group with two sub-features, Export and Filter.
    /// </summary>
    public class CustomSQLExporterCoreFunction : ECCoreFunction
    {
        public ECCoreFunction Export { get; set; }
        public ECCoreFunction Filter { get; set; }

        public  CustomSQLExporterCoreFunction()
        {
            Active = false;
            Demo = false;
            Export = new ECCoreFunction();
            Filter = new ECCoreFunction();
            Name = "Custom SQL Exporter";
        }

        /// <summary>
        /// Same clone-then-replace pattern as the other groups, and likewise hides the base method
        /// rather than overriding it.
        /// </summary>
        public new CustomSQLExporterCoreFunction CreateDeepCopy()
        {
            var copy = (CustomSQLExporterCoreFunction)MemberwiseClone();
            copy.Export = Export.CreateDeepCopy();
            copy.Filter = Filter.CreateDeepCopy();

            return copy;
        }
    }

    /// <summary>
    /// Feature group with two sub-features, Filter and Distribution.
    /// </summary>
    public class RevenueStatisticsCoreFunction : ECCoreFunction
    {
        public ECCoreFunction Filter { get; set; }
        public ECCoreFunction Distribution { get; set; }

        public RevenueStatisticsCoreFunction()
        {
            Active = false;
            Demo = false;
            Filter = new ECCoreFunction();
            Distribution = new ECCoreFunction();
            Name = "Umsatzstatistik";
        }

        public new RevenueStatisticsCoreFunction CreateDeepCopy()
        {
            var copy = (RevenueStatisticsCoreFunction)MemberwiseClone();
            copy.Filter = Filter.CreateDeepCopy();
            copy.Distribution = Distribution.CreateDeepCopy();

            return copy;
        }
    }

    /// <summary>
    /// Feature group with four sub-features.
    /// </summary>
    public class ProductStatisticsCoreFunction : ECCoreFunction
    {
        public ECCoreFunction Export { get; set; }
        public ECCoreFunction ABCAnalysis { get; set; }
        public ECCoreFunction VariationGroups { get; set; }
        public ECCoreFunction StockHistory { get; set; }

        public ProductStatisticsCoreFunction()
        {
            Active = false;
            Demo = false;
            Export = new ECCoreFunction();
            ABCAnalysis = new ECCoreFunction();
            VariationGroups = new ECCoreFunction();
            StockHistory = new ECCoreFunction();
            Name = "Artikelstatistik";
        }

        public new ProductStatisticsCoreFunction CreateDeepCopy()
        {
            var copy = (ProductStatisticsCoreFunction)MemberwiseClone();
            copy.Export = Export.CreateDeepCopy();
            copy.ABCAnalysis = ABCAnalysis.CreateDeepCopy();
            copy.VariationGroups = VariationGroups.CreateDeepCopy();
            copy.StockHistory = StockHistory.CreateDeepCopy();

            return copy;
        }
    }

    /// <summary>
    /// Feature group with three sub-features.
    /// </summary>
    public class CustomerStatisticsCoreFunction : ECCoreFunction
    {
        public ECCoreFunction Export { get; set; }
        public ECCoreFunction HealthStatus { get; set; }
        public ECCoreFunction ABCAnalysis { get; set; }

        public CustomerStatisticsCoreFunction()
        {
            Active = false;
            Demo = false;
            Export = new ECCoreFunction();
            HealthStatus = new ECCoreFunction();
            ABCAnalysis = new ECCoreFunction();
            Name = "Kundenstatistik";
        }

        public new CustomerStatisticsCoreFunction CreateDeepCopy()
        {
            var copy = (CustomerStatisticsCoreFunction)MemberwiseClone();
            copy.Export = Export.CreateDeepCopy();
            copy.HealthStatus = HealthStatus.CreateDeepCopy();
            copy.ABCAnalysis = ABCAnalysis.CreateDeepCopy();

            return copy;
        }
    }

    /// <summary>
    /// Feature group with four sub-features covering export, import and two label kinds.
    /// </summary>
    public class ProductLabelManagerCoreFunction : ECCoreFunction
    {
        public ECCoreFunction Export { get; set; }
        public ECCoreFunction TopsellerLabel { get; set; }
        public ECCoreFunction LongrunnerLabel { get; set; }
        public ECCoreFunction Import { get; set; }

        public ProductLabelManagerCoreFunction()
        {
            Active = false;
            Demo = false;
            Export = new ECCoreFunction();
            TopsellerLabel = new ECCoreFunction();
            LongrunnerLabel = new ECCoreFunction();
            Import = new ECCoreFunction();
            Name = "Produkt-Labelmanager";
        }

        public new ProductLabelManagerCoreFunction CreateDeepCopy()
        {
            var copy = (ProductLabelManagerCoreFunction)MemberwiseClone();
            copy.Export = this.Export.CreateDeepCopy();
            copy.TopsellerLabel = this.TopsellerLabel.CreateDeepCopy();
            copy.LongrunnerLabel = this.LongrunnerLabel.CreateDeepCopy();
            copy.Import = this.Import.CreateDeepCopy();

            return copy;
        }
    }

    /// <summary>
    /// A single switchable feature, and the base type of every group. Only Name, Cost, Active and
    /// DemoStartDate are marked for Firestore mapping.
    /// </summary>
    [FirestoreData]
    public class ECCoreFunction : IPrototype<ECCoreFunction>
    {
        [FirestoreProperty]
        public string Name { get; set; }
        [FirestoreProperty]
        public long Cost { get; set; }
        [FirestoreProperty]
        public bool Active { get; set; }
        /// <summary>
        /// Demo has no FirestoreProperty, so Firestore's attribute mapping does not carry it, while
        /// JSON serialization does.
        /// </summary>
        public bool Demo { get; set; }
        [FirestoreProperty]
        public DateTimeOffset DemoStartDate { get; set; }

        public ECCoreFunction()
        {
            Active = false;
            Demo = false;
        }

        /// <summary>
        /// Ignores the Demo flag and looks only at the date. Because it uses &lt;= 14 while
        /// ECSetting.IsOutdated uses &gt;= 14, an age of 14 whole days, such as 14 days 5 hours,
        /// counts as both still active and outdated.
        /// </summary>
        public bool IsDemoStillActive()
        {
            if ((DateTimeOffset.Now - this.DemoStartDate).Days <= 14)
            {
                return true;
            }

            return false;
        }

        public ECCoreFunction CreateDeepCopy()
        {
            // A shallow clone is a full copy at this level, because every field is a value type or
            // an immutable string.
            return (ECCoreFunction) base.MemberwiseClone();
        }
    }
}
