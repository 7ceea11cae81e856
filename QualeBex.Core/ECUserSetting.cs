/// <summary>
/// Holds a user's credits and reset state, plus a tree of feature nodes for six areas, where every
/// node carries its own DemoStartDate string. The area classes inherit from ECUserFunction, so each
/// area has a date of its own besides the dates of its child nodes. The constructors build the
/// whole tree up front, so a new instance has no null branch. DeepCopy rebuilds the tree node by
/// node into new objects, so changing the copy never touches the original; sharing the strings is
/// harmless because strings are immutable. A child node added to any area must be added both to
/// that area's constructor and to DeepCopy. Otherwise the copy keeps only a fresh empty node and
/// drops the stored date. DeepCopy reads every area and child without null checks, so a null
/// assigned through a public setter makes it throw NullReferenceException.
/// </summary>
public class ECUserSetting
{
    public long CreditsLeft { get; set; }
    public bool ForceReset { get; set; }
    public string ResetCode { get; set; }
    public string LastResetDate { get; set; }

    public PotentialAnalysisUserFunction PotentialAnalysis { get; set; } //Potentialanalyse
    public CustomSQLExporterUserFunction CustomSQLExporter { get; set; } //SQLExporter
    public RevenueStatisticsUserFunction RevenueStatistics { get; set; } //system Sollstatistik
    public ProductStatisticsUserFunction ProductStatistics { get; set; } //system Artikelstatistik
    public CustomerStatisticsUserFunction CustomerStatistics { get; set; } //system Kundenstatistik
    public ProductLabelManagerUserFunction ProductLabelManager { get; set; } //Label Manager

    public ECUserSetting()
    {
        PotentialAnalysis = new PotentialAnalysisUserFunction();
        CustomSQLExporter = new CustomSQLExporterUserFunction();
        RevenueStatistics = new RevenueStatisticsUserFunction();
        ProductStatistics = new ProductStatisticsUserFunction();
        CustomerStatistics = new CustomerStatisticsUserFunction();
        ProductLabelManager = new ProductLabelManagerUserFunction();
    }


    public ECUserSetting DeepCopy()
    {
        return new ECUserSetting
        {
            CreditsLeft = CreditsLeft,
            ForceReset = ForceReset,
            ResetCode = ResetCode,
            LastResetDate = LastResetDate,
            PotentialAnalysis = new PotentialAnalysisUserFunction
            {
                DemoStartDate = PotentialAnalysis.DemoStartDate,
                Export = new ECUserFunction { DemoStartDate = PotentialAnalysis.Export.DemoStartDate },
                ProductHistory = new ECUserFunction { DemoStartDate = PotentialAnalysis.ProductHistory.DemoStartDate },
                AdditionalFactors = new ECUserFunction { DemoStartDate = PotentialAnalysis.AdditionalFactors.DemoStartDate },
                AttributeFilters = new ECUserFunction { DemoStartDate = PotentialAnalysis.AttributeFilters.DemoStartDate },
                TopMarks = new ECUserFunction { DemoStartDate = PotentialAnalysis.TopMarks.DemoStartDate },
                FooterGroups = new ECUserFunction { DemoStartDate = PotentialAnalysis.FooterGroups.DemoStartDate },
                VisibilityFilters = new ECUserFunction { DemoStartDate = PotentialAnalysis.VisibilityFilters.DemoStartDate },
                DefaultFilters = new ECUserFunction { DemoStartDate = PotentialAnalysis.DefaultFilters.DemoStartDate },
                LastOrderDate = new ECUserFunction { DemoStartDate = PotentialAnalysis.LastOrderDate.DemoStartDate }
            },
            CustomSQLExporter = new CustomSQLExporterUserFunction
            {
                DemoStartDate = CustomSQLExporter.DemoStartDate,
                Export = new ECUserFunction { DemoStartDate = CustomSQLExporter.Export.DemoStartDate },
                Filter = new ECUserFunction { DemoStartDate = CustomSQLExporter.Filter.DemoStartDate },
            },
            RevenueStatistics = new RevenueStatisticsUserFunction
            {
                DemoStartDate = RevenueStatistics.DemoStartDate,
                Filter = new ECUserFunction { DemoStartDate = RevenueStatistics.Filter.DemoStartDate },
                Distribution = new ECUserFunction { DemoStartDate = RevenueStatistics.Distribution.DemoStartDate },
            },
            ProductStatistics = new ProductStatisticsUserFunction
            {
                DemoStartDate = ProductStatistics.DemoStartDate,
                Export = new ECUserFunction { DemoStartDate = ProductStatistics.Export.DemoStartDate },
                ABCAnalysis = new ECUserFunction { DemoStartDate = ProductStatistics.ABCAnalysis.DemoStartDate },
                VariationGroups = new ECUserFunction { DemoStartDate = ProductStatistics.VariationGroups.DemoStartDate },
                StockHistory = new ECUserFunction { DemoStartDate = ProductStatistics.StockHistory.DemoStartDate },
            },
            CustomerStatistics = new CustomerStatisticsUserFunction
            {
                DemoStartDate = CustomerStatistics.DemoStartDate,
                Export = new ECUserFunction { DemoStartDate = CustomerStatistics.Export.DemoStartDate },
                HealthStatus = new ECUserFunction { DemoStartDate = CustomerStatistics.HealthStatus.DemoStartDate },
                ABCAnalysis = new ECUserFunction { DemoStartDate = CustomerStatistics.ABCAnalysis.DemoStartDate },
            },
            ProductLabelManager = new ProductLabelManagerUserFunction
            {
                DemoStartDate = ProductLabelManager.DemoStartDate,
                Export = new ECUserFunction { DemoStartDate = ProductLabelManager.Export.DemoStartDate },
                Import = new ECUserFunction { DemoStartDate = ProductLabelManager.Import.DemoStartDate },
                TopsellerLabel = new ECUserFunction { DemoStartDate = ProductLabelManager.TopsellerLabel.DemoStartDate },
                LongrunnerLabel = new ECUserFunction { DemoStartDate = ProductLabelManager.LongrunnerLabel.DemoStartDate }
            },
        };
    }
}

