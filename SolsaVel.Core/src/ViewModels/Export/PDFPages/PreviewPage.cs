namespace SolsaVel.Core.ViewModels.Export.PDFPages;

/// <summary>
/// One page of a PDF export. PageNumber counts from 0 within a measurement; Index picks the
/// measurement when several are exported together.
/// </summary>
public abstract class PreviewPage(int pageNumber, bool free3D)
{
    public int PageNumber { get; set; } = pageNumber;
    public bool Is3DPage { get; } = free3D;
    public int Index { get; set; }
    public bool SinglePageDocument { get; set; }
}
