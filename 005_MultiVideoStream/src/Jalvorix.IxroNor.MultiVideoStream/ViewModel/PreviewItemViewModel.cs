/*
 * Shows one thumbnail for a video stream. The constructor starts loading the image from an
 * `IPreviewProvider` in the background. The returned bytes are decoded off the UI thread into a
 * frozen bitmap, and a bundled "preview not available" image is used when the provider returns
 * nothing or throws. `IsLoading` starts true and turns false once loading ends either way. The
 * size properties map the `ThumbnailControlSize` given at construction to fixed pixel values.
 */
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Telerik.Windows.Controls;

namespace Jalvorix.IxroNor.MultiVideoStream.ViewModel;

public class PreviewItemViewModel : ViewModelBase
{
    private readonly ILogger<PreviewItemViewModel> _logger;
    private readonly IPreviewProvider _provider;
    private readonly ThumbnailControlSize _thumbnailControlSize;
    private ImageSource? _previewImage;
    private bool _isLoading;

    public PreviewItemViewModel(
        ILogger<PreviewItemViewModel> logger,
        IPreviewProvider provider,
        ThumbnailControlSize thumbnailControlSize
        )
    {
        _logger = logger;
        _provider = provider;
        _thumbnailControlSize = thumbnailControlSize;
        // Set through the field so no change notification fires during construction.
        _isLoading = true;
        // Fire-and-forget: `LoadPreviewAsync` catches its own exceptions, so `PreviewImage` and
        // `IsLoading` change notifications may arrive after construction.
        _ = LoadPreviewAsync();
    }

    public IPreviewProvider Provider => _provider;

    public ImageSource? PreviewImage
    {
        get
        { 
            return _previewImage; 
        }
        private set
        { 
            if (!Equals(_previewImage,value))
            {
                _previewImage = value; OnPropertyChanged(nameof(PreviewImage));
            }
        }
    }

    public bool IsLoading
    {
        get
        {
            return _isLoading;
        }
        private set
        {
            if (_isLoading != value)
            {
                _isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
            }
        }
    }

    /// <summary>
    /// Pixel sizes per size: Small 40 high × 64 wide, Medium 60 × 86, Large 90 × 130. Any other
    /// enum value throws.
    /// </summary>
    public int ThumbnailHeight
    {
        get
        {
            return _thumbnailControlSize switch 
            {
                ThumbnailControlSize.Small => 40,
                ThumbnailControlSize.Medium => 60,
                ThumbnailControlSize.Large => 90,
                _ => throw new InvalidOperationException()
            };
        }
    }

    public int ThumbnailWidth
    {
        get
        {
            return _thumbnailControlSize switch
            {
                ThumbnailControlSize.Small => 64,
                ThumbnailControlSize.Medium => 86,
                ThumbnailControlSize.Large => 130,
                _ => throw new InvalidOperationException()
            };
        }
    }

    /// <summary>
    /// Icon edge in pixels: 16, 24 or 26 for Small, Medium or Large.
    /// </summary>
    public int PlayIconSize
    {
        get
        {
            return _thumbnailControlSize switch
            {
                ThumbnailControlSize.Small => 16,
                ThumbnailControlSize.Medium => 24,
                ThumbnailControlSize.Large => 26,
                _ => throw new InvalidOperationException()
            };
        }
    }

    private async Task LoadPreviewAsync()
    {
        try
        {
            var bytes = await _provider.GetPreviewBytesAsync();
            // `RtspPreviewProvider` returns an empty array for invalid settings or failures, so
            // those cases reach the placeholder here.
            if (bytes is null || bytes.Length == 0)
            {
                PreviewImage = new BitmapImage(new Uri("pack://application:,,,/Jalvorix.IxroNor.Agent;component/Resources/Icons/camera-preview-not-available.jpg"));
                return;
            }
            // Decoding runs on a thread-pool thread, then the result is assigned after the await.
            PreviewImage = await Task.Run(()=>LoadImage(bytes));

        }
        catch (Exception ex)
        {
            PreviewImage = new BitmapImage(new Uri("pack://application:,,,/Jalvorix.IxroNor.Agent;component/Resources/Icons/camera-preview-not-available.jpg"));
            _logger.LogWarning(ex, "Load preview image failed for provider {Provider}", _provider);
        }
        finally
        {
            // Runs on success, placeholder and exception paths alike, so the loading indicator is
            // always cleared.
            IsLoading = false;
        }
    }

    private ImageSource LoadImage(byte[] bytes)
    {
        using var ms = new MemoryStream(bytes);
        var bitmap = new BitmapImage();
        bitmap.BeginInit();
        // OnLoad reads the whole stream during `EndInit`, so the memory stream can be disposed
        // when the method returns.
        bitmap.CacheOption = BitmapCacheOption.OnLoad;
        bitmap.StreamSource = ms;
        bitmap.EndInit();
        // Freezing makes the bitmap usable on the UI thread even though it was created on a worker
        // thread.
        bitmap.Freeze();
        return bitmap;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            PreviewImage = null;
        }
        base.Dispose(disposing);
    }
}
