/*
 * Builds the export dialog from three view models and their views, and answers their host
 * requests. One Settings object is shared by all of those answers. Before a load or a save,
 * CopyDialogToSettings copies the current dialog values into it, and a load then copies them back
 * out into the dialog. Export and preview work on the export view model's active drawings.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Dwg.UI.ViewModels;
using Dwg.UI.Views;
using Fusion;
using Tekla.Structures.Drawing;
using Teigha.Core;

namespace Dwg.UI
{
    /// <summary>
    /// The feature's application, which the host starts. It answers the view models' requests,
    /// one method per request delegate, and its resources hold the texts the converters show.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Holds the latest dialog values or the latest values read from a file, whichever was
        /// copied in last.
        /// </summary>
        private Settings.Settings settings;
        private MainContentViewModel mainContentViewModel;
        private ExportViewModel exportViewModel;
        private RulesViewModel rulesViewModel;

        public App()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Creates the dialog and shows it. The main view model is attached last, because its
        /// start may already load "standard" into the other two.
        /// </summary>
        public void Start(IHost host)
        {
            settings = new Settings.Settings();
            // The attribute files the main view offers come from the settings when the dialog
            // starts.
            mainContentViewModel = new MainContentViewModel(new ObservableCollection<string>(settings.SettingFiles()));
            exportViewModel = new ExportViewModel(new DirectoryInfo(Settings.Settings.ModelPath()));
            rulesViewModel = new RulesViewModel();
            exportViewModel.Attach(host);
            rulesViewModel.Attach(host);
            mainContentViewModel.Attach(host);

            var views = new StackPanel();
            views.Children.Add(new MainContentView { DataContext = mainContentViewModel });
            views.Children.Add(new ExportView { DataContext = exportViewModel });
            views.Children.Add(new RuleView { DataContext = rulesViewModel });
            // BottomControl shares the export view model with ExportView, so both see the same
            // state.
            views.Children.Add(new BottomControl { DataContext = exportViewModel });
            new Window { Title = "DWG export", Content = views, SizeToContent = SizeToContent.WidthAndHeight }.Show();
        }

        /// <summary>
        /// The dialog's values go into the settings first, so fields missing from the file keep
        /// them.
        /// </summary>
        public void LoadAttributes(string attributeFile)
        {
            CopyDialogToSettings();
            settings.Load(attributeFile);
            // Each dialog field is set again from the settings, whether the file held that field
            // or it kept the copied value.
            exportViewModel.FileExtension = settings.FileExtension;
            exportViewModel.FilePrefix = settings.FilePrefix;
            exportViewModel.FileSuffix = settings.FileSuffix;
            exportViewModel.FileVersion = settings.FileVersion;
            exportViewModel.ScaleValue = settings.SnapshotScale;
            exportViewModel.OpenFolderWhenDone = settings.OpenFolderWhenDone;
            exportViewModel.Update = settings.UpdateExisting;
            exportViewModel.SnapshotToModelSpace = settings.SnapshotToModelSpace;
            exportViewModel.EmbedImages = settings.EmbedImages;
            exportViewModel.WithoutBlocks = settings.WithoutBlocks;
            exportViewModel.CoordinateStringToUse = settings.CoordinateStringToUse;
            rulesViewModel.SetRules(settings.Rules);
        }

        public void SaveAttrib()
        {
            CopyDialogToSettings();
            // Saves under the name that the main view model holds as its current attribute file.
            settings.Save(mainContentViewModel.AttributeFile);
        }

        public void Export()
        {
            // Names and ActiveDrawings are paired by index, so names must not outnumber the active
            // drawings. With two drawings, names[1] is written for ActiveDrawings[1] into
            // OutputDirectory.
            var names = exportViewModel.GetExportNames();
            for (var i = 0; i < names.Count; i++)
                DwgExport.Export(exportViewModel.ActiveDrawings[i], Path.Combine(exportViewModel.OutputDirectory, names[i]));
            // The folder opens only after every drawing is written; a failing export throws before
            // this point.
            if (exportViewModel.OpenFolderWhenDone)
                Process.Start(exportViewModel.OutputDirectory);
        }

        public void Preview()
        {
            // With no active drawings there is nothing to preview, and the index below would
            // throw.
            if (exportViewModel.ActiveDrawings.Count == 0)
                return;
            var image = DwgExport.Preview(exportViewModel.ActiveDrawings[exportViewModel.SelectedComboBoxIndex]);
            // The export and rule views are given the same image, so both show one preview.
            exportViewModel.PreviewImage = image;
            rulesViewModel.PreviewImage = image;
        }

        /// <summary>
        /// The template's layers, then the layers the rules use, each once.
        /// </summary>
        public void UpdateRulesViewModel()
        {
            // For example, template layers A and B with rule layers B and C give A, B, C.
            var layers = DwgTemplate.ReadLayerNames(rulesViewModel.TemplateFilename).Concat(rulesViewModel.Rules.Select(rule => rule.Layer));
            rulesViewModel.Layers = new ObservableCollection<string>(layers.Distinct());
        }

        /// <summary>
        /// Mirrors the copying in LoadAttributes field for field, so a field added to one must be
        /// added to the other.
        /// </summary>
        private void CopyDialogToSettings()
        {
            settings.FileExtension = exportViewModel.FileExtension;
            settings.FilePrefix = exportViewModel.FilePrefix;
            settings.FileSuffix = exportViewModel.FileSuffix;
            settings.FileVersion = exportViewModel.FileVersion;
            settings.SnapshotScale = exportViewModel.ScaleValue;
            settings.OpenFolderWhenDone = exportViewModel.OpenFolderWhenDone;
            settings.UpdateExisting = exportViewModel.Update;
            settings.SnapshotToModelSpace = exportViewModel.SnapshotToModelSpace;
            settings.EmbedImages = exportViewModel.EmbedImages;
            settings.WithoutBlocks = exportViewModel.WithoutBlocks;
            settings.CoordinateStringToUse = exportViewModel.CoordinateStringToUse;
            // Reads the rules from the rule view model, so the rows now in the rule editor are the
            // ones saved.
            settings.Rules = rulesViewModel.GetRules();
        }
    }
}
