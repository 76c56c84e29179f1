/*
 * Tests how a drawing's plot file name is made. A pattern is read from an environment option
 * chosen by drawing kind, then its %...% tokens are filled from the drawing's report and user
 * properties. Dispose clears every option these tests set, because options are process-wide.
 */
using System;
using Dwg.UI.Settings;
using Tekla.Structures.Drawing;
using Xunit;

namespace Dwg.UIFeature.Tests
{
    public class PlotNameTests : IDisposable
    {
        public PlotNameTests()
        {
            TestModel.Open();
        }

        public void Dispose()
        {
            TestModel.Unset("XS_DRAWING_PLOT_FILE_NAME_A", "XS_DRAWING_PLOT_FILE_NAME_G", "XS_DRAWING_PLOT_FILE_NAME_W", "XS_USE_DRAWING_NAME_AS_PLOT_FILE_NAME");
        }

        /// <summary>
        /// As ExportViewModel.GetExportNames names a drawing.
        /// </summary>
        private static string PlotName(Drawing drawing)
        {
            var pattern = PlotNameUtility.GetPlotFilePattern(drawing);
            // The drawing-name option is passed as a delegate, so it is read when the expander
            // calls it; a test that changes the option between two calls sees the new value.
            return PlotNameUtility.ExpandPlotFileNamePattern(drawing, pattern, PropertyHandler.Instance, () => PlotNameUtility.GetUseDrawingNameAsPlotFileName());
        }

        [Fact]
        public void DrawingPatternIsExpandedFromTheDrawingsProperties()
        {
            Environment.SetEnvironmentVariable(
                "XS_DRAWING_PLOT_FILE_NAME_A", "%NAME.-%_%REV%_%TITLE%-%TPL:PROJECT_NUMBER%-%UDA:COMMENT%%REV_MARK?M%%FOO%");
            var drawing = new AssemblyDrawing();
            drawing.SetReportProperty("NAME", "A[12.3]");
            drawing.SetReportProperty("REVISION.NUMBER", 2);
            drawing.SetReportProperty("REVISION.MARK", "B");
            drawing.SetReportProperty("TITLE", "Beam/Column");
            drawing.SetReportProperty("PROJECT_NUMBER", "P7");
            drawing.SetUserProperty("COMMENT", "draft");

            // NAME "A[12.3]" gives its bracketed part, and %NAME.-% turns the dot into a dash,
            // giving "12-3". "Beam/Column" becomes "Beam_Column", the set mark makes %REV_MARK?M%
            // give M, and the unknown %FOO% is kept as FOO.
            Assert.Equal("12-3_2_Beam_Column-P7-draftMFOO", PlotName(drawing));
        }

        [Fact]
        public void NameWithoutBracketsFallsBackAndKeepsDotsOnlyWhenTheOptionAllows()
        {
            Environment.SetEnvironmentVariable("XS_DRAWING_PLOT_FILE_NAME_G", "%NAME%");
            var drawing = new GADrawing();
            drawing.SetReportProperty("NAME", "A 12.5");

            // Without brackets the whole name is used, giving "A_ 12_5"; once the option is true
            // the dot is kept, giving "A_ 12.5".
            Assert.Equal("A_ 12_5", PlotName(drawing));
            Environment.SetEnvironmentVariable("XS_USE_DRAWING_NAME_AS_PLOT_FILE_NAME", "true");
            Assert.Equal("A_ 12.5", PlotName(drawing));
        }

        [Fact]
        public void UnrevisedOrMissingValuesGiveNoTextNorReplacement()
        {
            Environment.SetEnvironmentVariable("XS_DRAWING_PLOT_FILE_NAME_W", "%REV?R%x%TITLE?T%");
            var drawing = new SinglePartDrawing();
            drawing.SetReportProperty("REVISION.NUMBER", 0);

            // Revision 0 counts as unrevised and the title is unset, so neither token gives its
            // text after ?, leaving only the literal x.
            Assert.Equal("x", PlotName(drawing));
        }

        private class DerivedDrawing : AssemblyDrawing
        {
        }

        [Fact]
        public void OnlyTheExactDrawingKindHasAPattern()
        {
            Environment.SetEnvironmentVariable("XS_DRAWING_PLOT_FILE_NAME_A", "%NAME%");

            // Although the A option is set, a subclass of AssemblyDrawing gets no pattern, and
            // neither does a cast unit drawing.
            Assert.Equal(string.Empty, PlotNameUtility.GetPlotFilePattern(new DerivedDrawing()));
            Assert.Equal(string.Empty, PlotNameUtility.GetPlotFilePattern(new CastUnitDrawing()));
        }
    }
}
