// Plain stand-in for the CAD host's DWG export and preview of a drawing, which render the drawing:
// the export writes a short text file that names the drawing, and the preview is a blank image.
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Tekla.Structures.Drawing
{
    public static class DwgExport
    {
        public static void Export(Drawing drawing, string path)
        {
            File.WriteAllText(path, "DWG export stand-in: drawing " + drawing.Name + " " + drawing.Mark);
        }

        public static ImageSource Preview(Drawing drawing)
        {
            return BitmapSource.Create(1, 1, 96, 96, PixelFormats.Bgra32, null, new byte[4], 4);
        }
    }
}
