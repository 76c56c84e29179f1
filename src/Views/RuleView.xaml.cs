using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Dwg.UI.Datatypes;
using Dwg.UI.ViewModels;

namespace Dwg.UI.Views
{
    public partial class RuleView : UserControl
    {
        public RuleView()
        {
            // Loads the XAML; the RulesGrid field is only assigned after this call.
            InitializeComponent();
        }

        /// <summary>
        /// Also reached by the selection changes of the grid's combo boxes, which bubble up to it;
        /// the grid's own selection is passed each time.
        /// </summary>
        private void RulesGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ((RulesViewModel)DataContext).SelectItemsCommand(new ObservableCollection<object>(RulesGrid.SelectedItems.Cast<object>()));
        }

        /// <summary>
        /// The type chosen in a row's tree becomes that row's object type.
        /// </summary>
        private void ObjectTypes_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ((RuleItemViewModel)((FrameworkElement)sender).DataContext).ObjectType = (Tree<string>)e.NewValue;
        }
    }
}
