using TORMELIN.Core;

namespace QualeBex.Core
{
    /// <summary>
    /// View model of the statistics hub page. The page navigates through the ApplicationViewModel's
    /// commands and shows each statistic as its function allows, so this holds nothing itself.
    /// </summary>
    public class StatisticsViewModel : BaseViewModel
    {
    }
}
