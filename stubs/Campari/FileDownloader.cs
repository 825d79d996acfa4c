// Stand-in for Campari.Software.Networking.FileDownloader and its event argument types: downloads a URL into a folder through the framework's WebClient.
using System;
using System.IO;
using System.Net;

namespace Campari.Software.Networking
{
    public class FileDownloadCompletedEventArgs : EventArgs
    {
    }

    public class FileDownloadStatusChangedEventArgs : EventArgs
    {
        public FileDownloadStatusChangedEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }
    }

    public class FileDownloader : IDisposable
    {
        private readonly TimedWebClient client = new TimedWebClient();

        public event EventHandler<FileDownloadCompletedEventArgs> DownloadCompleted;
        public event EventHandler<FileDownloadStatusChangedEventArgs> DownloadStatusChanged;

        public FileDownloader()
        {
            client.DownloadFileCompleted += (sender, e) =>
            {
                if (e.Cancelled) return;
                if (e.Error != null)
                    DownloadStatusChanged?.Invoke(this, new FileDownloadStatusChangedEventArgs(e.Error.Message));
                else
                    DownloadCompleted?.Invoke(this, new FileDownloadCompletedEventArgs());
            };
        }

        public IWebProxy Proxy { get { return client.Proxy; } set { client.Proxy = value; } }
        public ICredentials Credentials { get { return client.Credentials; } set { client.Credentials = value; } }
        public TimeSpan Timeout { get { return client.Timeout; } set { client.Timeout = value; } }
        public bool IsBusy { get { return client.IsBusy; } }

        // the file keeps the URL's last segment as its name
        public void DownloadAsync(string url, string folder)
        {
            Uri uri = new Uri(url);
            client.DownloadFileAsync(uri, Path.Combine(folder, Path.GetFileName(uri.LocalPath)));
        }

        public void DownloadAsyncCancel()
        {
            client.CancelAsync();
        }

        public void Dispose()
        {
            client.Dispose();
        }

        private class TimedWebClient : WebClient
        {
            public TimeSpan Timeout = TimeSpan.FromSeconds(100);

            protected override WebRequest GetWebRequest(Uri address)
            {
                WebRequest request = base.GetWebRequest(address);
                request.Timeout = (int)Timeout.TotalMilliseconds;
                return request;
            }
        }
    }
}
