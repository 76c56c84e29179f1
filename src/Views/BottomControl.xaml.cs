/*
 * Code-behind that only loads the control's XAML-defined content.
 */
using System.Windows.Controls;

namespace Dwg.UI.Views
{
    public partial class BottomControl : UserControl
    {
        public BottomControl()
        {
            InitializeComponent();
        }
    }
}
