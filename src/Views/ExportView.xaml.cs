/*
 * Code-behind that only loads the export view's XAML content.
 */
using System.Windows.Controls;

namespace Dwg.UI.Views
{
    public partial class ExportView : UserControl
    {
        public ExportView()
        {
            InitializeComponent();
        }
    }
}
