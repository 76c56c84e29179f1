// Stand-in for Teigha.Core, the DWG library: the DWG file versions, and a plain stand-in for its
// reading of a template drawing, which reads no file and finds no layers.
namespace Teigha.Core
{
    public enum DwgVersion
    {
        vAC15,
        vAC18,
        vAC21,
        vAC24,
        vAC27
    }

    public static class DwgTemplate
    {
        public static string[] ReadLayerNames(string templatePath)
        {
            return new string[0];
        }
    }
}
