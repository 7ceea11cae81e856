using System.Windows.Controls;

namespace QualeBex
{
    /// <summary>
    /// Base of every page: the view model is created before the derived page's constructor body
    /// runs, so it is set when InitializeComponent builds the bindings, and it is the DataContext.
    /// </summary>
    public class BasePage<TViewModel> : Page where TViewModel : new()
    {
        public TViewModel ViewModel { get; }

        public BasePage()
        {
            ViewModel = new TViewModel();
            DataContext = ViewModel;
        }
    }
}
