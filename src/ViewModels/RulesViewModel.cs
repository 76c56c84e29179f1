/*
 * Backs the mapping rules editor. It holds the list of RuleItemViewModel rows, the current
 * selection, the layer names the rows share and the layer template file, and it converts between
 * that list and ObjectMappingRules through SetRules and GetRules. Initialize must run before rows
 * are added, because adding a row needs the object type tree and the Rules collection that
 * Initialize creates. Commands add, copy, delete and move rows, while preview, export and template
 * changes go to the host as delegate callbacks. Three value converters map AttributeStyle values
 * to slider images, check box states and localized text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

using Dwg.ObjectMapping;
using Dwg.UI.Datatypes;
using Dwg.UI.Utility;
using Dwg.UI.Views;
using Fusion;

namespace Dwg.UI.ViewModels
{
    public sealed class RulesViewModel : ViewModel
    {
        private bool isRuleSelected;
        /// <summary>
        /// Starts empty, so the move, copy and delete commands find no selection until
        /// SelectItemsCommand replaces it.
        /// </summary>
        private ObservableCollection<RuleItemViewModel> selectedRules = new ObservableCollection<RuleItemViewModel>();
        private bool isSaveNameValid;
        private string ruleset = string.Empty;
        private ObservableCollection<string> layers = new ObservableCollection<string>();
        private string templateFilename = string.Empty;
        private ImageSource previewImage;

        public RulesViewModel()
        {
        }

        public ImageSource PreviewImage
        {
            get { return this.previewImage; }
            set
            {
                this.previewImage = value;
                this.RaisePropertyChanged("PreviewImage");
            }
        }

        public string TemplateFilename
        {
            get { return this.templateFilename; }
            set
            {
                this.templateFilename = value;
                this.RaisePropertyChanged("TemplateFilename");
                // Each template change, including the one SetRules makes, passes the host a
                // callback that runs the UpdateRulesViewModel delegate it is given. Without a
                // host, only the notification is raised.
                if (this.Host != null)
                {
                    this.Host.Invoke((UpdateRulesViewModel m) => { m(); });
                }
            }
        }

        public bool AutoUpdatePreview { get; set; }

        public bool IsRuleSelected
        {
            get { return this.isRuleSelected; }
            set
            {
                if (value != this.isRuleSelected)
                {
                    this.isRuleSelected = value;
                    this.RaisePropertyChanged("IsRuleSelected");
                }
            }
        }

        public bool IsSaveNameValid
        {
            get { return this.isSaveNameValid; }
            set
            {
                if (value != this.isSaveNameValid)
                {
                    this.isSaveNameValid = value;
                    this.RaisePropertyChanged("IsSaveNameValid");
                }
            }
        }

        /// <summary>
        /// Order matters here. ObjectTypes and Rules must exist before Add(null) creates the first
        /// default row, so the editor starts with one row. AttributeSettings offers only
        /// KeepUntouched and DefaultImporting.
        /// </summary>
        protected override void Initialize()
        {
            this.Filters = new ReadOnlyCollection<string>(new List<string>(CreateFilters()));
            this.AttributeSettings = new ReadOnlyCollection<AttributeStyle>(
                new List<AttributeStyle>
                    {
                        AttributeStyle.KeepUntouched, AttributeStyle.DefaultImporting
                    });

            this.ObjectTypes = ObjectHierarchyHelper.GetObjects(this.Host);
            this.Rules = new ObservableCollection<RuleItemViewModel>();
            this.Add(null);
        }

        /// <summary>
        /// Gives outside callers access to the protected Initialize. Calling it again replaces
        /// Rules with a fresh list that holds one default row.
        /// </summary>
        public void Init()
        {
            this.Initialize();
        }

        /// <summary>
        /// Collects the names of *.SObjGrp files in each existing property directory, without the
        /// extension; for example, "walls.SObjGrp" gives "walls". The SortedSet drops names
        /// repeated across directories and keeps them sorted. The empty entry, added once if any
        /// directory exists, sorts first and matches the filter a new row gets. With no existing
        /// directory, the list is empty.
        /// </summary>
        private static IEnumerable<string> CreateFilters()
        {
            var filters = new SortedSet<string>();

            foreach (var directory in Tekla.Structures.Dialog.UIControls.EnvironmentFiles.PropertyFileDirectories)
            {
                var dir = new System.IO.DirectoryInfo(directory);
                if (dir.Exists == false)
                {
                    continue;
                }

                var files = dir.EnumerateFiles("*.SObjGrp");
                filters.Add(string.Empty);
                foreach (var file in files)
                {
                    filters.Add(file.Name.Substring(0, file.Name.Length - ".SObjGrp".Length));
                }
            }

            return filters;
        }


        public ObservableCollection<string> Layers
        {
            get
            {
                return this.layers;
            }
            // Normalizes the given collection in place, upper-cased and trimmed as
            // RuleItemViewModel.Layer does. This lets that setter's Contains check find names that
            // differ only in case or spacing.
            internal set
            {
                for (int i = 0; i < value.Count; i++)
                {
                    var layer = value.ElementAt(i);
                    value[i] = layer.ToUpperInvariant().Trim();
                }

                this.layers = value;

                this.RaisePropertyChanged("Layers");
            }
        }

        public Tree<string> ObjectTypes { get; private set; }

        public ReadOnlyCollection<AttributeStyle> AttributeSettings { get; internal set; }

        public ReadOnlyCollection<string> Filters { get; private set; }

        /// <summary>
        /// A null argument changes nothing. Each rule's object type name gets the
        /// Tekla.Structures.Drawing. prefix to find its tree node, and GetRules strips it again.
        /// Rules is an auto-property that raises no change itself, so the notification is raised at
        /// the end. An empty rule set still gives one default row. Layers is not cleared, so the
        /// layer names of earlier rules stay listed.
        /// </summary>
        public void SetRules(ObjectMappingRules rules)
        {
            if (rules != null)
            {
                this.Rules = new ObservableCollection<RuleItemViewModel>();

                foreach (var rule in rules.MappingRules)
                {
                    this.Rules.Add(new RuleItemViewModel(
                                       this,
                                       rule.Setting.IncludeInExport,
                                       this.ObjectTypes.FindByValue("Tekla.Structures.Drawing." + rule.Filter.ObjectType),
                                       rule.Filter.FilterName,
                                       rule.Filter.GroupingStyle,
                                       rule.Setting.LayerName,
                                       rule.Setting.Color,
                                       rule.Setting.LineWeight,
                                       rule.Setting.LineStyle,
                                       rule.Setting.PaperSpace));
                }

                this.TemplateFilename = rules.LayerTemplate;
                if (this.Rules.Count == 0)
                {
                    this.Add(null);
                }

                this.RaisePropertyChanged("Rules");
            }
        }

        public ObservableCollection<RuleItemViewModel> Rules { get; set; }

        public ObservableCollection<RuleItemViewModel> SelectedRules
        {
            get => this.selectedRules;
            set
            {
                this.selectedRules = value;
                this.RaisePropertyChanged("SelectedRules");
                // IsRuleSelected follows each new selection and is false for a null or empty one.
                this.IsRuleSelected = (value != null && value.Count > 0);
            }
        }

        [CommandHandler]
        public void MoveUp(object parameter)
        {
            // Indices are taken once, before any move. Moving a row up swaps it only with the row
            // above, so the larger indices handled later still point at their rows.
            IList<int> selectedIndices = new List<int>();
            foreach (var item in this.selectedRules)
            {
                selectedIndices.Add(this.Rules.IndexOf(item));
            }

            // Ascending order, so moving a block up shifts the top item first and the others
            // follow. With selected indices 0 and 1, nothing moves, because index 0 stays where it
            // is and a rule does not pass a selected rule above it.
            // The rule above is read from the list as moved so far, so the rules of a block
            // that moves follow its top rule.
            foreach (var index in selectedIndices.OrderBy(a => a))
            {
                if (index > 0 && !this.selectedRules.Contains(this.Rules[index - 1]))
                {
                    this.Rules.Move(index, index - 1);
                }
            }
        }

        [CommandHandler]
        public void MoveDown(object parameter)
        {
            // As in MoveUp, the indices are taken once. Working from the bottom, each swap only
            // touches rows below the smaller indices still to be handled.
            IList<int> selectedIndices = new List<int>();
            foreach (var item in this.selectedRules)
            {
                selectedIndices.Add(this.Rules.IndexOf(item));
            }

            foreach (var index in selectedIndices.OrderByDescending(a => a))
            {
                // -1 means the selected item is no longer in Rules; the last rule cannot move
                // down, nor can a rule pass a selected rule below it.
                // The rule below is read from the list as moved so far, so the rules of a block
                // that moves follow its bottom rule.
                if (index != -1 && index < this.Rules.Count - 1 && !this.selectedRules.Contains(this.Rules[index + 1]))
                {
                    this.Rules.Move(index, index + 1);
                }
            }
        }

        [CommandHandler]
        public void Add(object parameter)
        {
            this.Rules.Add(new RuleItemViewModel(
                               this,
                               true,
                               this.ObjectTypes.FindByValue("Tekla.Structures.Drawing.DrawingObject"),
                               string.Empty,
                               GroupingStyle.None,
                               "0",
                               AttributeStyle.KeepUntouched,
                               AttributeStyle.KeepUntouched,
                               AttributeStyle.KeepUntouched,
                               false));
        }

        [CommandHandler]
        public void Copy(object parameter)
        {
            // With several rows selected, copies go to the end of the list in selection order and
            // the grid scrolls to the last one. With one row selected, the copy goes directly
            // below its original and the grid scrolls to it. Copies share the original's
            // ObjectType node and are not selected. With no selection, nothing happens.
            if (this.SelectedRules.Count > 1)
            {
                foreach (var currentRule in this.selectedRules)
                {
                    int index = this.Rules.IndexOf(currentRule);

                    if (index != -1)
                    {
                        this.Rules.Add(new RuleItemViewModel(
                                           this,
                                           this.Rules.ElementAt(index).Include,
                                           this.Rules.ElementAt(index).ObjectType,
                                           this.Rules.ElementAt(index).Filter,
                                           this.Rules.ElementAt(index).Grouping,
                                           this.Rules.ElementAt(index).Layer,
                                           this.Rules.ElementAt(index).Color,
                                           this.Rules.ElementAt(index).LineWeight,
                                           this.Rules.ElementAt(index).LineStyle,
                                           this.Rules.ElementAt(index).PaperSpace));
                    }
                }

                var ruleView = App.Current.FindChild<RuleView>();
                ruleView.RulesGrid.ScrollIntoView(ruleView.RulesGrid.Items[ruleView.RulesGrid.Items.Count - 1]);
            }
            else if (this.SelectedRules.Count == 1)
            {
                int index = this.Rules.IndexOf(this.selectedRules[0]);

                if (index != -1)
                {
                    this.Rules.Insert(
                        index + 1,
                        new RuleItemViewModel(
                            this,
                            this.Rules.ElementAt(index).Include,
                            this.Rules.ElementAt(index).ObjectType,
                            this.Rules.ElementAt(index).Filter,
                            this.Rules.ElementAt(index).Grouping,
                            this.Rules.ElementAt(index).Layer,
                            this.Rules.ElementAt(index).Color,
                            this.Rules.ElementAt(index).LineWeight,
                            this.Rules.ElementAt(index).LineStyle,
                            this.Rules.ElementAt(index).PaperSpace));
                }

                var ruleView = App.Current.FindChild<RuleView>();
                ruleView.RulesGrid.ScrollIntoView(ruleView.RulesGrid.Items[index + 1]);
            }
        }

        [CommandHandler]
        public void Delete(object parameter)
        {
            // Removes each selected row that is still in the list. The selection itself is left
            // unchanged, and the list may end up empty.
            foreach (var currentRule in this.selectedRules)
            {
                int index = this.Rules.IndexOf(currentRule);

                if (index != -1)
                {
                    this.Rules.RemoveAt(index);
                }
            }
        }

        [CommandHandler]
        public void SelectTemplate(object parameter)
        {
            var filenames = this.Host.UI.ShowOpenFilePickerDialog(
                "Select Template",
                null,
                null,
                false,
                new FileType("Drawing", "dwg"),
                new FileType("Drawing template", "dwt"));

            // Choosing a dwg or dwt file sets TemplateFilename, which also notifies the host; an
            // empty result leaves the template unchanged.
            if (filenames.Length > 0)
            {
                this.TemplateFilename = filenames[0];
            }
        }

        [CommandHandler]
        public void ExportDwg(object parameter)
        {
            // Export and preview hand the host a callback that runs the matching private delegate;
            // this view model does no exporting or previewing itself.
            this.Host.Invoke((Export m) => { m(); });
        }

        [CommandHandler]
        public void LoseFocus(object parameter)
        {
            // Clearing keyboard focus lets WPF bindings that update on lost focus write a pending
            // edit back to their row.
            Keyboard.ClearFocus();
        }

        [CommandHandler]
        public void SelectItemsCommand(object parameter)
        {
            // The parameter is read as a collection of objects, and each item is cast to
            // RuleItemViewModel, so any other item becomes a null entry. Assigning a new
            // collection goes through the SelectedRules setter, which updates IsRuleSelected.
            var selectedItems = parameter as ObservableCollection<object>;
            var items = new ObservableCollection<RuleItemViewModel>();
            foreach (var item in selectedItems)
            {
                items.Add(item as RuleItemViewModel);
            }

            this.SelectedRules = items;
        }

        [CommandHandler]
        public void PreviewDwg(object parameter)
        {
            this.Host.Invoke((Preview m) => { m(); });
        }

        /// <summary>
        /// Builds a new ObjectMappingRules from the rows in list order. It strips the
        /// Tekla.Structures.Drawing. prefix from each object type name and copies the template file
        /// name.
        /// </summary>
        public ObjectMappingRules GetRules()
        {
            ObjectMappingRules rules = new ObjectMappingRules();
            foreach (var rule in this.Rules)
            {
                rules.MappingRules.Add(new MappingRule(
                                           new Filter(rule.ObjectType.Value.Replace("Tekla.Structures.Drawing.", ""), rule.Grouping, rule.Filter),
                                           new Setting(rule.Include, rule.Color, rule.LineStyle, rule.LineWeight, rule.PaperSpace, rule.Layer)));
            }

            rules.LayerTemplate = this.TemplateFilename;
            return rules;
        }

        /// <summary>
        /// These delegate types give the callbacks passed to Host.Invoke their types.
        /// </summary>
        private delegate void UpdateRulesViewModel();

        private delegate void Export();

        private delegate void Preview();
    }

    // ReSharper disable once ClassNeverInstantiated.Global
    /// <summary>
    /// Converter class for image source changes for enums.
    /// </summary>
    public sealed class EnumToImageStringConverter : IValueConverter
    {
        /// <summary>
        /// Any value other than KeepUntouched, including DefaultImporting, gets the DWG slider
        /// image path.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((int)value == (int)AttributeStyle.KeepUntouched)
            {
                return "/Dwg.UIFeature;component/Resources/TS_slider.png";
            }
            else
            {
                return "/Dwg.UIFeature;component/Resources/DWG_slider.png";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Turns an image path back into the plain integer 0 for the TS slider image and 1 for
            // anything else, not into an AttributeStyle value.
            if (value.ToString().Contains("TS_slider.png"))
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }
    }

    // ReSharper disable once ClassNeverInstantiated.Global
    /// <summary>
    /// Converter class for boolean changes for enums.
    /// </summary>
    public sealed class EnumToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only KeepUntouched gives true; every other style gives false.
            if ((int)value == (int)AttributeStyle.KeepUntouched)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Parses the value's text as a boolean, so "True" gives KeepUntouched and "False"
            // gives DefaultImporting. Other text makes bool.Parse throw.
            if (bool.Parse(value.ToString()))
            {
                return AttributeStyle.KeepUntouched;
            }
            else
            {
                return AttributeStyle.DefaultImporting;
            }
        }
    }

    // ReSharper disable once ClassNeverInstantiated.Global
    /// <summary>
    /// Converter class for locale changes for enums.
    /// </summary>
    public sealed class EnumToLocalizedStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string returnValue = "";
            try
            {
                // Looks up a resource named "Dwg.UI." plus the enum name, such as
                // "Dwg.UI.KeepUntouched". A missing resource makes FindResource throw; the
                // exception is caught and the empty string is returned. A resource that is not a
                // string gives null.
                returnValue = Application.Current.FindResource("Dwg.UI." + value.ToString()) as string;
            }
            catch (Exception)
            {
            }

            return returnValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns null, so text cannot be converted back into a value.
            return null;
        }
    }
}
