/*
 * Code-behind that only loads the main view's XAML content.
 */
using System.Windows.Controls;

namespace Dwg.UI.Views
{
    public partial class MainContentView : UserControl
    {
        public MainContentView()
        {
            InitializeComponent();
        }
    }
}
