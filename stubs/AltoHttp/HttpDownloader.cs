// Stand-in for AltoHttp's HttpDownloader and DownloadErrorOccuredEventArgs: downloads one address over
// HTTP into a file in the background, reporting progress, completion, cancellation and errors as events.
using System;
using System.ComponentModel;
using System.Net;

namespace AltoHttp
{
    public class HttpDownloader
    {
        private readonly string url;
        private readonly string destPath;
        private readonly WebClient webClient = new WebClient();

        public event EventHandler DownloadProgressChanged;
        public event EventHandler DownloadCompleted;
        public event EventHandler DownloadCancelled;
        public event EventHandler<DownloadErrorOccuredEventArgs> DownloadErrorOccured;

        public HttpDownloader(string url, string destPath)
        {
            this.url = url;
            this.destPath = destPath;
            webClient.DownloadProgressChanged += WebClient_DownloadProgressChanged;
            webClient.DownloadFileCompleted += WebClient_DownloadFileCompleted;
        }

        /// <summary>
        /// 0 to 100; 0 while the size of the file is unknown.
        /// </summary>
        public double ProgressInPercent { get; private set; }

        public void Start()
        {
            webClient.DownloadFileAsync(new Uri(url), destPath);
        }

        public void Cancel()
        {
            webClient.CancelAsync();
        }

        private void WebClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            if (e.TotalBytesToReceive > 0)
            {
                ProgressInPercent = e.BytesReceived * 100.0 / e.TotalBytesToReceive;
            }
            DownloadProgressChanged?.Invoke(this, EventArgs.Empty);
        }

        private void WebClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            webClient.Dispose();
            if (e.Cancelled)
            {
                DownloadCancelled?.Invoke(this, EventArgs.Empty);
            }
            else if (e.Error != null)
            {
                DownloadErrorOccured?.Invoke(this, new DownloadErrorOccuredEventArgs());
            }
            else
            {
                ProgressInPercent = 100;
                DownloadCompleted?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public class DownloadErrorOccuredEventArgs : EventArgs
    {
    }
}
