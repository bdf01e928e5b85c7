using System.Collections.Generic;
using Microsoft.Web.WebView2.Core;

namespace Jalvorix.IxroNor.MultiVideoStream;

public interface IMultiVideoStreamWindowFactory
{
    IMultiVideoStreamWindow CreateMultiVideoStreamWindow(List<VideoStreamSettingBase> settings,
        CoreWebView2Environment webView2Environment);
}
