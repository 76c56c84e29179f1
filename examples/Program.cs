/*
 * Sets up an example host and starts the feature in it. It creates a temporary model folder with
 * an "attributes" subfolder, sets two environment variables and selects two drawings that carry
 * report properties. It adds one base point, then starts App with a Host that sends requests back
 * to the App.
 */
using System;
using System.IO;
using Dwg.UI;
using Fusion;
using Tekla.Structures.Drawing;
using Tekla.Structures.Model;

namespace Dwg.UIFeature.Example
{
    /// <summary>
    /// Does the host's part with the stand-in host: puts a model into it, then starts the feature.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            var modelFolder = Path.Combine(Path.GetTempPath(), "DwgExportExampleModel");
            Directory.CreateDirectory(Path.Combine(modelFolder, "attributes"));
            // The model API's GetInfo reads MODEL_PATH back as an environment variable, and the
            // advanced-option reader looks up any option by its own name in the same way.
            Environment.SetEnvironmentVariable("MODEL_PATH", modelFolder);
            Environment.SetEnvironmentVariable("XS_DRAWING_PLOT_FILE_NAME_A", "%NAME%_%TITLE%%REV?_rev%");
            DrawingHandler.SelectedDrawings.Add(NewDrawing("A[1]", "Column", 0));
            DrawingHandler.SelectedDrawings.Add(NewDrawing("A[2]", "Beam", 1));
            ProjectInfo.BasePoints.Add(new BasePoint { Name = "Grid A1" });

            var app = new App();
            // App.Start needs the Host before Run, because starting the view models may already
            // send requests to App.
            app.Start(new Host(app));
            app.Run();
        }

        private static Drawing NewDrawing(string name, string title, int revision)
        {
            var drawing = new AssemblyDrawing { Name = title, Mark = name };
            drawing.SetReportProperty("NAME", name);
            drawing.SetReportProperty("TITLE", title);
            drawing.SetReportProperty("REVISION.NUMBER", revision);
            return drawing;
        }
    }
}
