/*
 * Backs the export view: it gathers the drawings to export (the open drawing, or else those
 * selected in the drawing list) and keeps the chosen format, version, coordinate option, scale and
 * file naming. It then runs a preview or the export by handing delegates to the host. ExportDwg
 * and PreviewDwg both refresh the drawing list, the current name and the combo box entries before
 * invoking the host. While that refresh re-assigns SelectedComboBoxIndex, executingPreview blocks
 * nested previews. The two converters turn the stored key strings into display labels. FileType
 * and FileExtension update each other in their setters, and WithoutBlocks clears Update.
 */
using Fusion;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;

using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Tekla.Structures.Drawing;
using Tekla.Structures.Model;
using Teigha.Core;
using Drawing = Tekla.Structures.Drawing.Drawing;

namespace Dwg.UI.ViewModels
{
    /// <summary>
    /// Maps the version keys listed in FileVersions to release-year labels, e.g.
    /// "Dwg.UI.DwgFileVersion.vAC24" gives "2010". Any other string gives an empty label, and a
    /// non-string value fails the cast. ConvertBack always returns an empty string.
    /// </summary>
    public sealed class VersionConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            var input = (string)value;
            var ret = string.Empty;
            if (input == "Dwg.UI.DwgFileVersion.vAC15")
                ret = "2000";
            else if (input == "Dwg.UI.DwgFileVersion.vAC18")
                ret = "2004";
            else if (input == "Dwg.UI.DwgFileVersion.vAC21")
                ret = "2007";
            else if (input == "Dwg.UI.DwgFileVersion.vAC24")
                ret = "2010";
            else if (input == "Dwg.UI.DwgFileVersion.vAC27")
                ret = "2013";
            return ret;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Turns a CoordinateOptions entry into a label from the application resources. "Local" and
    /// "Model" use their own resource, and "Basepoint X" becomes the base point resource text
    /// followed by " : X". Anything else falls back to the Model label. FindResource throws when a
    /// key is missing from the resources.
    /// </summary>
    public sealed class CoordinateConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            var input = (string)value;
            var ret = string.Empty;
            if ((input == "Local") || (input == "Model"))
                ret = Application.Current.FindResource("Dwg.UI.DwgCoordinateOption." + input) as string;
            else if (input.StartsWith("Basepoint "))
            {
                input = input.Remove(0, "Basepoint ".Length);
                ret = (Application.Current.FindResource("Dwg.UI.DwgCoordinateOption.Basepoint") as string) + " : " +
                      input;
            }
            else
                ret = Application.Current.FindResource("Dwg.UI.DwgCoordinateOption.Model") as string;
            return ret;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            return string.Empty;
        }
    }

    public class ExportViewModel : ViewModel
    {
        /// <summary>
        /// Rebuilt by UpdateCurrentDrawing and read by the Box*Visible getters, the Previous/Next
        /// flags and the name builders, which all need it non-null; the constructor assigns it
        /// before any of them run.
        /// </summary>
        public IList<Drawing> ActiveDrawings { get; set; }
        private ImageSource previewImage;
        private Visibility basepointErrorVisibility = Visibility.Hidden;
        private Visibility snapshotToModelMsgVisibility = Visibility.Hidden;
        private Visibility updateExistingVisibility = Visibility.Collapsed;
        public Visibility BasepointErrorVisibility
        {
            get { return basepointErrorVisibility; }
            set
            {
                basepointErrorVisibility = value;
                RaisePropertyChanged("BasepointErrorVisibility");
            }
        }

        private string scaleValue = "1.0";

        public string ScaleValue
        {
            get { return scaleValue; }
            set
            {
                // Accepts only a positive decimal, with a comma read as the decimal point, so
                // "2,5" is stored as "2.5". Values such as "0", "-1" (no sign is allowed) or text
                // keep the previous value. The change is raised even on rejection, so bound
                // controls re-read the kept value.
                double scale = 0;
                string scaleText = value.Replace(',', '.');
                if (double.TryParse(scaleText, NumberStyles.AllowDecimalPoint, NumberFormatInfo.InvariantInfo, out scale))
                    if (scale > 0)
                        scaleValue = scaleText;
                RaisePropertyChanged("ScaleValue");
            }
        }

        public Visibility SnapshotToModelMsgVisibility
        {
            get { return snapshotToModelMsgVisibility; }
            set
            {
                snapshotToModelMsgVisibility = value;
                RaisePropertyChanged("SnapshotToModelMsgVisibility");
            }
        }

        public Visibility UpdateExistingVisibility
        {
            get { return updateExistingVisibility; }
            set
            {
                updateExistingVisibility = value;
                RaisePropertyChanged("UpdateExistingVisibility");
            }
        }

        public bool EmbedImages
        {
            get { return embedImages; }
            set
            {
                embedImages = value;
                RaisePropertyChanged("EmbedImages");
            }
        }

        public bool WithoutBlocks
        {
            get { return withoutBlocks; }
            set
            {
                withoutBlocks = value;
                // Turning this on switches Update off; turning it off leaves Update as it is.
                if (value)
                    Update = false;
                RaisePropertyChanged("WithoutBlocks");
            }
        }

        public bool SnapshotToModelSpace
        {
            get { return snapshotToModelSpace; }
            set
            {
                snapshotToModelSpace = value;
                if (value)
                    SnapshotToModelMsgVisibility = Visibility.Visible;
                else
                    SnapshotToModelMsgVisibility = Visibility.Hidden;
                RaisePropertyChanged("SnapshotToModelSpace");
            }
        }

        /// <summary>
        /// Stored with the key prefix and returned without it: setting "Basepoint P1" stores
        /// "Dwg.UI.DwgCoordinateOption.Basepoint P1" and reads back "Basepoint P1". The getter
        /// needs the field set, which the constructor does before any read.
        /// </summary>
        private string coordinateStringToUse;

        public string CoordinateStringToUse
        {
            get { return coordinateStringToUse.Remove(0, "Dwg.UI.DwgCoordinateOption.".Length); }
            set
            {
                coordinateStringToUse = "Dwg.UI.DwgCoordinateOption." + value;
                RaisePropertyChanged("CoordinateStringToUse");
                // Re-checked on every change, so the base point error follows the chosen option.
                CheckBasePointExistence();
            }
        }

        private int selectedDrawingIndex = 0;

        public int SelectedDrawingIndex
        {
            get { return selectedDrawingIndex; }

            set
            {
                selectedDrawingIndex = value;
                RaisePropertyChanged("SelectedDrawingIndex");
            }
        }

        private bool isPreviousEnabled;

        public bool IsPreviousEnabled
        {
            get { return isPreviousEnabled; }
            set
            {
                isPreviousEnabled = value;
                RaisePropertyChanged("IsPreviousEnabled");
            }
        }

        private bool isNextEnabled;

        public bool IsNextEnabled
        {
            get { return isNextEnabled; }
            set
            {
                isNextEnabled = value;
                RaisePropertyChanged("IsNextEnabled");
            }
        }

        private int selectedComboBoxIndex;

        public int SelectedComboBoxIndex
        {
            get { return selectedComboBoxIndex; }

            set
            {
                // SelectedDrawingIndex is the one-based position. With 3 drawings and value 2 it
                // becomes 3, Previous is enabled and Next is disabled. These are updated even when
                // the value is unchanged, so re-assigning the same index refreshes them.
                SelectedDrawingIndex = value + 1;
                IsPreviousEnabled = value > 0;
                IsNextEnabled = ActiveDrawings.Count > 1 && value != ActiveDrawings.Count - 1;
                // Only a real change stores the index, runs PreviewDwg with ShowPreview and raises
                // the change; a false ShowPreview refreshes the lists without a host preview.
                if (value != selectedComboBoxIndex)
                {
                    selectedComboBoxIndex = value;
                    PreviewDwg(ShowPreview);
                    RaisePropertyChanged("SelectedComboBoxIndex");
                }
            }
        }

        public ImageSource PreviewImage
        {
            get { return previewImage; }
            set
            {
                previewImage = value;
                RaisePropertyChanged("PreviewImage");
            }
        }

        private delegate void Export();
        private delegate void Preview();
        /// <summary>
        /// Box N is visible only with at least N drawings, e.g. 3 drawings show boxes 2 and 3 and
        /// collapse 4 and 5. These getters raise no change notification of their own.
        /// </summary>
        public Visibility Box5Visible
        {
            get
            {
                if (ActiveDrawings.Count <= 4)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }
        public Visibility Box4Visible
        {
            get
            {
                if (ActiveDrawings.Count <= 3)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }
        public Visibility Box3Visible
        {
            get
            {
                if (ActiveDrawings.Count <= 2)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }
        public Visibility Box2Visible
        {
            get
            {
                if (ActiveDrawings.Count <= 1)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }
        private string fileVersion;
        public string FileVersion
        {
            get { return fileVersion; }
            set
            {
                fileVersion = value;
                RaisePropertyChanged("FileVersion");
            }
        }

        private string fileType;

        public string FileType
        {
            get { return fileType; }
            set
            {
                fileType = value;
                RaisePropertyChanged("FileType");
                // Writes the field rather than the FileExtension property, so the two setters do
                // not call each other endlessly; any type other than "DWG" gives ".dxf".
                if (value == "DWG")
                    fileExtension = ".dwg";
                else
                    fileExtension = ".dxf";
                RaisePropertyChanged("FileExtension");
            }
        }

        /// <summary>
        /// Builds one file name per active drawing, in list order, as prefix + expanded plot-name
        /// pattern + suffix + extension; a null prefix or suffix adds nothing. With prefix "A_",
        /// expanded name "D1", an empty suffix and DWG, the result is "A_D1.dwg".
        /// </summary>
        public IList<string> GetExportNames()
        {
            IList<string> pathNames = new List<string>();
            var propertyHandler = Settings.PropertyHandler.Instance;
            foreach (var dwg in ActiveDrawings)
            {
                var pattern = Settings.PlotNameUtility.GetPlotFilePattern(dwg);
                var drawingName = Settings.PlotNameUtility.ExpandPlotFileNamePattern(dwg, pattern, propertyHandler, () => Settings.PlotNameUtility.GetUseDrawingNameAsPlotFileName());
                pathNames.Add(FilePrefix + drawingName + FileSuffix + FileExtension);
            }
            return pathNames;
        }
        private string fileExtension;
        public string FileExtension
        {
            get { return fileExtension; }
            set
            {
                fileExtension = value;
                RaisePropertyChanged("FileExtension");
                // Setting FileType also rewrites fileExtension, so any value other than ".dwg"
                // ends as ".dxf": ".txt" yields type DXF and extension ".dxf".
                if (fileExtension == ".dwg")
                    FileType = "DWG";
                else
                    FileType = "DXF";
            }
        }

        private string filePrefix;
        public string FilePrefix
        {
            get { return filePrefix; }
            set
            {
                filePrefix = value;
                RaisePropertyChanged("FilePrefix");
            }
        }


        private string fileSuffix;
        public string FileSuffix
        {
            get { return fileSuffix; }
            set
            {
                fileSuffix = value;
                RaisePropertyChanged("FileSuffix");
            }
        }

        public IReadOnlyCollection<string> FileVersions { get; private set; }

        public IReadOnlyCollection<string> CoordinateOptions { get; private set; }

        public IReadOnlyCollection<string> FileTypes { get; private set; }


        private IReadOnlyCollection<string> availableDrawings;

        public IReadOnlyCollection<string> AvailableDrawings
        {
            get { return availableDrawings; }
            private set
            {
                availableDrawings = value;
                RaisePropertyChanged("AvailableDrawings");
            }
        }

        /// <summary>
        /// Set while ExportDwg or PreviewDwg refreshes the drawing data. PreviewDwg returns at once
        /// while it is set, so the SelectedComboBoxIndex assignments inside the refresh cannot
        /// start nested previews.
        /// </summary>
        private bool executingPreview;
        bool snapshotToModelSpace;
        bool embedImages;
        bool withoutBlocks;
        private DirectoryInfo outputDirectory;
        public string OutputDirectory
        {
            get
            {
                return outputDirectory != null ? outputDirectory.ToString() : string.Empty;
            }
            set
            {
                // A value the DirectoryInfo constructor rejects, such as null or an empty string,
                // is ignored: the previous directory stays and no change is raised.
                try
                {
                    outputDirectory = new DirectoryInfo(value);
                    RaisePropertyChanged("OutputDirectory");
                }
                catch (Exception)
                { }
            }
        }

        /// <summary>
        /// Expects input to start with "Basepoint " and returns the rest, e.g. "Basepoint P1" gives
        /// "P1".
        /// </summary>
        string GetBasePointName(string input)
        {
            return input.Remove(0, "Basepoint ".Length);
        }
        /// <summary>
        /// Shows the base point error when the option names a base point for which
        /// GetBasePointByName returns null or one with an empty name. Local and Model always hide
        /// it.
        /// </summary>
        private void CheckBasePointExistence()
        {
            if (CoordinateStringToUse.Contains("Basepoint "))
            {
                var bp = ProjectInfo.GetBasePointByName(GetBasePointName(CoordinateStringToUse));
                if ((bp == null) || (bp.Name.Length == 0))
                    BasepointErrorVisibility = Visibility.Visible;
                else
                    BasepointErrorVisibility = Visibility.Hidden;
            }
            else
                BasepointErrorVisibility = Visibility.Hidden;
        }

        private bool update = false;
        public bool Update
        {
            get { return update; }
            set
            {
                update = value;

                RaisePropertyChanged("Update");
            }
        }

        private bool openFolderWhenDone;

        public bool OpenFolderWhenDone
        {
            get { return openFolderWhenDone; }
            set
            {
                openFolderWhenDone = value;
                RaisePropertyChanged("OpenFolderWhenDone");
            }
        }

        string drawingName = string.Empty;
        public string DrawingName
        {
            get { return drawingName; }
            set
            {
                drawingName = value;
                RaisePropertyChanged("DrawingName");
            }
        }

        /// <summary>
        /// Order matters here: FileType sets the extension, and CoordinateStringToUse must be set
        /// before anything reads it. ActiveDrawings must also exist before UpdateCurrentDrawing
        /// fills it and before the name and list builders read it.
        /// </summary>
        public ExportViewModel(DirectoryInfo output)
        {
            outputDirectory = output;
            // Keeps the DwgVersion names that start with "vA" and sort at or after "vAC15" in
            // invariant culture order. Each is stored with the key prefix that VersionConverter
            // reads.
            FileVersions =
                new ReadOnlyCollection<string>(
                    Enum.GetNames(typeof(DwgVersion)).Where(s => s.StartsWith("vA") && StringComparer.InvariantCulture.Compare(s, "vAC15") >= 0)
                        .Select(s => "Dwg.UI.DwgFileVersion." + s)
                        .ToList());
            var fileTypes = new List<string>();
            fileTypes.Add("DWG");
            fileTypes.Add("DXF");
            FileTypes = new ReadOnlyCollection<string>(fileTypes);
            FileType = FileTypes.First();
            // Default version vAC24, which VersionConverter shows as 2010.
            FileVersion = "Dwg.UI.DwgFileVersion.vAC24";
            var coordinateOptions = new List<string>();
            coordinateOptions.Add("Local");
            coordinateOptions.Add("Model");
            // One option per project base point follows Local and Model; the first option, Local,
            // becomes the default.
            foreach (var basePoint in ProjectInfo.GetBasePoints())
                coordinateOptions.Add("Basepoint " + basePoint.Name);
            CoordinateOptions = new ReadOnlyCollection<string>(coordinateOptions);
            CoordinateStringToUse = CoordinateOptions.First();
            ActiveDrawings = new List<Drawing>();
            UpdateExistingVisibility = Settings.Settings.EnableLineworkOption()
                ? Visibility.Visible
                : Visibility.Collapsed;
            UpdateCurrentDrawing();
            // The index is already 0 here, so this assignment runs no preview. It still sets
            // SelectedDrawingIndex and the Previous/Next flags.
            if (ActiveDrawings.Count > 0)
                SelectedComboBoxIndex = 0;
            UpdateCurrentDrawingName();
            UpdateAvailableDrawings();
        }
        /// <summary>
        /// An open drawing takes precedence and becomes the only entry, with index 0. Otherwise the
        /// drawings selected in the drawing list are collected. The index falls back to 0 when it
        /// points past the new count, e.g. index 3 with 2 selected drawings.
        /// </summary>
        void UpdateCurrentDrawing()
        {
            ActiveDrawings.RemoveAll();
            var drHandler = new DrawingHandler();
            var activeDr = drHandler.GetActiveDrawing();
            if (activeDr == null)
            {
                var dwgEnum = drHandler.GetDrawingSelector().GetSelected();
                while (dwgEnum.MoveNext())
                    ActiveDrawings.Add(dwgEnum.Current);
                if (ActiveDrawings.Count < SelectedComboBoxIndex + 1)
                    SelectedComboBoxIndex = 0;
                dwgEnum.Reset();
            }
            else
            {
                ActiveDrawings.Add(activeDr);
                SelectedComboBoxIndex = 0;
            }
        }
        void UpdateAvailableDrawings()
        {
            IList<string> drawings = new List<string>();
            foreach (var dwg in ActiveDrawings)
                drawings.Add(dwg.Name + " " + dwg.Mark);
            AvailableDrawings = new ReadOnlyCollection<string>(drawings);
        }
        /// <summary>
        /// Expands the plot file name pattern for the selected drawing; with no drawings the name
        /// is "Export".
        /// </summary>
        void UpdateCurrentDrawingName()
        {
            if (ActiveDrawings.Count > 0)
            {
                var dwg = ActiveDrawings.ElementAt(SelectedComboBoxIndex);
                var handler = Settings.PropertyHandler.Instance;
                var pattern = Settings.PlotNameUtility.GetPlotFilePattern(dwg);
                DrawingName = Settings.PlotNameUtility.ExpandPlotFileNamePattern(dwg, pattern, handler, () => Settings.PlotNameUtility.GetUseDrawingNameAsPlotFileName());
            }
            else
                DrawingName = "Export";
        }
        [CommandHandler]
        public void SelectOutputDirectory(object parameter)
        {
            var selectedPath = Host.UI.ShowFolderPickerDialog("Select Directory", OutputDirectory);

            // An empty result keeps the current directory.
            if (!string.IsNullOrEmpty(selectedPath))
                OutputDirectory = selectedPath;
        }
        [CommandHandler]
        public void ExportDwg(object parameter)
        {
            CheckBasePointExistence();

            // Blocks previews during the refresh. The index is read after UpdateCurrentDrawing,
            // which may have reset it, and written back after AvailableDrawings is replaced. The
            // Export delegate is then handed to the host.
            executingPreview = true;
            UpdateCurrentDrawing();
            UpdateCurrentDrawingName();
            var selectedIndex = SelectedComboBoxIndex;
            UpdateAvailableDrawings();
            SelectedComboBoxIndex = selectedIndex;
            Host.Invoke<Export>(m => m());
            executingPreview = false;
        }

        [CommandHandler]
        public void ScaleChanged(object parameter)
        {
            // The parameter is the entered text; the ScaleValue setter decides whether it is kept.
            ScaleValue = parameter as string;
            Keyboard.ClearFocus();
        }
        /// <summary>
        /// Passed by the SelectedComboBoxIndex setter as PreviewDwg's parameter. Its default,
        /// false, means a selection change refreshes data without asking the host for a preview.
        /// </summary>
        public bool ShowPreview;
        [CommandHandler]
        public void PreviewDwg(object parameter)
        {
            CheckBasePointExistence();

            if (!executingPreview)
            {
                executingPreview = true;
                UpdateCurrentDrawing();
                UpdateCurrentDrawingName();
                var selectedIndex = SelectedComboBoxIndex;
                UpdateAvailableDrawings();
                SelectedComboBoxIndex = selectedIndex;
                // A null parameter or a boxed true requests the preview. False only refreshes, and
                // a non-bool parameter fails the cast.
                if (parameter == null || (bool)parameter)
                    Host.Invoke<Preview>(m => m());
                executingPreview = false;
            }
        }
        [CommandHandler]
        public void NextPressed(object parameter)
        {
            // The setter does not clamp; IsNextEnabled and IsPreviousEnabled are the flags that
            // mark when a step stays in range.
            SelectedComboBoxIndex += 1;
        }
        [CommandHandler]
        public void PreviousPressed(object parameter)
        {
            SelectedComboBoxIndex -= 1;
        }
    }
}
