namespace Jalvorix.IxroNor.MultiVideoStream.ViewModel;

public enum ThumbnailsPreviewMode
{
    Hidden,
    SingleRowS,
    SingleRowM,
    SingleRowL,
    DoubleRow,
    TripleRow
}
