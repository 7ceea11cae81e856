/*
 * Telerik chart series label strategy whose only override declares that it supplies label content.
 */
using Telerik.Windows.Controls.ChartView;

namespace QualeBex
{
    public class PercentageLabelStrategy : ChartSeriesLabelStrategy
    {
        /// <inheritdoc />
        public override LabelStrategyOptions Options
        {
            get
            {
                return LabelStrategyOptions.Content;
            }
        }
    }
}
