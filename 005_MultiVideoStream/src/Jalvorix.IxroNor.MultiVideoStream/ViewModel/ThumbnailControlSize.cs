namespace Jalvorix.IxroNor.MultiVideoStream.ViewModel;

public enum ThumbnailControlSize
{
    Small,
    Medium,
    Large
}
