namespace FendeVio.Models
{
    /// <summary>
    /// Format of a stored CAD file. The upper-case and short spellings name the same formats: an
    /// Autodesk drawing (read as any Autodesk format, written as DWG), a stand-alone DXF, or an
    /// Eyeshot binary design (sheet metal included).
    /// </summary>
    public enum CadFileType
    {
        Any = 0,
        Dwg = Any,
        DWG = Any,
        Dxf = 1,
        DXF = Dxf,
        Eyeshot = 2,
        Eye = Eyeshot,
        SheetMetal = Eyeshot
    }
}
