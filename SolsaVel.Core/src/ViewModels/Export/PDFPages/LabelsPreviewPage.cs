namespace SolsaVel.Core.ViewModels.Export.PDFPages;

/// <summary>
/// A list of side lengths or labelled points starting at LabelIndex. Labels that do not fit go on
/// a continuation page added once this page has rendered.
/// </summary>
public class LabelsPreviewPage(int pageNumber, int labelIndex = 0, bool isPoi = false, bool is3DPage = false) : PreviewPage(pageNumber, is3DPage)
{
    public LabelsPreviewPage(int index, int pageNumber, int labelIndex, bool isPoi, bool is3DPage) : this(pageNumber, labelIndex, isPoi, is3DPage)
    {
        Index = index;
    }

    public int LabelIndex { get; } = labelIndex;
    public bool IsPoi { get; } = isPoi;
    public bool HasRendered { get; set; }
}
