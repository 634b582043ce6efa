/*
 * Pairs the raw bytes of a CAD file with its format, so they can be read as DWG or DXF.
 */
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Cad
{
    public class DetailViewerFile
    {
        public DetailViewerFile(byte[] bytes, CadFileType cadFileType)
        {
            Bytes = bytes;
            CadFileType = cadFileType;
        }

        public byte[] Bytes { get; }

        public CadFileType CadFileType { get; }
    }
}
