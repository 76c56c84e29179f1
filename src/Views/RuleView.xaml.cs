using System.Windows.Controls;

namespace Dwg.UI.Views
{
    public partial class RuleView : UserControl
    {
        public RuleView()
        {
            // Loads the XAML; the RulesGrid field is only assigned after this call.
            InitializeComponent();
        }
    }
}
