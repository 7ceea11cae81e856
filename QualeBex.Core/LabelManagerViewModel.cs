using TORMELIN.Core;

namespace QualeBex.Core
{
    /// <summary>
    /// View model of the label manager hub page. The page navigates through the
    /// ApplicationViewModel's commands and shows the product label manager as its function allows,
    /// so this holds nothing itself.
    /// </summary>
    public class LabelManagerViewModel : BaseViewModel
    {
    }
}
