/*
 * File-name extensions, each including its leading dot, for CSV, DXF and DWG.
 */
namespace SolsaVel.Core.Constants;

public static class FileTypeSuffix
{
    public const string Csv = ".csv";
    public const string Dxf = ".dxf";
    public const string Dwg = ".dwg";
}
