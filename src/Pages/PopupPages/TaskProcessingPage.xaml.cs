/*
 * A Mopups popup page whose layout is declared in its paired XAML markup.
 */
using Mopups.Pages;

namespace EvriRex.Pages.PopupPages
{
    public partial class TaskProcessingPage : PopupPage
    {
        public TaskProcessingPage()
        {
            InitializeComponent();
        }
    }
}
