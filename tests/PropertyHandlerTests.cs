/*
 * Checks that PropertyHandler formats a drawing's user and report properties by the types declared
 * in types.lst. TestModel writes that file to the firm folder, and contentattributes.lst includes
 * it.
 */
using Dwg.UI.Settings;
using Tekla.Structures.Drawing;
using Xunit;

namespace Dwg.UIFeature.Tests
{
    public class PropertyHandlerTests
    {
        public PropertyHandlerTests()
        {
            TestModel.Open();
        }

        [Fact]
        public void PropertiesTakeTheTypesOfTheIncludedAttributeFile()
        {
            var drawing = new MultiDrawing();
            drawing.SetUserProperty("COPIES", 3);
            drawing.SetUserProperty("AREA", 2.5);
            drawing.SetUserProperty("PLOTTED", 86400 * 32);
            drawing.SetUserProperty("STATUS", "issued");
            var handler = PropertyHandler.Instance;

            Assert.Equal("3", handler.GetUserProperty(drawing, "COPIES"));
            Assert.Equal("2.5", handler.GetUserProperty(drawing, "AREA"));
            // PLOTTED is an INTEGER with a dd.mm.yyyy date format: 86400 * 32 seconds is 32 days
            // after 1 January 1970, which is shown as 02.02.1970.
            Assert.Equal("02.02.1970", handler.GetUserProperty(drawing, "PLOTTED"));
            Assert.Equal("issued", handler.GetUserProperty(drawing, "STATUS"));
        }

        [Fact]
        public void ReportPropertyIsTypedByTheNameAfterItsLastDot()
        {
            var drawing = new MultiDrawing();
            drawing.SetReportProperty("ASSEMBLY.AREA", 1.25);

            // ASSEMBLY.AREA is typed as AREA, which is declared FLOAT.
            Assert.Equal("1.25", PropertyHandler.Instance.GetReportProperty(drawing, "ASSEMBLY.AREA"));
        }

        [Fact]
        public void UnreadableNumbersGiveZeroAndUnreadableTextOrDatesNothing()
        {
            var drawing = new MultiDrawing();
            drawing.SetUserProperty("COPIES", "three");
            var handler = PropertyHandler.Instance;

            // The text "three" in an INTEGER gives "0", as does the unset FLOAT AREA; the unset
            // date and CHARACTER properties give empty strings.
            Assert.Equal("0", handler.GetUserProperty(drawing, "COPIES"));
            Assert.Equal("0", handler.GetUserProperty(drawing, "AREA"));
            Assert.Equal(string.Empty, handler.GetUserProperty(drawing, "PLOTTED"));
            Assert.Equal(string.Empty, handler.GetUserProperty(drawing, "OWNER"));
        }
    }
}
