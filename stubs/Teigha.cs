// Stand-in for Teigha.Core, the DWG library: the DWG file versions.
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
}
