/*
 * Picks the first registered preview factory that accepts a setting and lets it build the item;
 * returns null when none accepts it, so registration order decides when several match.
 */
using System.Collections.Generic;
using System.Linq;
using Jalvorix.IxroNor.MultiVideoStream.ViewModel;

namespace Jalvorix.IxroNor.MultiVideoStream;

public class PreviewItemBuilder
{
    private readonly IEnumerable<IPreviewItemFactory> _factories;

    public PreviewItemBuilder(IEnumerable<IPreviewItemFactory> factories)
    {
        _factories = factories;
    }

    public PreviewItemViewModel? Build(VideoStreamSettingBase setting, ThumbnailControlSize thumbnailControlSize)
    {
        var factory = _factories.FirstOrDefault(f => f.CanHandle(setting));
        return factory?.Create(setting, thumbnailControlSize);
    }
}
