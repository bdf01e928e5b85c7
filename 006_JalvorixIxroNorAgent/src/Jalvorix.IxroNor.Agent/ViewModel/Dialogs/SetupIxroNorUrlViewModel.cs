using System;
using System.Windows.Input;
using Jalvorix.IxroNor.Agent.Infrastructure;

namespace Jalvorix.IxroNor.Agent.ViewModel.Dialogs
{
    public class SetupIxroNorUrlViewModel : ViewModelBase, ICloseWindow<Uri>
    {
        private string _serviceUrl = "";
        public string ServiceUrl { 
            get { return _serviceUrl; }
            set
            {
                _serviceUrl = value;
                OnPropertyChanged("ServiceUrl");
            }
        }

        #region Commands

        public ICommand Ok
        {
            get
            {
                return new ErrorHandlingDelegateCommand(() =>
                {
                    try
                    {
                        // NormalizeUri throws on text UriBuilder cannot parse. The catch turns
                        // that into the error message, and Close is not called.
                        var newUri = NormalizeUri(_serviceUrl);
                        Close?.Invoke(newUri);
                    }
                    catch
                    {
                        IsError = true;
                        ErrorMessage = "Wrong url format";
                    }
                });
            }
        }

        public override ICommand CloseCommand => new ErrorHandlingDelegateCommand(() =>
        {
            Close?.Invoke(null);
            return;
        } );

        #endregion

        private Uri NormalizeUri(string url)
        {
            if(!url.StartsWith("http") && !url.StartsWith("https"))
            {
                url = Uri.UriSchemeHttps + "://" + url;
            }

            // Throws UriFormatException on unparsable input, which the Ok command catches.
            var builder = new UriBuilder(url);

            // If this is a local Host, please do not use C4A's Load Balanced 
            // URL (https), as they seem to take offline machines out of rotation.
            if (builder.Host == "localhost")
            {
                // A default port is set to -1 so UriBuilder drops it, and the scheme change then
                // gives http's own default rather than carrying 443 over. For example, "localhost"
                // becomes an http localhost address with no port, while localhost:5000 keeps 5000.
                if (builder.Uri.IsDefaultPort)
                {
                    builder.Port = -1;
                }
                builder.Scheme = Uri.UriSchemeHttp; 
            }

            return builder.Uri;
        }

        /// <summary>
        /// Receives the chosen Uri, or null on cancel. Both commands use a null-conditional call,
        /// so nothing happens if it was never set.
        /// </summary>
        public Action<Uri?> Close { get; set; }
    }
}