/// <summary>
/// Nine child nodes. Each records its own DemoStartDate, independent of the date this node
/// inherits.
/// </summary>
public class PotentialAnalysisUserFunction : ECUserFunction
{
    public ECUserFunction Export { get; set; }
    public ECUserFunction ProductHistory { get; set; }
    public ECUserFunction AdditionalFactors { get; set; }
    public ECUserFunction AttributeFilters { get; set; }
    public ECUserFunction TopMarks { get; set; }
    public ECUserFunction FooterGroups { get; set; }
    public ECUserFunction VisibilityFilters { get; set; }
    public ECUserFunction DefaultFilters { get; set; }
    public ECUserFunction LastOrderDate { get; set; }

    /// <summary>
    /// Builds every child eagerly, so DeepCopy and other callers can read a child's date on a new
    /// object without hitting null.
    /// </summary>
    public PotentialAnalysisUserFunction()
    {
        Export = new ECUserFunction();
        ProductHistory = new ECUserFunction();
        AdditionalFactors = new ECUserFunction();
        AttributeFilters = new ECUserFunction();
        TopMarks = new ECUserFunction();
        FooterGroups = new ECUserFunction();
        VisibilityFilters = new ECUserFunction();
        DefaultFilters = new ECUserFunction();
        LastOrderDate = new ECUserFunction();
    }
}

/// <summary>
/// Two child nodes, Export and Filter, each with a separate DemoStartDate.
/// </summary>
public class CustomSQLExporterUserFunction : ECUserFunction
{
    public ECUserFunction Export { get; set; }
    public ECUserFunction Filter { get; set; }

    public CustomSQLExporterUserFunction()
    {
        Export = new ECUserFunction();
        Filter = new ECUserFunction();
    }
}

/// <summary>
/// Two child nodes, Filter and Distribution. Like every area, it also keeps its own inherited date.
/// </summary>
public class RevenueStatisticsUserFunction : ECUserFunction
{
    public ECUserFunction Filter { get; set; }
    public ECUserFunction Distribution { get; set; }

    public RevenueStatisticsUserFunction()
    {
        Filter = new ECUserFunction();
        Distribution = new ECUserFunction();
    }
}

/// <summary>
/// Four child nodes. The ABCAnalysis name also appears under CustomerStatistics, but each one is a
/// separate object with a separate date.
/// </summary>
public class ProductStatisticsUserFunction : ECUserFunction
{
    public ECUserFunction Export { get; set; }
    public ECUserFunction ABCAnalysis { get; set; }
    public ECUserFunction VariationGroups { get; set; }
    public ECUserFunction StockHistory { get; set; }

    public ProductStatisticsUserFunction()
    {
        Export = new ECUserFunction();
        ABCAnalysis = new ECUserFunction();
        VariationGroups = new ECUserFunction();
        StockHistory = new ECUserFunction();
    }
}

/// <summary>
/// Three child nodes, all created by the constructor so none starts null.
/// </summary>
public class CustomerStatisticsUserFunction : ECUserFunction
{
    public ECUserFunction Export { get; set; }
    public ECUserFunction HealthStatus { get; set; }
    public ECUserFunction ABCAnalysis { get; set; }

    public CustomerStatisticsUserFunction()
    {
        Export = new ECUserFunction();
        HealthStatus = new ECUserFunction();
        ABCAnalysis = new ECUserFunction();
    }
}

/// <summary>
/// Four child nodes. DeepCopy copies them in a different order from their declaration, which has no
/// effect on the result.
/// </summary>
public class ProductLabelManagerUserFunction : ECUserFunction
{
    public ECUserFunction Export { get; set; }
    public ECUserFunction TopsellerLabel { get; set; }
    public ECUserFunction LongrunnerLabel { get; set; }
    public ECUserFunction Import { get; set; }

    public ProductLabelManagerUserFunction()
    {
        Export = new ECUserFunction();
        TopsellerLabel = new ECUserFunction();
        LongrunnerLabel = new ECUserFunction();
        Import = new ECUserFunction();
    }
}

/// <summary>
/// Leaf node and base class of every area node. DemoStartDate stays null until it is set, and
/// DeepCopy passes null through unchanged.
/// </summary>
public class ECUserFunction
{
    /// <summary>
    /// Stored as a plain string; no code here parses it or checks its format.
    /// </summary>
    public string DemoStartDate { get; set; }

    public ECUserFunction()
    { }
}
