/*
 * A MAUI button subclass whose look and content come from its paired XAML markup.
 */
using Microsoft.Maui.Controls;

namespace EvriRex.Pages.Controls
{
    public partial class AddButton : Button
    {
        public AddButton()
        {
            InitializeComponent();
        }
    }
}
